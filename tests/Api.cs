/*
 * Helpers that drive the whole program in-process over HTTP as a client does, and let tests read
 * or change the database directly. A Register or Login reply becomes an Account whose public token
 * and key sign each later call. Call hashes the chosen values with the token and today's date, and
 * CallSigned puts token and hash in the query string. The creation helpers chain these calls, so a
 * test builds owners, houses, guests, groups and invited admins in a few lines. Parallel tests are
 * disabled for the assembly, so tests run one at a time against one database and client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObdaLin.Tests
{
    /// <summary>A signed-in user as a client holds it after Login or Register.</summary>
    public class Account
    {
        /// <summary>
        /// Id, Email and Token come straight from the reply's data object.
        /// </summary>
        public int Id;
        public string Email;
        public string Token;
        /// <summary>
        /// The HMAC key for Sign, decoded from the reply's base64 shakey field.
        /// </summary>
        public byte[] Key;
        /// <summary>
        /// Stays 0 when the reply's licence is missing or is not an object.
        /// </summary>
        public int LicenceId;
    }

    /// <summary>Drives the real program over HTTP and signs requests as a client does.</summary>
    public static class Api
    {
        /// <summary>
        /// One in-process server and client shared by every test in the run.
        /// </summary>
        public static readonly HttpClient Client = new WebApplicationFactory<Program>().CreateClient();

        /// <summary>
        /// A Guid without dashes gives each call an address no other registration uses.
        /// </summary>
        public static string NewEmail() => Guid.NewGuid().ToString("N") + "@test.cz";

        public static JObject Post(string path, object body)
        {
            // A null body is sent as empty content, not as the JSON null.
            var content = new StringContent(body == null ? "" : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            // Blocks on the reply; a body that is not a JSON object makes Parse throw.
            return JObject.Parse(Client.PostAsync(path, content).Result.Content.ReadAsStringAsync().Result);
        }

        public static Account AccountOf(JObject reply)
        {
            var data = reply["data"];
            return new Account
            {
                Id = (int)data["id"],
                Email = (string)data["email"],
                Token = (string)data["publicToken"],
                Key = Convert.FromBase64String((string)data["shakey"]),
                LicenceId = (int?)(data["licence"] as JObject)?["id"] ?? 0,
            };
        }

        public static Account RegisterOwner()
        {
            var email = NewEmail();
            // The fixed password matches Login's default, so Login(email) works for these
            // accounts.
            return AccountOf(Post("/CyvitecUsers/Register", new { Email = email, Password = "heslo1", PasswordConf = "heslo1", Firstname = "Jan", Lastname = "Novak" }));
        }

        public static Account Login(string email, string password = "heslo1")
            => AccountOf(Post("/CyvitecUsers/Login", new { Email = email, Password = password }));

        /// <summary>HMAC-SHA256 with the user's key over the values, the public token and today's date.</summary>
        public static string Sign(Account who, params object[] values)
        {
            // Nulls are dropped and each remaining value is written as its text, bools as True or
            // False. For example, Sign(who, 0, false, "Chata", 0) hashes "0FalseChata0", then the
            // token, then today's date as day.month.year.
            var text = string.Concat(values.Where(v => v != null)) + who.Token + DateTime.Today.ToString("dd.MM.yyyy");
            return Convert.ToBase64String(new HMACSHA256(who.Key).ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>A signed call; with no values the signature covers the token and date alone.</summary>
        public static JObject Call(string path, Account who, object body, params object[] signed)
            => CallSigned(path, who.Token, Sign(who, signed), body);

        /// <summary>
        /// Both go through EscapeDataString because a base64 hash can hold '+', '/' and '=', and a
        /// bare '+' in a query string reads as a space.
        /// </summary>
        public static JObject CallSigned(string path, string token, string hash, object body)
            => Post($"{path}?UserPublicToken={Uri.EscapeDataString(token)}&RequestHash={Uri.EscapeDataString(hash)}", body);

        /// <summary>
        /// Null both when the reply has no errorStatus and when it holds JSON null, which is how
        /// the tests recognise success.
        /// </summary>
        public static int? Error(JObject reply) => (int?)reply["errorStatus"];

        /// <summary>Creates a house with a room of each capacity, numbered from 1.</summary>
        public static int CreateHouse(Account owner, string name, params int[] capacities)
        {
            // Rooms are numbered from 1 in the order of the capacities, so capacities 3, 1 give
            // room 1 for three and room 2 for one.
            var rooms = capacities.Select((capacity, i) => new { Number = i + 1, Capacity = capacity });
            // The signature covers 0, false, the name and 0 in that order; the house starts with
            // no admin permissions.
            var reply = Call("/CyvitecHouse/Create", owner, new { Name = name, Rooms = rooms, AdminPermissionsForHouse = new object[0] }, 0, false, name, 0);
            return (int)reply["data"]["id"];
        }

        /// <summary>
        /// Room ids come back in the order FetchDetails lists them, and callers index them as rooms
        /// 1, 2 and so on.
        /// </summary>
        public static int[] RoomIds(Account who, int houseId)
            => Call("/CyvitecHouse/FetchDetails", who, houseId, houseId)["data"]["rooms"].Select(r => (int)r["id"]).ToArray();

        public static int CreateGuest(Account who, string firstname, string lastname)
        {
            var guest = new { Firstname = firstname, Lastname = lastname, IsMale = true, BirthDate = "1985-03-05", Country = "CZ" };
            // The birth date is posted as year-month-day but signed as day.month.year, between the
            // sex and the country.
            return (int)Call("/CyvitecGuest/Create", who, guest, 0, firstname, lastname, true, "05.03.1985", "CZ", 0)["data"]["id"];
        }

        /// <summary>A group with one stay a guest, each in the given room, over the dates.</summary>
        public static JObject CreateGroup(Account who, string name, int roomId, string from, string to, params int[] guestIds)
        {
            // Every guest gets a stay in the same room over the same dates.
            var sleeps = guestIds.Select(g => new { GuestId = g, RoomId = roomId, FromDate = from, ToDate = to });
            // The whole reply is returned, so a caller can test Error or read data, which holds
            // the new group's id. The group carries one payment of 500 CZK.
            return Call("/CyvitecGroup/Create", who, new { Name = name, Sleep = sleeps, Payment = new[] { new { Name = "Zaloha", Amount = 500m, Currency = "CZK" } } }, 0, name);
        }

        /// <summary>
        /// From and to are reparsed and signed as day.month.year, followed by the house id and 0.
        /// </summary>
        public static JObject FreeRooms(Account who, int houseId, string from, string to)
            => Call("/CyvitecGroup/FetchFreeRooms", who, new { DateFrom = from, DateTo = to, HouseId = houseId }, DateTime.Parse(from).ToString("dd.MM.yyyy"), DateTime.Parse(to).ToString("dd.MM.yyyy"), houseId, 0);

        /// <summary>
        /// The signature runs 0, the full flag, false and then the email.
        /// </summary>
        public static JObject NewInvitation(Account owner, string email, bool full)
            => Call("/CyvitecAdminInvitation/NewInvitation", owner, new { SentToEmail = email, HasFullPermission = full }, 0, full, false, email);

        /// <summary>Posts the invitation page's form.</summary>
        public static string RegisterByPage(string registerToken, string email, string password, string passwordConf)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["Email"] = email, ["Password"] = password, ["PasswordConf"] = passwordConf,
                ["Firstname"] = "Petr", ["Lastname"] = "Svoboda", ["RegisterToken"] = registerToken,
            });
            // Returns the page's text, which is the form again when it is refused and a short
            // confirmation when it succeeds.
            return Client.PostAsync("/User/Register", form).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>An invited co-administrator who has registered through the page and logged in.</summary>
        public static (Account admin, int invitationId) Invite(Account owner, bool full)
        {
            var email = NewEmail();
            // The invitation's publicToken is the registerToken the page expects.
            var invitation = NewInvitation(owner, email, full)["data"];
            RegisterByPage((string)invitation["publicToken"], email, "heslo1", "heslo1");
            // Logging in after the page's registration gives the admin's own token and key.
            return (Login(email), (int)invitation["id"]);
        }

        /// <summary>Runs a test's own SQL, with the values as parameters @p0, @p1, ...</summary>
        public static object Sql(string sql, params object[] values)
        {
            // A new connection for each statement, disposed at the end of the method.
            using var connection = new MySqlConnection(Environment.GetEnvironmentVariable("CYVITEC2_CONNECTION")
                ?? "Server=localhost;Database=Cyvitec2;User=cyvitec;Password=cyvitec");
            connection.Open();
            using var command = new MySqlCommand(sql, connection);
            // Values bind by position: the first is @p0, the second @p1.
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            // The first column of the first row, or null when there is no row; an UPDATE returns
            // nothing useful here.
            return command.ExecuteScalar();
        }
    }
}
