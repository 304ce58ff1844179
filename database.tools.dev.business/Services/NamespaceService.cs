using Dapper;
using database.tools.dev.core.Interfaces.Business.Services;
using database.tools.dev.core.Interfaces.DAL;
using database.tools.dev.core.Interfaces.DAL.Repositories;
using database.tools.dev.core.Models;
using database.tools.dev.core.Models.ClientService;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace database.tools.dev.business.Services
{
    [Export(typeof(INamespaceService))]
    public class NamespaceService : INamespaceService
    {
        private readonly IDatabaseConnectionFactory _databaseConnectionFactory;
        private readonly IDatabaseConnectionRepository _databaseConnectionRepository;
        private readonly IDatabaseConnectionService _databaseConnectionService;

        [ImportingConstructor]
        public NamespaceService(IDatabaseConnectionFactory databaseConnectionFactory, IDatabaseConnectionRepository databaseConnectionRepository, IDatabaseConnectionService databaseConnectionService)
        {
            _databaseConnectionFactory = databaseConnectionFactory;
            _databaseConnectionRepository = databaseConnectionRepository;
            _databaseConnectionService = databaseConnectionService;
        }

        public async Task<IEnumerable<NamespaceModel>> GetNamespaces()
        {
            // The parameterless overload opens the control database set by Initialise.
            using (var connection = await _databaseConnectionFactory.OpenConnection())
            {
                return await connection.QueryAsync<NamespaceModel>("SELECT * FROM namespace ORDER BY namespace");
            }
        }

        public async Task<IEnumerable<ClientModel>> GetClients(string server, string database, string username, string password)
        {
            // No provider is passed, so the string carries no Provider key.
            var databaseConnectionString = _databaseConnectionService.GetDatabaseConnectionString(null, server, database, username, password);
            using (var connection = await _databaseConnectionFactory.OpenConnection(databaseConnectionString))
            {
                return await connection.QueryAsync<ClientModel>("SELECT clientid, namespace FROM client ORDER BY namespace");
            }
        }

        /// <summary>
        /// Takes the server and database from the first dropped file's lines, such as "Server: db01" and "Database = ClientDB".
        /// </summary>
        public async Task<ImportedClientModels> GetClientsFromEmail(object data, string username, string password)
        {
            // Any object with a public GetData(string) method is accepted; one without it makes
            // this line throw. A result that is not a string[] counts as no file.
            var files = data.GetType().GetMethod("GetData", new[] { typeof(string) }).Invoke(data, new object[] { "FileDrop" }) as string[];
            if (files == null || files.Length == 0)
            {
                throw new InvalidOperationException("No file was dropped.");
            }

            // Only the first dropped file is read; any others are ignored.
            var text = File.ReadAllText(files[0]);
            string Find(string name)
            {
                // The name goes into the pattern unescaped, so only plain words are safe. The
                // first line that matches wins, and the value stops at whitespace: "Server = db01
                // backup" gives "db01".
                var match = Regex.Match(text, $@"^\s*{name}\s*[:=]\s*(\S+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                return match.Success ? match.Groups[1].Value : null;
            }

            var server = Find("Server");
            var database = Find("Database");
            if (server == null || database == null)
            {
                throw new InvalidOperationException($"'{files[0]}' does not name both a server and a database.");
            }

            // This connects to the client database with the given credentials before returning.
            // Server and database are handed back so the caller can add a namespace from them.
            return new ImportedClientModels(await GetClients(server, database, username, password))
            {
                ServerName = server,
                DatabaseName = database
            };
        }

        public async Task<NamespaceModel> AddNamespace(ClientModel client, string server, string database, string username, string password)
        {
            // The existence check and both inserts share one transaction. The early return skips
            // Commit, so nothing is written when the name is taken.
            using (var connection = await _databaseConnectionFactory.OpenConnection())
            using (var transaction = connection.BeginTransaction())
            {
                if (await connection.ExecuteScalarAsync<bool>("SELECT EXISTS (SELECT 1 FROM namespace WHERE namespace = @Namespace)", client, transaction))
                {
                    return null;
                }

                // The connection row comes first because the namespace row stores its generated
                // id. It is named after the namespace.
                var databaseConnectionId = await connection.ExecuteScalarAsync<int>(
                    "INSERT INTO databaseconnection (databaseconnectionstring, name) VALUES (@databaseConnectionString, @name) RETURNING databaseconnectionid",
                    new { databaseConnectionString = _databaseConnectionService.GetDatabaseConnectionString(null, server, database, username, password), name = client.Namespace },
                    transaction);
                // New namespaces always start with schedulejobs and executeworkflows on.
                var namespaceModel = await connection.QuerySingleAsync<NamespaceModel>(
                    "INSERT INTO namespace (namespace, clientid, schedulejobs, executeworkflows, databaseconnectionid) VALUES (@Namespace, @ClientId, true, true, @databaseConnectionId) RETURNING *",
                    new { client.Namespace, client.ClientId, databaseConnectionId },
                    transaction);
                transaction.Commit();
                return namespaceModel;
            }
        }

        public async Task<NamespaceModel> UpdateNamespace(NamespaceModel namespaceModel)
        {
            using (var connection = await _databaseConnectionFactory.OpenConnection())
            {
                // This gives null when no row has that NamespaceId. databaseconnectionid is never
                // changed here.
                return await connection.QuerySingleOrDefaultAsync<NamespaceModel>(
                    "UPDATE namespace SET namespace = @Namespace, clientid = @ClientId, schedulejobs = @ScheduleJobs, executeworkflows = @ExecuteWorkflows WHERE namespaceid = @NamespaceId RETURNING *",
                    namespaceModel);
            }
        }

        public async Task<bool> DeleteNamespace(string namespaceName)
        {
            using (var connection = await _databaseConnectionFactory.OpenConnection())
            using (var transaction = connection.BeginTransaction())
            {
                // int? makes "no such namespace" come back as null instead of 0. Returning without
                // Commit then changes nothing.
                var databaseConnectionId = await connection.ExecuteScalarAsync<int?>(
                    "DELETE FROM namespace WHERE namespace = @namespaceName RETURNING databaseconnectionid", new { namespaceName }, transaction);
                if (databaseConnectionId == null)
                {
                    return false;
                }

                // The connection row is removed only after the namespace that used it is gone,
                // inside the same transaction.
                await connection.ExecuteAsync("DELETE FROM databaseconnection WHERE databaseconnectionid = @databaseConnectionId", new { databaseConnectionId }, transaction);
                transaction.Commit();
                return true;
            }
        }

        public async Task<IEnumerable<DFVersionModel>> GetVersions(NamespaceModel namespaceModel, int count)
        {
            using (var connection = await _databaseConnectionFactory.OpenConnection(_databaseConnectionRepository, namespaceModel))
            {
                // This returns versions newest first, at most count of them. A count of 0 gives
                // none, and a negative count is an error in PostgreSQL.
                return await connection.QueryAsync<DFVersionModel>("SELECT versionnumber FROM dfversion ORDER BY versionnumber DESC LIMIT @count", new { count });
            }
        }
    }
}
