namespace database.tools.dev.core.Models
{
    /// <summary>
    /// DatabaseConnectionId points to the control row that opens this namespace's database.
    /// </summary>
    public class NamespaceModel
    {
        public int NamespaceId { get; set; }

        public string Namespace { get; set; }

        public int ClientId { get; set; }

        public bool ScheduleJobs { get; set; }

        public bool ExecuteWorkflows { get; set; }

        public int DatabaseConnectionId { get; set; }
    }
}
