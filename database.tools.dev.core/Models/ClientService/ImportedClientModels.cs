using System.Collections.Generic;

namespace database.tools.dev.core.Models.ClientService
{
    /// <summary>
    /// The clients read from a remote database, with the server and database that they were read from.
    /// </summary>
    public class ImportedClientModels : List<ClientModel>
    {
        public ImportedClientModels(IEnumerable<ClientModel> clientModels) : base(clientModels)
        {
        }

        public string ServerName { get; set; }

        public string DatabaseName { get; set; }
    }
}
