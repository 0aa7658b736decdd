/*
 * Checks house creation, listing, editing with room and permission changes, ownership of a house
 * made by a full-permission admin, and deletion that is soft for a house with stays and hard for
 * an unused one.
 */
using System.Linq;
using Xunit;
using static ObdaLin.Tests.Api;

namespace ObdaLin.Tests
{
    public class HouseTests
    {
        [Fact]
        public void OwnerCreatesListsAndEditsAHouse()
        {
            var owner = RegisterOwner();
            int houseId = CreateHouse(owner, "Chata", 2, 3);
            Assert.Contains(Call("/CyvitecHouse/FetchAll", owner, null)["data"], h => (int)h["id"] == houseId);
            var rooms = RoomIds(owner, houseId);
            Assert.Equal(2, rooms.Length);
            // A co-administrator without full permission sees no houses until granted one.
            var (admin, _) = Invite(owner, false);
            Assert.Empty(Call("/CyvitecHouse/FetchAll", admin, null)["data"]);

            // One edit adds room 3, keeps room 1 with a malfunction window, deletes room 2 and
            // grants the admin access.
            var edit = new
            {
                HouseId = houseId,
                HouseName = "Chalupa",
                AddedEditedRooms = new object[]
                {
                    new { Number = 3, Capacity = 4, HouseId = houseId },
                    new { Id = rooms[0], Number = 1, Capacity = 2, HouseId = houseId, MalfunctionState = "Changed", Malfunction = new { From = "2027-02-01", To = "2027-02-10" } },
                },
                DeletedRooms = new[] { rooms[1] },
                AddedAdminPermissions = new[] { admin.Id },
            };
            Assert.Null(Error(Call("/CyvitecHouse/Edit", owner, edit, houseId, "Chalupa")));

            var details = Call("/CyvitecHouse/FetchDetails", owner, houseId, houseId)["data"];
            Assert.Equal("Chalupa", (string)details["name"]);
            // Room numbers 1 and 3 remain after room 2 is removed.
            Assert.Equal(new[] { 1, 3 }, details["rooms"].Select(r => (int)r["number"]).OrderBy(n => n));
            // Only room 1 carries malfunction values.
            Assert.Equal(rooms[0], (int)details["rooms"].Single(r => r["malfunction"].HasValues)["id"]);
            Assert.Equal(admin.Id, (int)details["adminPermissionsForHouse"].Single()["userId"]);
            // The granted permission now shows the house in the admin's list.
            Assert.Contains(Call("/CyvitecHouse/FetchAll", admin, null)["data"], h => (int)h["id"] == houseId);
        }

        [Fact]
        public void AHouseOfAFullPermissionAdminBelongsToTheLicenceOwner()
        {
            var owner = RegisterOwner();
            var (admin, _) = Invite(owner, true);
            // Created with the admin's own token and key, yet the next lines find it under the
            // owner.
            int houseId = CreateHouse(admin, "Roubenka", 2);
            Assert.Contains(Call("/CyvitecHouse/FetchAll", owner, null)["data"], h => (int)h["id"] == houseId);
            Assert.Equal("Roubenka", (string)Call("/CyvitecHouse/FetchDetails", owner, houseId, houseId)["data"]["name"]);
        }

        [Fact]
        public void AHouseWithAStayIsSoftDeletedAndAnUnusedOneRemoved()
        {
            var owner = RegisterOwner();
            int used = CreateHouse(owner, "Obsazena", 2, 2);
            int unused = CreateHouse(owner, "Prazdna", 2);
            var rooms = RoomIds(owner, used);
            // A stay in the first room marks the house and that room as used.
            CreateGroup(owner, "Skupina", rooms[0], "2027-03-01", "2027-03-03", CreateGuest(owner, "Jan", "Novak"));

            Assert.Null(Error(Call("/CyvitecHouse/Delete", owner, used, used)));
            Assert.Null(Error(Call("/CyvitecHouse/Delete", owner, unused, unused)));
            Assert.Empty(Call("/CyvitecHouse/FetchAll", owner, null)["data"]);
            // The used house and its used room keep their rows with IsDeleted set; the unused room
            // and the unused house lose their rows, so Sql returns null.
            Assert.Equal(true, Sql("SELECT IsDeleted FROM House WHERE Id = @p0", used));
            Assert.Equal(true, Sql("SELECT IsDeleted FROM Room WHERE Id = @p0", rooms[0]));
            Assert.Null(Sql("SELECT Id FROM Room WHERE Id = @p0", rooms[1]));
            Assert.Null(Sql("SELECT Id FROM House WHERE Id = @p0", unused));
        }
    }
}
