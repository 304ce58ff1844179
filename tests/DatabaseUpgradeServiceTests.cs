/*
 * Runs the upgrade tool found at stubs/DBUpgrade.exe over a temporary folder of numbered SQL
 * scripts against a fresh client database, and checks the log lines and progress values that the
 * upgrade service reports. Each test instance writes two scripts into its own temporary folder in
 * the constructor and deletes the folder in Dispose. The service's log is redirected into a list,
 * so the assertions can compare exact messages in order.
 */
using database.tools.dev.core.Interfaces.Business;
using database.tools.dev.core.Interfaces.Business.Services;
using database.tools.dev.core.Interfaces.DAL.Repositories;
using database.tools.dev.dal.Repositories.LogRepository;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace database.tools.dev.tests
{
    public class DatabaseUpgradeServiceTests : IDisposable
    {
        /// <summary>
        /// RepositoryRoot is found by walking up from the test binaries to the first folder that
        /// holds a schema directory.
        /// </summary>
        private static readonly string DBUpgradeExePath = Path.Combine(TestDatabase.RepositoryRoot, "stubs", "DBUpgrade.exe");

        private readonly IDatabaseUpgradeService _databaseUpgradeService = TestDatabase.Get<IDatabaseUpgradeService>();
        /// <summary>
        /// A new folder for each test instance; Dispose deletes it recursively, together with any
        /// extra script a test adds.
        /// </summary>
        private readonly string _scriptsPath = Directory.CreateTempSubdirectory().FullName;
        private readonly List<string> _log = new List<string>();
        private readonly List<float> _progress = new List<float>();

        public DatabaseUpgradeServiceTests()
        {
            ((ISetLog)_databaseUpgradeService).SetLog(new ActionLogRepository(_log.Add));
            // The numeric prefixes set the run order, and the second script inserts into the table
            // that the first one creates.
            File.WriteAllText(Path.Combine(_scriptsPath, "1_orders.sql"), "CREATE TABLE orders (orderid int);");
            File.WriteAllText(Path.Combine(_scriptsPath, "2_order.sql"), "INSERT INTO orders VALUES (1);");
        }

        public void Dispose()
        {
            Directory.Delete(_scriptsPath, true);
        }

        [Fact]
        public async Task UpgradeAppliesEachNewScriptOnceAndRecordsItsVersion()
        {
            using (var control = new TestDatabase("control.sql"))
            using (var client = new TestDatabase("client.sql"))
            {
                var namespaceModel = await control.AddNamespace(client);
                var databaseConnection = await TestDatabase.Get<IDatabaseConnectionRepository>().GetDatabaseConnection(namespaceModel.DatabaseConnectionId);

                await _databaseUpgradeService.UpgradeDatabase(databaseConnection.DatabaseConnectionString, DBUpgradeExePath, _scriptsPath, _progress.Add);

                Assert.Equal(new[] { "Applied 1_orders.sql", "Applied 2_order.sql" }, _log);
                // With two scripts, progress goes 0.5 then 1, one value per script, followed by a
                // further 1.
                Assert.Equal(new[] { 0.5f, 1f, 1f }, _progress);
                // Versions come back newest first, capped at five, so the two applied scripts read
                // as 2 then 1.
                Assert.Equal(new[] { 2, 1 }, (await TestDatabase.Get<INamespaceService>().GetVersions(namespaceModel, 5)).Select(obj => obj.VersionNumber));

                // Only the log is cleared, which is why the second run's progress values are not
                // asserted.
                _log.Clear();
                await _databaseUpgradeService.UpgradeDatabase(databaseConnection.DatabaseConnectionString, DBUpgradeExePath, _scriptsPath, _progress.Add);

                Assert.Equal(new[] { "Up to date 1_orders.sql", "Up to date 2_order.sql" }, _log);
                // One row shows that the second run did not execute the INSERT script again.
                Assert.Equal(1L, client.Query<long>("SELECT count(*) FROM orders"));
            }
        }

        [Fact]
        public async Task AFailingScriptStopsTheToolAndItsExitCodeIsLogged()
        {
            using (var client = new TestDatabase("client.sql"))
            {
                // The third script inserts into a table named missing, so the tool is expected to
                // fail on it.
                File.WriteAllText(Path.Combine(_scriptsPath, "3_broken.sql"), "INSERT INTO missing VALUES (1);");
                // This test registers no namespace; the connection string is built directly, with
                // the PostgreSQL provider.
                var databaseConnectionString = TestDatabase.Get<IDatabaseConnectionService>().GetDatabaseConnectionString("PostgreSQL", TestDatabase.Server, client.Name, TestDatabase.Username, TestDatabase.Password);

                await _databaseUpgradeService.UpgradeDatabase(databaseConnectionString, DBUpgradeExePath, _scriptsPath, _progress.Add);

                Assert.Contains("Failed 3_broken.sql", _log);
                Assert.Contains($"'{DBUpgradeExePath}' exited with code 1.", _log);
                // The two good scripts are recorded as version 2, and the failed third script adds
                // no version.
                Assert.Equal(2, client.Query<int>("SELECT max(versionnumber) FROM dfversion"));
                // Progress still ends at 1 after a failure.
                Assert.Equal(1f, _progress.Last());
            }
        }
    }
}
