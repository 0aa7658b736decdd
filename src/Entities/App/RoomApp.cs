/*
 * Flattens a Room with its current malfunction into an object for the app and converts it back to
 * a Room. It signs the room's scalar fields with an HMAC-SHA256 keyed by the user's key.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ObdaLin.Base;

namespace ObdaLin.Entities.App
{
    public class RoomApp : IApiEntity
    {
        public int Id { get; set; }
        public int Number { get; set; }
        public int Capacity { get; set; }
        public bool IsDeleted { get; set; }
        public int HouseId { get; set; }
        public RoomMalfunction Malfunction { get; set; }
        /// <summary>
        /// Newtonsoft.Json writes and reads this as the enum member's name, not its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public DataState MalfunctionState { get; set; }

        public RoomApp() { }
        public RoomApp(Room r)
        {
            Id = r.Id;
            Number = r.Number;
            Capacity = r.Capacity;
            IsDeleted = r.IsDeleted;
            HouseId = r.HouseId;
            // Takes the first malfunction whose To is null or not before today; r.RoomMalfunction
            // must be loaded.
            Malfunction = r.RoomMalfunction.FirstOrDefault(mal => (mal.To == null) || mal.To >= DateTime.Today);
        }

        public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken)
        {
            // The malfunction is not hashed, and because today's date is included the result
            // changes at midnight.
            var stringToSign = new StringBuilder();
            stringToSign.Append(Id);
            stringToSign.Append(Number);
            stringToSign.Append(Capacity);
            stringToSign.Append(IsDeleted);
            stringToSign.Append(HouseId);
            stringToSign.Append(userPublicToken);
            stringToSign.Append(DateTime.Today.ToString("dd.MM.yyyy")); //During day must not fail hash

            return HMACSHA256.HashData(userShaKey, Encoding.UTF8.GetBytes(stringToSign.ToString()));
        }

        /// <summary>
        /// A null Malfunction becomes an empty RoomMalfunction list, not a null one.
        /// </summary>
        internal Room ToStandardEntity() => new Room
        {
            Id = Id,
            Number = Number,
            Capacity = Capacity,
            IsDeleted = IsDeleted,
            HouseId = HouseId,
            RoomMalfunction = (Malfunction == null) ? new List<RoomMalfunction>() : new List<RoomMalfunction> { Malfunction },
        };
    }
}
