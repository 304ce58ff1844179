/*
 * Exercises the namespace and database-connection services against throwaway PostgreSQL databases:
 * connecting to a control database, registering a client database as a namespace, viewing and
 * saving it, deleting it, and importing clients from a remote database or from a dropped email
 * file. TestDatabase.Connect or AddNamespace points the shared connection factory at the control
 * database before the namespace service is used. Connection strings are checked by round-tripping
 * them through the string builder and the splitter.
 */
using database.tools.dev.core.Interfaces.Business.Services;
using database.tools.dev.core.Interfaces.DAL;
using database.tools.dev.core.Interfaces.DAL.Repositories;
using database.tools.dev.core.Models.ClientService;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace database.tools.dev.tests
{
    public class NamespaceServiceTests
    {
        private readonly INamespaceService _namespaceService = TestDatabase.Get<INamespaceService>();
        private readonly IDatabaseConnectionService _databaseConnectionService = TestDatabase.Get<IDatabaseConnectionService>();
        private readonly IDatabaseConnectionRepository _databaseConnectionRepository = TestDatabase.Get<IDatabaseConnectionRepository>();

        [Fact]
        public async Task ConnectListsTheNamespacesByName()
        {
            using (var control = new TestDatabase("control.sql"))
            {
                // Inserted in reverse order, so the assertion shows that the list is sorted by
                // name.
                control.Execute("INSERT INTO namespace (namespace, clientid) VALUES ('zeta', 2), ('alpha', 1)");

                await control.Connect();

                Assert.Equal(new[] { "alpha", "zeta" }, (await _namespaceService.GetNamespaces()).Select(obj => obj.Namespace));
            }
        }

        [Fact]
        public async Task ConnectWithAWrongLoginThrows()
        {
            using (var control = new TestDatabase("control.sql"))
            {
                // A bad password makes Initialise throw; the test accepts any exception type.
                await Assert.ThrowsAnyAsync<Exception>(() => TestDatabase.Get<IDatabaseConnectionFactory>().Initialise(TestDatabase.Server, control.Name, TestDatabase.Username, "wrong"));
            }
        }

        [Fact]
        public async Task NewNamespaceAddsItsConnectionAndAnExistingNameIsRefused()
        {
            using (var control = new TestDatabase("control.sql"))
            using (var client = new TestDatabase("client.sql"))
            {
                var namespaceModel = await control.AddNamespace(client);

                // AddNamespace defaults to client 7 named acme, and a new namespace comes back
                // with jobs and workflows both switched on.
                Assert.Equal(("acme", 7, true, true), (namespaceModel.Namespace, namespaceModel.ClientId, namespaceModel.ScheduleJobs, namespaceModel.ExecuteWorkflows));
                var databaseConnection = await _databaseConnectionRepository.GetDatabaseConnection(namespaceModel.DatabaseConnectionId);
                Assert.Equal("acme", databaseConnection.Name);
                // The stored string matches one built with a null provider.
                Assert.Equal(_databaseConnectionService.GetDatabaseConnectionString(null, TestDatabase.Server, client.Name, TestDatabase.Username, TestDatabase.Password), databaseConnection.DatabaseConnectionString);

                // Registering the same name again returns null and creates no second connection
                // row.
                Assert.Null(await control.AddNamespace(client));
                Assert.Equal(1L, control.Query<long>("SELECT count(*) FROM databaseconnection"));
            }
        }

        [Fact]
        public async Task ViewShowsTheConnectionAndVersionAndSaveWritesBothBack()
        {
            using (var control = new TestDatabase("control.sql"))
            using (var client = new TestDatabase("client.sql"))
            {
                // Versions are inserted out of order, so a limit of 1 must pick the highest, 12.
                client.Execute("INSERT INTO dfversion VALUES (3), (12), (5)");
                var namespaceModel = await control.AddNamespace(client);

                // View, as NamespaceDialog loads it.
                var databaseConnection = await _databaseConnectionRepository.GetDatabaseConnection(namespaceModel.DatabaseConnectionId);
                var parts = _databaseConnectionService.GetDatabaseConnectionParts(databaseConnection.DatabaseConnectionString);
                // Provider splits back as null because the stored string was built without one.
                Assert.Equal((null, TestDatabase.Server, client.Name, TestDatabase.Username, TestDatabase.Password), (parts.Provider, parts.Server, parts.Database, parts.Username, parts.Password));
                Assert.Equal(12, (await _namespaceService.GetVersions(namespaceModel, 1)).Single().VersionNumber);

                // Save, as NamespaceDialog writes it.
                namespaceModel.Namespace = "acme2";
                namespaceModel.ScheduleJobs = false;
                // A non-null result means the namespace row was found and updated.
                Assert.NotNull(await _namespaceService.UpdateNamespace(namespaceModel));
                var databaseConnectionString = _databaseConnectionService.GetDatabaseConnectionString("PostgreSQL", TestDatabase.Server, client.Name, TestDatabase.Username, TestDatabase.Password);
                // Arguments after the id are the new string, the kept name, a 60 second query
                // timeout and the encrypted flag.
                Assert.True(await _databaseConnectionRepository.UpdateDatabaseConnection(databaseConnection.DatabaseConnectionId, databaseConnectionString, databaseConnection.Name, 60, true));

                var saved = (await _namespaceService.GetNamespaces()).Single();
                Assert.Equal(("acme2", false, true), (saved.Namespace, saved.ScheduleJobs, saved.ExecuteWorkflows));
                databaseConnection = await _databaseConnectionRepository.GetDatabaseConnection(namespaceModel.DatabaseConnectionId);
                Assert.Equal((databaseConnectionString, 60, true), (databaseConnection.DatabaseConnectionString, databaseConnection.StandardQueryTimeout, databaseConnection.IsEncrypted));
                // The saved connection, provider and all, still reaches the namespace's database.
                Assert.Equal(3, (await _namespaceService.GetVersions(saved, 5)).Last().VersionNumber);

                // An id that matches no row makes UpdateNamespace return null.
                namespaceModel.NamespaceId = -1;
                Assert.Null(await _namespaceService.UpdateNamespace(namespaceModel));
            }
        }

        [Fact]
        public async Task DeleteRemovesTheNamespaceAndItsConnectionAndAnUnknownNameGivesFalse()
        {
            using (var control = new TestDatabase("control.sql"))
            using (var client = new TestDatabase("client.sql"))
            {
                await control.AddNamespace(client, "first");
                await control.AddNamespace(client, "second");

                // The first delete finds the name; the second finds nothing and returns false.
                Assert.True(await _namespaceService.DeleteNamespace("first"));
                Assert.False(await _namespaceService.DeleteNamespace("first"));

                Assert.Equal("second", (await _namespaceService.GetNamespaces()).Single().Namespace);
                // Only the remaining namespace's connection row is left.
                Assert.Equal(1L, control.Query<long>("SELECT count(*) FROM databaseconnection"));
            }
        }

        [Fact]
        public void AConnectionStringSplitsBackIntoItsPartsAndAnEmptyPartIsLeftOut()
        {
            var parts = _databaseConnectionService.GetDatabaseConnectionParts(
                _databaseConnectionService.GetDatabaseConnectionString("PostgreSQL", "db01", "ClientDB", "sa", "p;w=d"));
            // A password containing ';' and '=' survives the round trip unchanged.
            Assert.Equal(("PostgreSQL", "db01", "ClientDB", "sa", "p;w=d"), (parts.Provider, parts.Server, parts.Database, parts.Username, parts.Password));

            // An empty provider leaves the Provider key out of the string entirely, matched
            // case-insensitively.
            Assert.DoesNotContain("Provider", _databaseConnectionService.GetDatabaseConnectionString("", "db01", "ClientDB", "sa", "pwd"), StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public async Task RemoteConnectListsTheClientsAndImportRegistersTheSelectedOne()
        {
            using (var control = new TestDatabase("control.sql"))
            using (var remote = new TestDatabase("client.sql"))
            {
                // The client rows are (id, name); the namespaces are listed as globex then
                // initech.
                remote.Execute("INSERT INTO client VALUES (20, 'globex'), (10, 'initech')");
                await control.Connect();

                var clients = (await _namespaceService.GetClients(TestDatabase.Server, remote.Name, TestDatabase.Username, TestDatabase.Password)).ToList();
                Assert.Equal(new[] { "globex", "initech" }, clients.Select(obj => obj.Namespace));

                // clients[1] is initech, and its id 10 is carried into the imported namespace.
                var imported = await _namespaceService.AddNamespace(clients[1], TestDatabase.Server, remote.Name, TestDatabase.Username, TestDatabase.Password);
                Assert.Equal(("initech", 10), (imported.Namespace, imported.ClientId));
            }
        }

        [Fact]
        public async Task AnEmailDropNamesTheRemoteServerAndDatabaseAndListsItsClients()
        {
            using (var remote = new TestDatabase("client.sql"))
            {
                remote.Execute("INSERT INTO client VALUES (10, 'initech')");
                var email = Path.GetTempFileName();
                // Uses an uppercase "SERVER:" key and a "database =" key with an equals sign, so
                // the email parser has to accept both spellings.
                File.WriteAllText(email, $"Subject: new client\r\n\r\nSERVER: {TestDatabase.Server}\r\ndatabase = {remote.Name}\r\n");

                var imported = await _namespaceService.GetClientsFromEmail(new DroppedFiles(email), TestDatabase.Username, TestDatabase.Password);

                Assert.Equal((TestDatabase.Server, remote.Name), (imported.ServerName, imported.DatabaseName));
                Assert.Equal("initech", imported.Single().Namespace);

                File.WriteAllText(email, $"Server: {TestDatabase.Server}\r\n");
                // With a server but no database, the parser throws, and its message asks for both.
                var exception = await Assert.ThrowsAsync<InvalidOperationException>(() => _namespaceService.GetClientsFromEmail(new DroppedFiles(email), TestDatabase.Username, TestDatabase.Password));
                Assert.Contains("server and a database", exception.Message);
                // A drop with no files throws as well.
                await Assert.ThrowsAsync<InvalidOperationException>(() => _namespaceService.GetClientsFromEmail(new DroppedFiles(), TestDatabase.Username, TestDatabase.Password));
                File.Delete(email);
            }
        }

        /// <summary>
        /// What a WPF drop hands on: a data object that gives the dropped files' paths for "FileDrop".
        /// </summary>
        private class DroppedFiles
        {
            private readonly string[] _paths;

            public DroppedFiles(params string[] paths)
            {
                _paths = paths;
            }

            /// <summary>
            /// Returns the paths only for the "FileDrop" format and null for any other format.
            /// </summary>
            public object GetData(string format)
            {
                return format == "FileDrop" ? _paths : null;
            }
        }
    }
}
