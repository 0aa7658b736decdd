/*
 * Walks one agency through its whole life for a fresh owner: create, edit, list, then a soft
 * delete that hides the agency but keeps its row.
 */
using System.Linq;
using Xunit;
using static ObdaLin.Tests.Api;

namespace ObdaLin.Tests
{
    public class AgencyTests
    {
        [Fact]
        public void OwnerCreatesEditsListsAndSoftDeletesAgencies()
        {
            var owner = RegisterOwner();
            // The signed values are 0, the mail and the name, in an order different from the
            // body's; the name arrives wrapped in angle brackets.
            var created = Call("/CyvitecAgency/Create", owner, new { Name = "<Cedok>", Mail = "info@cedok.cz" }, 0, "info@cedok.cz", "<Cedok>");
            // The stored name comes back without the angle brackets the request had.
            Assert.Equal("Cedok", (string)created["data"]["name"]);
            int id = (int)created["data"]["id"];

            Assert.Null(Error(Call("/CyvitecAgency/Edit", owner, new { Id = id, Name = "Cedok a.s.", Mail = "info@cedok.cz" }, id, "info@cedok.cz", "Cedok a.s.")));
            Assert.Equal("Cedok a.s.", (string)Call("/CyvitecAgency/FetchAll", owner, null)["data"].Single()["name"]);

            Assert.Null(Error(Call("/CyvitecAgency/Delete", owner, id, id)));
            Assert.Empty(Call("/CyvitecAgency/FetchAll", owner, null)["data"]);
            // After the delete, FetchAll lists nothing, yet the row remains with IsDeleted set.
            Assert.Equal(true, Sql("SELECT IsDeleted FROM Agency WHERE Id = @p0", id));
        }
    }
}
