using Dapper;
using database.tools.dev.core.Interfaces.DAL;
using database.tools.dev.core.Interfaces.DAL.Repositories;
using database.tools.dev.core.Models;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace database.tools.dev.dal.Repositories
{
    /// <summary>
    /// Reads and writes the databaseconnection table, always through the control connection.
    /// </summary>
    [Export(typeof(IDatabaseConnectionRepository))]
    public class DatabaseConnectionRepository : IDatabaseConnectionRepository
    {
        private readonly IDatabaseConnectionFactory _databaseConnectionFactory;

        [ImportingConstructor]
        public DatabaseConnectionRepository(IDatabaseConnectionFactory databaseConnectionFactory)
        {
            _databaseConnectionFactory = databaseConnectionFactory;
        }

        public async Task<DatabaseConnectionModel> GetDatabaseConnection(int databaseConnectionId)
        {
            using (var connection = await _databaseConnectionFactory.OpenConnection())
            {
                // Gives null when no row matches. More than one match would throw in
                // QuerySingleOrDefault.
                return await connection.QuerySingleOrDefaultAsync<DatabaseConnectionModel>(
                    "SELECT * FROM databaseconnection WHERE databaseconnectionid = @databaseConnectionId", new { databaseConnectionId });
            }
        }

        public async Task<bool> UpdateDatabaseConnection(int databaseConnectionId, string databaseConnectionString, string name, int standardQueryTimeout, bool isEncrypted)
        {
            using (var connection = await _databaseConnectionFactory.OpenConnection())
            {
                // ExecuteAsync returns the count of affected rows, so true means the id existed.
                // The string is stored exactly as given, whatever isEncrypted says.
                return await connection.ExecuteAsync(
                    "UPDATE databaseconnection SET databaseconnectionstring = @databaseConnectionString, name = @name, standardquerytimeout = @standardQueryTimeout, isencrypted = @isEncrypted WHERE databaseconnectionid = @databaseConnectionId",
                    new { databaseConnectionId, databaseConnectionString, name, standardQueryTimeout, isEncrypted }) > 0;
            }
        }
    }
}
