/*
 * Checks that the feature service lists roles and features, and that saving a role's feature set
 * replaces that role's active feature-role rows. The test seeds roles, features and feature-role
 * links straight into a client database, then works through the service via a registered
 * namespace. It captures the service's log and progress in lists.
 */
using database.tools.dev.core.Interfaces.Business;
using database.tools.dev.core.Interfaces.Business.Services;
using database.tools.dev.dal.Repositories.LogRepository;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace database.tools.dev.tests
{
    public class FeatureServiceTests
    {
        private readonly IFeatureService _featureService = TestDatabase.Get<IFeatureService>();
        private readonly List<string> _log = new List<string>();
        private readonly List<float> _progress = new List<float>();

        public FeatureServiceTests()
        {
            ((ISetLog)_featureService).SetLog(new ActionLogRepository(_log.Add));
        }

        [Fact]
        public async Task SavingARolesFeaturesMakesExactlyThoseActive()
        {
            using (var control = new TestDatabase("control.sql"))
            using (var client = new TestDatabase("client.sql"))
            {
                // Roles 1 Manager, 2 Clerk; features 1 Reports, 2 Billing, 3 Audit.
                client.Execute("INSERT INTO role (shortname) VALUES ('Manager'), ('Clerk'); INSERT INTO feature (shortname) VALUES ('Reports'), ('Billing'), ('Audit')");
                // Each tuple is (featureid, roleid, isactive), so Reports and Audit start active
                // for Manager, and Audit starts active for Clerk.
                client.Execute("INSERT INTO featurerole VALUES (1, 1, true), (3, 1, true), (3, 2, true)");
                var namespaceModel = await control.AddNamespace(client);

                // Both lists come back sorted by short name, not by insertion order.
                Assert.Equal(new[] { "Clerk", "Manager" }, (await _featureService.GetRoles(namespaceModel)).Select(obj => obj.ShortName));
                var features = (await _featureService.GetFeatures(namespaceModel)).ToList();
                Assert.Equal(new[] { "Audit", "Billing", "Reports" }, features.Select(obj => obj.ShortName));

                // Saves Reports and Billing for Manager (role 1): Audit must be switched off,
                // Billing added and Reports kept. Both saved features are logged as made active,
                // and progress advances 0.5 then 1, one step per saved feature.
                await _featureService.OverwriteFeatureRolesForRole(namespaceModel, features.Where(obj => obj.ShortName != "Audit"), 1, _progress.Add);

                Assert.Equal(new[] { 1, 2 }, (await _featureService.GetActiveFeatureRolesForRole(namespaceModel, 1)).Select(obj => obj.FeatureId).OrderBy(id => id));
                // The Audit row for Manager is kept with isactive false rather than deleted.
                Assert.False(client.Query<bool>("SELECT isactive FROM featurerole WHERE featureid = 3 AND roleid = 1"));
                // Overwriting role 1 leaves Clerk's Audit link untouched.
                Assert.Equal(new[] { 3 }, (await _featureService.GetActiveFeatureRolesForRole(namespaceModel, 2)).Select(obj => obj.FeatureId));
                Assert.Equal(new[] { "'Billing' (2) made active.", "'Reports' (1) made active." }, _log);
                Assert.Equal(new[] { 0.5f, 1f }, _progress);

                // An empty feature list deactivates every feature of the role.
                await _featureService.OverwriteFeatureRolesForRole(namespaceModel, new core.Models.FeatureModel[0], 1, _progress.Add);

                Assert.Empty(await _featureService.GetActiveFeatureRolesForRole(namespaceModel, 1));
            }
        }
    }
}
