using database.tools.dev.core.Interfaces.DAL.Repositories;

namespace database.tools.dev.core.Interfaces.Business
{
    /// <summary>
    /// Services log through the repository given here. Set it before calling methods that log.
    /// </summary>
    public interface ISetLog
    {
        void SetLog(ILogRepository logRepository);
    }
}
