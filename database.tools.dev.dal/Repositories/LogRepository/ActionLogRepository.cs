using database.tools.dev.core.Interfaces.DAL.Repositories;
using System;

namespace database.tools.dev.dal.Repositories.LogRepository
{
    /// <summary>
    /// Hands each message to the action it was made with, e.g. a dialog's output box.
    /// </summary>
    public class ActionLogRepository : ILogRepository
    {
        private readonly Action<string> _log;

        public ActionLogRepository(Action<string> log)
        {
            _log = log;
        }

        public void Log(string message)
        {
            _log(message);
        }
    }
}
