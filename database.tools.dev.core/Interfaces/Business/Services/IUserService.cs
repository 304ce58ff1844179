using database.tools.dev.core.Models;
using System;
using System.Threading.Tasks;

namespace database.tools.dev.core.Interfaces.Business.Services
{
    public interface IUserService
    {
        /// <summary>
        /// Null usernames hashes every user's password; progress is a fraction from 0 to 1.
        /// </summary>
        Task HashPasswords(NamespaceModel namespaceModel, Action<float> progress, params string[] usernames);
    }
}
