/*
 * Checks the request guard and licence scope: unknown tokens, bad hashes, missing permissions,
 * cancelled admins and expired licences are refused with their own statuses. Another owner cannot
 * touch this owner's records, version counters rise after changes, and a server error is logged
 * under its user.
 */
using System;
using Newtonsoft.Json.Linq;
using Xunit;
using static ObdaLin.Tests.Api;

namespace ObdaLin.Tests
{
    public class RequestTests
    {
        [Fact]
        public void ChecksRefuseUnknownUsersWrongHashesMissingPermissionsAndExpiredLicences()
        {
            var owner = RegisterOwner();
            // The hash is valid for the owner, but the token is unknown, which gives 1004.
            Assert.Equal(1004, Error(CallSigned("/CyvitecAgency/FetchAll", "neznamy", Sign(owner), null)));
            // A hash over a value the request does not carry gives 1005.
            Assert.Equal(1005, Error(CallSigned("/CyvitecAgency/FetchAll", owner.Token, Sign(owner, "jiny"), null)));

            var (standard, invitationId) = Invite(owner, false);
            Assert.Null(Error(Call("/CyvitecAgency/FetchAll", standard, null)));
            // Reading is allowed for a standard admin, but creating an agency gives 1001.
            Assert.Equal(1001, Error(Call("/CyvitecAgency/Create", standard, new { Name = "Cedok" }, 0, "Cedok")));
            Call("/CyvitecAdminInvitation/CancelInvitation", owner, invitationId, invitationId);
            // After the invitation is cancelled, the same admin gets 1002.
            Assert.Equal(1002, Error(Call("/CyvitecAgency/FetchAll", standard, null)));

            // A licence still counts on its expire date.
            Sql("UPDATE Licence SET ExpireDate = @p0 WHERE Id = @p1", DateTime.Today, owner.LicenceId);
            // With yesterday as the expiry date, the next call gives 1000.
            Assert.Null(Error(Call("/CyvitecAgency/FetchAll", owner, null)));
            Sql("UPDATE Licence SET ExpireDate = @p0 WHERE Id = @p1", DateTime.Today.AddDays(-1), owner.LicenceId);
            Assert.Equal(1000, Error(Call("/CyvitecAgency/FetchAll", owner, null)));
        }

        [Fact]
        public void AnotherLicencesDataIsRefused()
        {
            var owner = RegisterOwner();
            var other = RegisterOwner();
            int agency = (int)Call("/CyvitecAgency/Create", owner, new { Name = "Cedok" }, 0, "Cedok")["data"]["id"];
            int house = CreateHouse(owner, "Chata", 2);
            int guest = CreateGuest(owner, "Jan", "Novak");
            int group = (int)CreateGroup(owner, "Novakovi", RoomIds(owner, house)[0], "2027-06-01", "2027-06-02", guest)["data"];

            // Every kind of record under the first licence gives 1003 to the second owner.
            Assert.Equal(1003, Error(Call("/CyvitecAgency/Delete", other, agency, agency)));
            Assert.Equal(1003, Error(Call("/CyvitecGuest/FetchById", other, guest, guest)));
            Assert.Equal(1003, Error(Call("/CyvitecGroup/FetchById", other, group, group)));
            Assert.Equal(1003, Error(Call("/CyvitecHouse/FetchDetails", other, house, house)));
            int otherRoom = RoomIds(other, CreateHouse(other, "Jina", 2))[0];
            // The other owner's own room with the first owner's guest is still refused with 1003.
            Assert.Equal(1003, Error(CreateGroup(other, "Cizi", otherRoom, "2027-06-01", "2027-06-02", guest)));
        }

        [Fact]
        public void VersionCountersRiseAfterChanges()
        {
            // A registered co-administrator puts later owners' user ids ahead of their licence ids.
            Invite(RegisterOwner(), false);
            var owner = RegisterOwner();
            // The ids differ, so counters keyed by the wrong id would show up here.
            Assert.NotEqual(owner.Id, owner.LicenceId);
            // The counters come back in systemInfo on every signed reply, here from FetchAll.
            JToken Versions() => Call("/CyvitecAgency/FetchAll", owner, null)["systemInfo"]["versions"];
            var before = Versions();

            Call("/CyvitecAgency/Create", owner, new { Name = "Cedok" }, 0, "Cedok");
            int houseId = CreateHouse(owner, "Chata", 2);
            NewInvitation(owner, NewEmail(), false);
            var after = Versions();
            // Each of agencies, houses and admins rose by exactly one.
            Assert.Equal((int)before["agencies"] + 1, (int)after["agencies"]);
            Assert.Equal((int)before["houses"] + 1, (int)after["houses"]);
            Assert.Equal((int)before["admins"] + 1, (int)after["admins"]);

            var edited = Call("/CyvitecHouse/Edit", owner, new { HouseId = houseId, HouseName = "Chalupa" }, houseId, "Chalupa");
            // The edit's own reply still carries the counters from before the edit; only the next
            // call shows houses one higher.
            Assert.True(JToken.DeepEquals(after, edited["systemInfo"]["versions"]));
            Assert.Equal((int)after["houses"] + 1, (int)Versions()["houses"]);
        }

        [Fact]
        public void AServerErrorIsLoggedForItsUser()
        {
            var owner = RegisterOwner();
            // An agency without a Name fails with 10000, and the fresh owner's id has exactly one
            // ErrorLog row.
            Assert.Equal(10000, Error(Call("/CyvitecAgency/Create", owner, new { Mail = "info@cedok.cz" }, 0, "info@cedok.cz")));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM ErrorLog WHERE UserId = @p0", owner.Id)));
        }
    }
}
