/*
 * Tests the group endpoints against fresh houses: creating, fetching, editing and deleting a
 * group, and how stays, room capacity and malfunctions shape the free rooms and the occupancy
 * view. Each test builds its own owner, house, rooms and guests through Api.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static ObdaLin.Tests.Api;

namespace ObdaLin.Tests
{
    public class GroupTests
    {
        [Fact]
        public void GroupIsCreatedFetchedEditedAndDeleted()
        {
            var owner = RegisterOwner();
            int room = RoomIds(owner, CreateHouse(owner, "Chata", 3))[0];
            int first = CreateGuest(owner, "Jan", "Novak"), second = CreateGuest(owner, "Eva", "Novakova");
            // A group's data is its id alone, so it is cast directly.
            int groupId = (int)CreateGroup(owner, "Novakovi", room, "2027-04-01", "2027-04-05", first)["data"];

            var group = Call("/CyvitecGroup/FetchById", owner, groupId, groupId)["data"];
            Assert.Equal(first, (int)group["sleep"].Single()["guestId"]);
            // The payment CreateGroup added is looked up by id so the edit can delete it.
            int paymentId = (int)group["payment"].Single()["id"];

            // The edit adds a stay for the second guest and deletes the payment; the first guest's
            // stay is not mentioned.
            var edit = new
            {
                Id = groupId,
                Name = "Novakovi",
                Note = "Prijedou pozde",
                AddedEditedSleeps = new[] { new { GuestId = second, RoomId = room, FromDate = "2027-04-01", ToDate = "2027-04-05" } },
                DeletedPayments = new[] { paymentId },
            };
            // The signature covers the id, the name and the note.
            Assert.Null(Error(Call("/CyvitecGroup/Edit", owner, edit, groupId, "Novakovi", "Prijedou pozde")));
            group = Call("/CyvitecGroup/FetchById", owner, groupId, groupId)["data"];
            // Both stays are present, so an edit keeps stays it does not list.
            Assert.Equal(new[] { first, second }, group["sleep"].Select(s => (int)s["guestId"]).OrderBy(g => g));
            Assert.Empty(group["payment"]);

            Assert.Null(Error(Call("/CyvitecGroup/Delete", owner, groupId, groupId)));
            // A deleted group fetches as data null rather than as an error.
            Assert.Equal(JTokenType.Null, Call("/CyvitecGroup/FetchById", owner, groupId, groupId)["data"].Type);
        }

        [Fact]
        public void OccupancyShowsTheStaysAndLowersFreeCapacity()
        {
            var owner = RegisterOwner();
            // Room 1 takes three guests and room 2 one.
            int houseId = CreateHouse(owner, "Chata", 3, 1);
            var rooms = RoomIds(owner, houseId);
            CreateGroup(owner, "Novakovi", rooms[0], "2027-05-10", "2027-05-12", CreateGuest(owner, "Jan", "Novak"));

            var request = new { From = "2027-05-01", To = "2027-05-31", HouseId = houseId };
            var stay = Call("/CyvitecGroup/FetchSleepDisplayInfo", owner, request, "01.05.2027", "31.05.2027", houseId)["data"].Single();
            Assert.Equal("Jan Novak", (string)stay["guestNameDesc"]);
            Assert.Equal("Novakovi", (string)stay["groupName"]);

            // The query overlaps the stay, so room 1 drops from 3 to 2 free places, while room 2
            // keeps its 1.
            var free = FreeRooms(owner, houseId, "2027-05-11", "2027-05-13")["data"];
            Assert.Equal(2, (int)free.Single(r => (int)r["roomId"] == rooms[0])["freeCapacity"]);
            Assert.Equal(1, (int)free.Single(r => (int)r["roomId"] == rooms[1])["freeCapacity"]);
            // The day a stay ends is free again.
            free = FreeRooms(owner, houseId, "2027-05-12", "2027-05-14")["data"];
            Assert.Equal(3, (int)free.Single(r => (int)r["roomId"] == rooms[0])["freeCapacity"]);
        }

        [Fact]
        public void CapacityAndMalfunctionsLimitTheRooms()
        {
            var owner = RegisterOwner();
            int houseId = CreateHouse(owner, "Chata", 1, 2);
            var rooms = RoomIds(owner, houseId);
            int first = CreateGuest(owner, "Jan", "Novak"), second = CreateGuest(owner, "Eva", "Novakova");
            // Two guests in the one-bed room are refused with 10004; the same pair fits the
            // two-bed room next.
            Assert.Equal(10004, Error(CreateGroup(owner, "Velka", rooms[0], "2027-07-01", "2027-07-03", first, second)));
            Assert.Null(Error(CreateGroup(owner, "Mala", rooms[1], "2027-07-01", "2027-07-03", first, second)));
            // The two-bed room is already full on the overlapping day, so even one more stay is
            // refused with 10004.
            Assert.Equal(10004, Error(CreateGroup(owner, "Dalsi", rooms[1], "2027-07-02", "2027-07-04", first)));

            // MalfunctionState "Changed" together with a From-To window marks room 1 as broken for
            // that window.
            var roomBroken = new
            {
                HouseId = houseId,
                HouseName = "Chata",
                AddedEditedRooms = new[] { new { Id = rooms[0], Number = 1, Capacity = 1, HouseId = houseId, MalfunctionState = "Changed", Malfunction = new { From = "2027-08-01", To = "2027-08-10" } } },
            };
            Assert.Null(Error(Call("/CyvitecHouse/Edit", owner, roomBroken, houseId, "Chata")));
            // A range inside the window leaves room 1 out, while a range starting on the window's
            // last day lists it again.
            Assert.DoesNotContain(FreeRooms(owner, houseId, "2027-08-05", "2027-08-07")["data"], r => (int)r["roomId"] == rooms[0]);
            Assert.Contains(FreeRooms(owner, houseId, "2027-08-10", "2027-08-12")["data"], r => (int)r["roomId"] == rooms[0]);

            // A house malfunction with only From has no end, so no room is offered later on.
            var houseBroken = new { HouseId = houseId, HouseName = "Chata", Malfunction = new { From = "2027-09-01" } };
            Assert.Null(Error(Call("/CyvitecHouse/Edit", owner, houseBroken, houseId, "Chata")));
            Assert.Empty(FreeRooms(owner, houseId, "2027-09-05", "2027-09-07")["data"]);
        }
    }
}
