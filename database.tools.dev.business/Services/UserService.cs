using Dapper;
using database.tools.dev.core.Interfaces.Business;
using database.tools.dev.core.Interfaces.Business.Services;
using database.tools.dev.core.Interfaces.DAL;
using database.tools.dev.core.Interfaces.DAL.Repositories;
using database.tools.dev.core.Models;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace database.tools.dev.business.Services
{
    [Export(typeof(IUserService))]
    public class UserService : IUserService, ISetLog
    {
        /// <summary>
        /// Matches bcrypt output: "$2", an optional variant letter, a two-digit cost, then 22 salt
        /// and 31 hash characters (53). Matching rows are skipped, so rerunning never hashes a
        /// hash.
        /// </summary>
        private static readonly Regex BCryptHash = new Regex(@"^\$2[abxy]?\$\d\d\$[./A-Za-z0-9]{53}$");

        private readonly IDatabaseConnectionFactory _databaseConnectionFactory;
        private readonly IDatabaseConnectionRepository _databaseConnectionRepository;
        private ILogRepository _logRepository;

        [ImportingConstructor]
        public UserService(IDatabaseConnectionFactory databaseConnectionFactory, IDatabaseConnectionRepository databaseConnectionRepository)
        {
            _databaseConnectionFactory = databaseConnectionFactory;
            _databaseConnectionRepository = databaseConnectionRepository;
        }

        public void SetLog(ILogRepository logRepository)
        {
            _logRepository = logRepository;
        }

        public async Task HashPasswords(NamespaceModel namespaceModel, Action<float> progress, params string[] usernames)
        {
            using (var connection = await _databaseConnectionFactory.OpenConnection(_databaseConnectionRepository, namespaceModel))
            {
                // Only a null array selects every user. Calling with no names through params
                // passes an empty array, which selects nobody. The empty array stands in for null
                // so ANY always gets an array.
                var users = (await connection.QueryAsync<(int UserId, string Username, string Password)>(
                    "SELECT userid, username, password FROM users WHERE @allUsers OR username = ANY(@usernames) ORDER BY username",
                    new { allUsers = usernames == null, usernames = usernames ?? new string[0] })).ToList();

                for (int i = 0; i < users.Count; i++)
                {
                    var user = users[i];
                    if (BCryptHash.IsMatch(user.Password))
                    {
                        _logRepository.Log($"'{user.Username}' is already hashed, left as it is.");
                    }
                    else
                    {
                        // Runs off the calling thread, since bcrypt is deliberately slow.
                        var hash = await Task.Run(() => BCrypt.Net.BCrypt.HashPassword(user.Password));
                        // Each update commits on its own. After a failure, the users already done
                        // stay hashed, and a rerun skips them.
                        await connection.ExecuteAsync("UPDATE users SET password = @hash WHERE userid = @UserId", new { hash, user.UserId });
                        _logRepository.Log($"'{user.Username}' hashed.");
                    }
                    // No users means no progress reports at all.
                    progress((i + 1) / (float)users.Count);
                }
            }
        }
    }
}
