namespace database.tools.dev.core.Interfaces.DAL.Repositories
{
    /// <summary>
    /// Takes one message per processed item, such as "'Billing' (2) made active."
    /// </summary>
    public interface ILogRepository
    {
        void Log(string message);
    }
}
