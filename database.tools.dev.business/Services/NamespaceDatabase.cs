using database.tools.dev.core.Interfaces.DAL;
using database.tools.dev.core.Interfaces.DAL.Repositories;
using database.tools.dev.core.Models;
using System.Data.Common;
using System.Threading.Tasks;

namespace database.tools.dev.business.Services
{
    internal static class NamespaceDatabase
    {
        /// <summary>
        /// Opens a namespace's own database, through its connection row in the control database.
        /// </summary>
        internal static async Task<DbConnection> OpenConnection(this IDatabaseConnectionFactory databaseConnectionFactory, IDatabaseConnectionRepository databaseConnectionRepository, NamespaceModel namespaceModel)
        {
            // The connection row is read through the control database, on a connection that is
            // closed before the namespace's own one opens.
            var databaseConnection = await databaseConnectionRepository.GetDatabaseConnection(namespaceModel.DatabaseConnectionId);
            // A missing connection row yields null above, and this line then throws.
            return await databaseConnectionFactory.OpenConnection(databaseConnection.DatabaseConnectionString);
        }
    }
}
