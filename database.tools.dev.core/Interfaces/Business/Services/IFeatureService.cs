using database.tools.dev.core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace database.tools.dev.core.Interfaces.Business.Services
{
    public interface IFeatureService
    {
        Task<IEnumerable<RoleModel>> GetRoles(NamespaceModel namespaceModel);

        Task<IEnumerable<FeatureModel>> GetFeatures(NamespaceModel namespaceModel);

        Task<IEnumerable<FeatureRoleModel>> GetActiveFeatureRolesForRole(NamespaceModel namespaceModel, int roleId);

        /// <summary>
        /// Features not listed end inactive for the role. An empty list deactivates all of them.
        /// </summary>
        Task OverwriteFeatureRolesForRole(NamespaceModel namespaceModel, IEnumerable<FeatureModel> features, int roleId, Action<float> progress);
    }
}
