namespace database.tools.dev.core.Models
{
    /// <summary>
    /// Filled from SELECT * on the control database's databaseconnection table.
    /// </summary>
    public class DatabaseConnectionModel
    {
        public int DatabaseConnectionId { get; set; }

        public string DatabaseConnectionString { get; set; }

        public string Name { get; set; }

        public int StandardQueryTimeout { get; set; }

        public bool IsEncrypted { get; set; }
    }
}
