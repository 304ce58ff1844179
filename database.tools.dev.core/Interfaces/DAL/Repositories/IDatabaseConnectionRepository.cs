using database.tools.dev.core.Models;
using System.Threading.Tasks;

namespace database.tools.dev.core.Interfaces.DAL.Repositories
{
    public interface IDatabaseConnectionRepository
    {
        /// <summary>
        /// Gives null when no row has that id.
        /// </summary>
        Task<DatabaseConnectionModel> GetDatabaseConnection(int databaseConnectionId);

        /// <summary>
        /// False when no row has that id.
        /// </summary>
        Task<bool> UpdateDatabaseConnection(int databaseConnectionId, string databaseConnectionString, string name, int standardQueryTimeout, bool isEncrypted);
    }
}
