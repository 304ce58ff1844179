/*
 * Checks password hashing on a client database's users table, for one named user and for all
 * users. Plain-text and pre-hashed passwords are seeded, HashPasswords runs through a registered
 * namespace, and the stored values are then verified with BCrypt. The service's log and progress
 * are captured in lists.
 */
using database.tools.dev.core.Interfaces.Business;
using database.tools.dev.core.Interfaces.Business.Services;
using database.tools.dev.dal.Repositories.LogRepository;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace database.tools.dev.tests
{
    public class UserServiceTests
    {
        private readonly IUserService _userService = TestDatabase.Get<IUserService>();
        private readonly List<string> _log = new List<string>();
        private readonly List<float> _progress = new List<float>();

        public UserServiceTests()
        {
            ((ISetLog)_userService).SetLog(new ActionLogRepository(_log.Add));
        }

        [Fact]
        public async Task JustCAdminHashesOnlyCAdminsPassword()
        {
            using (var control = new TestDatabase("control.sql"))
            using (var client = new TestDatabase("client.sql"))
            {
                client.Execute("INSERT INTO users (username, password) VALUES ('CAdmin', 'admin1'), ('bob', 'bob1')");

                // The third argument names the single user whose password is hashed.
                await _userService.HashPasswords(await control.AddNamespace(client), _progress.Add, "CAdmin");

                Assert.True(BCrypt.Net.BCrypt.Verify("admin1", client.Query<string>("SELECT password FROM users WHERE username = 'CAdmin'")));
                // Bob's plain-text password is left as it was.
                Assert.Equal("bob1", client.Query<string>("SELECT password FROM users WHERE username = 'bob'"));
                Assert.Equal(new[] { "'CAdmin' hashed." }, _log);
                // Hashing one user reports a single progress value of 1.
                Assert.Equal(new[] { 1f }, _progress);
            }
        }

        [Fact]
        public async Task AllUsersHashesEveryPasswordAndLeavesOneAlreadyHashed()
        {
            using (var control = new TestDatabase("control.sql"))
            using (var client = new TestDatabase("client.sql"))
            {
                // Bob is seeded with an existing BCrypt hash, to check that a hashed value is
                // recognised and not hashed again.
                var bobsHash = BCrypt.Net.BCrypt.HashPassword("bob1");
                client.Execute("INSERT INTO users (username, password) VALUES ('alice', 'alice1'), ('bob', @bobsHash), ('carol', 'carol1')", new { bobsHash });

                // A null user name hashes every user.
                await _userService.HashPasswords(await control.AddNamespace(client), _progress.Add, null);

                Assert.True(BCrypt.Net.BCrypt.Verify("alice1", client.Query<string>("SELECT password FROM users WHERE username = 'alice'")));
                Assert.True(BCrypt.Net.BCrypt.Verify("carol1", client.Query<string>("SELECT password FROM users WHERE username = 'carol'")));
                Assert.Equal(bobsHash, client.Query<string>("SELECT password FROM users WHERE username = 'bob'"));
                // Users are handled in name order, and the already-hashed one gets its own log
                // message.
                Assert.Equal(new[] { "'alice' hashed.", "'bob' is already hashed, left as it is.", "'carol' hashed." }, _log);
                // Progress is reported per user out of three (1/3, 2/3, 1), including the skipped
                // one.
                Assert.Equal(new[] { 1 / 3f, 2 / 3f, 1f }, _progress);
            }
        }
    }
}
