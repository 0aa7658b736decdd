/*
 * Creates two guests, edits one, fetches it back and searches by pattern: words match the names, a
 * whole-number word must match the birth year, and an empty pattern lists all of the owner's
 * guests.
 */
using System.Linq;
using Xunit;
using static ObdaLin.Tests.Api;

namespace ObdaLin.Tests
{
    public class GuestTests
    {
        [Fact]
        public void GuestIsCreatedEditedFetchedAndFoundByPattern()
        {
            var owner = RegisterOwner();
            int id = CreateGuest(owner, "Jan", "Novak");
            CreateGuest(owner, "Eva", "Svobodova");

            var edit = new { Id = id, Firstname = "Jan", Lastname = "Dvorak", IsMale = true, BirthDate = "1985-03-05", Country = "CZ", AddrCountry = "SK" };
            // AddrCountry is signed after Country and before the trailing 0.
            Assert.Null(Error(Call("/CyvitecGuest/Edit", owner, edit, id, "Jan", "Dvorak", true, "05.03.1985", "CZ", "SK", 0)));
            var fetched = Call("/CyvitecGuest/FetchById", owner, id, id)["data"];
            Assert.Equal("Dvorak", (string)fetched["lastname"]);
            Assert.Equal("SK", (string)fetched["addrCountry"]);

            var found = Call("/CyvitecGuest/FetchGuestsBySearchPattern", owner, "Dvorak Jan 1985", "Dvorak Jan 1985")["data"];
            Assert.Equal(id, (int)found.Single()["id"]);
            // The year 1990 matches no guest, so the result is empty even though the name matches.
            Assert.Empty(Call("/CyvitecGuest/FetchGuestsBySearchPattern", owner, "Dvorak 1990", "Dvorak 1990")["data"]);
            // A word with a digit that is no whole number is no year.
            Assert.Equal(id, (int)Call("/CyvitecGuest/FetchGuestsBySearchPattern", owner, "Dvorak 1985a", "Dvorak 1985a")["data"].Single()["id"]);
            // The fresh owner has exactly two guests, so an empty pattern returns both.
            Assert.Equal(2, Call("/CyvitecGuest/FetchGuestsBySearchPattern", owner, "", "")["data"].Count());
        }
    }
}
