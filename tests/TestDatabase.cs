using Dapper;
using database.tools.dev.core.Interfaces.Business.Services;
using database.tools.dev.core.Interfaces.DAL;
using database.tools.dev.core.Models;
using database.tools.dev.core.Models.ClientService;
using database.tools.dev.Startup;
using Npgsql;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

// The services are shared in one container, and the connection factory keeps one control database.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace database.tools.dev.tests
{
    /// <summary>
    /// A PostgreSQL database made from a schema/ file for one test, dropped when the test ends.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        public const string Server = "localhost";
        public const string Username = "dbuser";
        public const string Password = "secret";

        public static readonly string RepositoryRoot = FindRepositoryRoot();

        public TestDatabase(string schemaFile)
        {
            Run("postgres", $"CREATE DATABASE {Name}");
            Run(Name, File.ReadAllText(Path.Combine(RepositoryRoot, "schema", schemaFile)));
        }

        public string Name { get; } = "test_" + Guid.NewGuid().ToString("N");

        public static T Get<T>()
        {
            return MefDepdencyContainer.Container.GetExportedValue<T>();
        }

        /// <summary>
        /// Connects the program to this control database, as the Local Server tab's Connect does.
        /// </summary>
        public Task Connect()
        {
            return Get<IDatabaseConnectionFactory>().Initialise(Server, Name, Username, Password);
        }

        /// <summary>
        /// Registers the client database as a namespace in this control database, as New Namespace does.
        /// </summary>
        public async Task<NamespaceModel> AddNamespace(TestDatabase clientDatabase, string name = "acme")
        {
            await Connect();
            return await Get<INamespaceService>().AddNamespace(new ClientModel { ClientId = 7, Namespace = name }, Server, clientDatabase.Name, Username, Password);
        }

        public void Execute(string sql, object parameters = null)
        {
            Run(Name, sql, parameters);
        }

        public T Query<T>(string sql, object parameters = null)
        {
            using (var connection = new NpgsqlConnection(ConnectionString(Name)))
            {
                return connection.QuerySingle<T>(sql, parameters);
            }
        }

        public void Dispose()
        {
            NpgsqlConnection.ClearAllPools();
            Run("postgres", $"DROP DATABASE {Name} WITH (FORCE)");
        }

        private static string ConnectionString(string database)
        {
            return new NpgsqlConnectionStringBuilder { Host = Server, Database = database, Username = Username, Password = Password }.ConnectionString;
        }

        private static void Run(string database, string sql, object parameters = null)
        {
            using (var connection = new NpgsqlConnection(ConnectionString(database)))
            {
                connection.Execute(sql, parameters);
            }
        }

        private static string FindRepositoryRoot()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(directory.FullName, "schema")))
            {
                directory = directory.Parent;
            }
            return directory.FullName;
        }
    }
}
