using System;
using System.Threading.Tasks;

namespace database.tools.dev.core.Interfaces.Business.Services
{
    public interface IDatabaseUpgradeService
    {
        /// <summary>
        /// The last progress value reported is 1, also when a script fails.
        /// </summary>
        Task UpgradeDatabase(string databaseConnectionString, string dbUpgradeExePath, string upgradeScriptsPath, Action<float> progress);
    }
}
