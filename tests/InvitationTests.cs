/*
 * Follows invitations of co-administrators from the owner's side and through the registration
 * page: the page form, a refused password mismatch, a successful registration and login, refusing
 * an invitation, and editing, listing and cancelling.
 */
using System.Linq;
using Xunit;
using static ObdaLin.Tests.Api;

namespace ObdaLin.Tests
{
    public class InvitationTests
    {
        [Fact]
        public void InvitedCoAdministratorRegistersThroughThePage()
        {
            var owner = RegisterOwner();
            var email = NewEmail();
            var token = (string)NewInvitation(owner, email, false)["data"]["publicToken"];

            // The page is fetched with the invitation's token, which must appear in the page once
            // HTML entities are decoded.
            var page = Client.GetStringAsync("/User/Register?registerToken=" + System.Uri.EscapeDataString(token)).Result;
            Assert.Contains("name=\"PasswordConf\"", page);
            Assert.Contains("Heslo znovu", page);
            Assert.Contains(token, System.Net.WebUtility.HtmlDecode(page));

            // Mismatched passwords return the form again and create no account, so logging in
            // fails with 10001.
            var mismatched = RegisterByPage(token, email, "heslo1", "jine-heslo");
            Assert.Contains("name=\"Email\"", mismatched);
            Assert.Equal(10001, Error(Post("/CyvitecUsers/Login", new { Email = email, Password = "heslo1" })));

            Assert.Equal("Registrace OK", RegisterByPage(token, email, "heslo1", "heslo1"));
            var login = Post("/CyvitecUsers/Login", new { Email = email, Password = "heslo1" });
            // An admin invited without full permission logs in at level 1.
            Assert.Equal(1, (int)login["data"]["permissionLevel"]);

            var refusedToken = (string)NewInvitation(owner, NewEmail(), false)["data"]["publicToken"];
            Client.GetStringAsync("/User/RefuseInvitation?registerToken=" + System.Uri.EscapeDataString(refusedToken)).Wait();
            var pending = Call("/CyvitecAdminInvitation/FetchAll", owner, null)["data"];
            // The refused invitation leaves the owner's list while the accepted one stays.
            Assert.DoesNotContain(pending, ai => (string)ai["publicToken"] == refusedToken);
            Assert.Contains(pending, ai => (string)ai["publicToken"] == token);
        }

        [Fact]
        public void OwnerInvitesEditsListsAndCancelsAdmins()
        {
            var owner = RegisterOwner();
            var (admin, invitationId) = Invite(owner, false);

            var invitations = Call("/CyvitecAdminInvitation/FetchAll", owner, null)["data"];
            Assert.False((bool)invitations.Single(ai => (int)ai["id"] == invitationId)["hasFullPermission"]);

            var edit = new { EditModels = new[] { new { AdminInvitationId = invitationId, HasFullPermission = true } } };
            // The signature takes one string: the invitation id followed by True, the same text
            // Sign would build from the id and the bool.
            Assert.Null(Error(Call("/CyvitecAdminInvitation/EditSet", owner, edit, invitationId + "True")));
            invitations = Call("/CyvitecAdminInvitation/FetchAll", owner, null)["data"];
            Assert.True((bool)invitations.Single(ai => (int)ai["id"] == invitationId)["hasFullPermission"]);

            var admins = Call("/CyvitecAdminInvitation/FetchAdmins", owner, null)["data"];
            Assert.Equal(admin.Id, (int)admins.Single()["id"]);

            // Cancelling removes the invitation and the admin from both lists.
            Assert.Null(Error(Call("/CyvitecAdminInvitation/CancelInvitation", owner, invitationId, invitationId)));
            Assert.Empty(Call("/CyvitecAdminInvitation/FetchAll", owner, null)["data"]);
            Assert.Empty(Call("/CyvitecAdminInvitation/FetchAdmins", owner, null)["data"]);
        }
    }
}
