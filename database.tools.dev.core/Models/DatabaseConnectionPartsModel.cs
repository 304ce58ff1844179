namespace database.tools.dev.core.Models
{
    /// <summary>
    /// Each part is null when the connection string lacks its key.
    /// </summary>
    public class DatabaseConnectionPartsModel
    {
        public string Provider { get; set; }

        public string Server { get; set; }

        public string Database { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
