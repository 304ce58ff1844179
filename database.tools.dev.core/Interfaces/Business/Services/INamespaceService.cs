using database.tools.dev.core.Models;
using database.tools.dev.core.Models.ClientService;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace database.tools.dev.core.Interfaces.Business.Services
{
    public interface INamespaceService
    {
        Task<IEnumerable<NamespaceModel>> GetNamespaces();

        Task<IEnumerable<ClientModel>> GetClients(string server, string database, string username, string password);

        /// <summary>
        /// The data is a drop's data object, asked through its GetData(string) method for "FileDrop".
        /// </summary>
        Task<ImportedClientModels> GetClientsFromEmail(object data, string username, string password);

        /// <summary>
        /// Null when a namespace of that name exists.
        /// </summary>
        Task<NamespaceModel> AddNamespace(ClientModel client, string server, string database, string username, string password);

        /// <summary>
        /// Null when no namespace has that NamespaceId.
        /// </summary>
        Task<NamespaceModel> UpdateNamespace(NamespaceModel namespaceModel);

        Task<bool> DeleteNamespace(string namespaceName);

        Task<IEnumerable<DFVersionModel>> GetVersions(NamespaceModel namespaceModel, int count);
    }
}
