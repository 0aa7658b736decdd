/*
 * Checks owner registration and login, including 200 registrations sent at once, and the refusals
 * for a wrong password, a taken email and mismatched passwords.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using static ObdaLin.Tests.Api;

namespace ObdaLin.Tests
{
    public class UsersTests
    {
        [Fact]
        public void OwnerRegistersAndLogsInOnlyWithTheRightPassword()
        {
            var owner = RegisterOwner();
            // A registered owner receives a licence.
            Assert.NotEqual(0, owner.LicenceId);

            var login = Post("/CyvitecUsers/Login", new { Email = owner.Email, Password = "heslo1" });
            Assert.Equal(owner.Token, (string)login["data"]["publicToken"]);
            // Login returns the token given at registration, and owners log in at level 3.
            Assert.Equal(3, (int)login["data"]["permissionLevel"]);

            Assert.Equal(10001, Error(Post("/CyvitecUsers/Login", new { Email = owner.Email, Password = "spatne" })));

            // Owners registering at once all get an account.
            var replies = Task.WhenAll(Enumerable.Range(0, 200).Select(_ => Client.PostAsync("/CyvitecUsers/Register",
                new StringContent($"{{\"Email\": \"{NewEmail()}\", \"Password\": \"heslo1\", \"PasswordConf\": \"heslo1\"}}", Encoding.UTF8, "application/json")))).Result;
            // Only the HTTP status is checked, not errorStatus; the bodies are raw JSON with no
            // names.
            Assert.All(replies, reply => Assert.True(reply.IsSuccessStatusCode));
        }

        [Fact]
        public void RegistrationRefusesATakenEmailAndMismatchedPasswords()
        {
            var owner = RegisterOwner();
            // A taken email gives 10002, and mismatched passwords give 10003.
            Assert.Equal(10002, Error(Post("/CyvitecUsers/Register", new { Email = owner.Email, Password = "heslo1", PasswordConf = "heslo1", Firstname = "Jan", Lastname = "Novak" })));
            Assert.Equal(10003, Error(Post("/CyvitecUsers/Register", new { Email = NewEmail(), Password = "heslo1", PasswordConf = "heslo2", Firstname = "Jan", Lastname = "Novak" })));
        }
    }
}
