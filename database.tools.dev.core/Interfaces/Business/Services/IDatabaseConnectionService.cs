using database.tools.dev.core.Models;

namespace database.tools.dev.core.Interfaces.Business.Services
{
    /// <summary>
    /// Each part missing from a string comes back as null; empty inputs are left out.
    /// </summary>
    public interface IDatabaseConnectionService
    {
        DatabaseConnectionPartsModel GetDatabaseConnectionParts(string databaseConnectionString);

        string GetDatabaseConnectionString(string provider, string server, string database, string username, string password);
    }
}
