using database.tools.dev.core.Interfaces.DAL;
using Npgsql;
using System.ComponentModel.Composition;
using System.Data.Common;
using System.Threading.Tasks;

namespace database.tools.dev.dal
{
    [Export(typeof(IDatabaseConnectionFactory))]
    public class DatabaseConnectionFactory : IDatabaseConnectionFactory
    {
        private string _controlConnectionString;

        public async Task Initialise(string server, string database, string username, string password)
        {
            var builder = new NpgsqlConnectionStringBuilder { Host = server, Database = database, Username = username, Password = password };
            // Opening once checks the credentials before they are kept. On failure this throws and
            // the previous control string stays in place.
            using (await OpenConnection(builder.ConnectionString))
            {
            }
            _controlConnectionString = builder.ConnectionString;
        }

        /// <summary>
        /// This only works after a successful Initialise has set the control string.
        /// </summary>
        public Task<DbConnection> OpenConnection()
        {
            return OpenConnection(_controlConnectionString);
        }

        /// <summary>
        /// The Provider key is taken out, since Npgsql refuses it; Server, Database, Uid and Pwd it takes as they are.
        /// </summary>
        public async Task<DbConnection> OpenConnection(string databaseConnectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = databaseConnectionString };
            // A missing Provider key is fine, since Remove just returns false.
            builder.Remove("Provider");
            var connection = new NpgsqlConnection(builder.ConnectionString);
            await connection.OpenAsync();
            // The caller owns the open connection and must dispose it.
            return connection;
        }
    }
}
