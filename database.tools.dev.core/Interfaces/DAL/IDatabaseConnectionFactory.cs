using System.Data.Common;
using System.Threading.Tasks;

namespace database.tools.dev.core.Interfaces.DAL
{
    public interface IDatabaseConnectionFactory
    {
        /// <summary>
        /// Keeps the control database's login and opens it once, so a wrong login throws here.
        /// </summary>
        Task Initialise(string server, string database, string username, string password);

        /// <summary>
        /// An open connection to the control database given to Initialise.
        /// </summary>
        Task<DbConnection> OpenConnection();

        /// <summary>
        /// An open connection to the database that a stored connection string names.
        /// </summary>
        Task<DbConnection> OpenConnection(string databaseConnectionString);
    }
}
