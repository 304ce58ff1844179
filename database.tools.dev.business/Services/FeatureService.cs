using Dapper;
using database.tools.dev.core.Interfaces.Business;
using database.tools.dev.core.Interfaces.Business.Services;
using database.tools.dev.core.Interfaces.DAL;
using database.tools.dev.core.Interfaces.DAL.Repositories;
using database.tools.dev.core.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace database.tools.dev.business.Services
{
    /// <summary>
    /// SetLog must be called before OverwriteFeatureRolesForRole, which logs through _logRepository
    /// without a null check.
    /// </summary>
    [Export(typeof(IFeatureService))]
    public class FeatureService : IFeatureService, ISetLog
    {
        private readonly IDatabaseConnectionFactory _databaseConnectionFactory;
        private readonly IDatabaseConnectionRepository _databaseConnectionRepository;
        private ILogRepository _logRepository;

        [ImportingConstructor]
        public FeatureService(IDatabaseConnectionFactory databaseConnectionFactory, IDatabaseConnectionRepository databaseConnectionRepository)
        {
            _databaseConnectionFactory = databaseConnectionFactory;
            _databaseConnectionRepository = databaseConnectionRepository;
        }

        public void SetLog(ILogRepository logRepository)
        {
            _logRepository = logRepository;
        }

        public Task<IEnumerable<RoleModel>> GetRoles(NamespaceModel namespaceModel)
        {
            return Query<RoleModel>(namespaceModel, "SELECT roleid, shortname FROM role ORDER BY shortname");
        }

        public Task<IEnumerable<FeatureModel>> GetFeatures(NamespaceModel namespaceModel)
        {
            return Query<FeatureModel>(namespaceModel, "SELECT featureid, shortname FROM feature ORDER BY shortname");
        }

        public Task<IEnumerable<FeatureRoleModel>> GetActiveFeatureRolesForRole(NamespaceModel namespaceModel, int roleId)
        {
            return Query<FeatureRoleModel>(namespaceModel, "SELECT featureid, roleid FROM featurerole WHERE roleid = @roleId AND isactive", new { roleId });
        }

        /// <summary>
        /// In one transaction every feature of the role goes inactive, then each given feature is made active.
        /// </summary>
        public async Task OverwriteFeatureRolesForRole(NamespaceModel namespaceModel, IEnumerable<FeatureModel> features, int roleId, Action<float> progress)
        {
            // Listed once so the count can drive progress and the sequence is not enumerated
            // again.
            var featureModels = features.ToList();
            using (var connection = await _databaseConnectionFactory.OpenConnection(_databaseConnectionRepository, namespaceModel))
            using (var transaction = connection.BeginTransaction())
            {
                // Every link of the role is switched off first. Links for features not given stay
                // as inactive rows instead of being deleted, and an empty list leaves the role
                // with none active.
                await connection.ExecuteAsync("UPDATE featurerole SET isactive = false WHERE roleid = @roleId", new { roleId }, transaction);
                for (int i = 0; i < featureModels.Count; i++)
                {
                    var feature = featureModels[i];
                    // The upsert needs a unique constraint on (featureid, roleid). It turns an
                    // existing inactive row back on instead of adding a second one.
                    await connection.ExecuteAsync(
                        "INSERT INTO featurerole (featureid, roleid, isactive) VALUES (@FeatureId, @roleId, true) ON CONFLICT (featureid, roleid) DO UPDATE SET isactive = true",
                        new { feature.FeatureId, roleId }, transaction);
                    _logRepository.Log($"'{feature.ShortName}' ({feature.FeatureId}) made active.");
                    // For 2 features this reports 0.5, then 1. An empty list reports nothing, so
                    // it never divides by zero.
                    progress((i + 1) / (float)featureModels.Count);
                }
                // Without this commit, disposing the transaction rolls everything back. A failure
                // partway leaves the role unchanged, even though some lines were already logged.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Dapper buffers the rows by default, so disposing the connection before the caller reads
        /// them is fine.
        /// </summary>
        private async Task<IEnumerable<T>> Query<T>(NamespaceModel namespaceModel, string sql, object parameters = null)
        {
            using (var connection = await _databaseConnectionFactory.OpenConnection(_databaseConnectionRepository, namespaceModel))
            {
                return await connection.QueryAsync<T>(sql, parameters);
            }
        }
    }
}
