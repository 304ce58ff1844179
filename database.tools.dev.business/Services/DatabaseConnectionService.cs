using database.tools.dev.core.Interfaces.Business.Services;
using database.tools.dev.core.Models;
using System.ComponentModel.Composition;
using System.Data.Common;

namespace database.tools.dev.business.Services
{
    /// <summary>
    /// Connection strings with the keys Provider, Server, Database, Uid and Pwd.
    /// </summary>
    [Export(typeof(IDatabaseConnectionService))]
    public class DatabaseConnectionService : IDatabaseConnectionService
    {
        /// <summary>
        /// A malformed connection string throws here. Keys are matched without regard to case, so
        /// "uid=sa" still fills Username.
        /// </summary>
        public DatabaseConnectionPartsModel GetDatabaseConnectionParts(string databaseConnectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = databaseConnectionString };
            // A key the string lacks gives null, so every part of the model may be null.
            string Part(string key) => builder.TryGetValue(key, out object value) ? (string)value : null;

            return new DatabaseConnectionPartsModel
            {
                Provider = Part("Provider"),
                Server = Part("Server"),
                Database = Part("Database"),
                Username = Part("Uid"),
                Password = Part("Pwd")
            };
        }

        /// <summary>
        /// A null or empty part leaves its key out.
        /// </summary>
        public string GetDatabaseConnectionString(string provider, string server, string database, string username, string password)
        {
            var builder = new DbConnectionStringBuilder();
            void Add(string key, string value)
            {
                // Empty values are left out rather than written as "Key=".
                // GetDatabaseConnectionParts then reads them back as null, not as empty strings.
                if (!string.IsNullOrEmpty(value))
                {
                    builder[key] = value;
                }
            }

            Add("Provider", provider);
            Add("Server", server);
            Add("Database", database);
            Add("Uid", username);
            Add("Pwd", password);
            // Values containing ';' or '=' are quoted by the builder, so passwords with those
            // characters survive the round trip.
            return builder.ConnectionString;
        }
    }
}
