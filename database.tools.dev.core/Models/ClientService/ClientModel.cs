namespace database.tools.dev.core.Models.ClientService
{
    /// <summary>
    /// AddNamespace refuses a Namespace that another namespace row already uses.
    /// </summary>
    public class ClientModel
    {
        public int ClientId { get; set; }

        public string Namespace { get; set; }
    }
}
