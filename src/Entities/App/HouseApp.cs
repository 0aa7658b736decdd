/*
 * Flattens a House with its rooms, admin permissions and current malfunction into one object for
 * the app, and maps it back to a House. GetEntityHash gives an HMAC-SHA256, keyed with the user's
 * key, over the house's own scalar fields, the user's public token and today's date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ObdaLin.Base;

namespace ObdaLin.Entities.App
{
    public class HouseApp : IApiEntity
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsDeleted { get; set; }
        public int OwnerId { get; set; }
        //begin ownerinfo
        public List<AdminPermissionForHouse> AdminPermissionsForHouse { get; set; }
        public HouseMalfunction CurrMalfunction { get; set; }

        //begin rooms
        public List<RoomApp> Rooms { get; set; }
        public HouseApp() { }
        /// <summary>
        /// AdminPermissionForHouse, Room and HouseMalfunction must be loaded on h; a null
        /// collection makes ToList or Select throw.
        /// </summary>
        public HouseApp(House h)
        {
            Id = h.Id;
            Name = h.Name;
            IsDeleted = h.IsDeleted;
            OwnerId = h.OwnerId;

            AdminPermissionsForHouse = h.AdminPermissionForHouse.ToList();
            Rooms = h.Room.Select(r => new RoomApp(r)).ToList();
            // Picks the first malfunction that has no end or ends today or later; given ends of
            // yesterday and null, the open-ended one is chosen.
            CurrMalfunction = h.HouseMalfunction.FirstOrDefault(mal => (mal.To == null) || mal.To >= DateTime.Today);
        }

        public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken)
        {
            // Fields are joined without separators, and rooms, permissions and the malfunction are
            // not part of the hash. Because today's date is included, a hash made before midnight
            // no longer matches after it.
            var stringToSign = new StringBuilder();
            stringToSign.Append(Id);
            stringToSign.Append(IsDeleted);
            stringToSign.Append(Name);
            stringToSign.Append(OwnerId);
            stringToSign.Append(userPublicToken);
            stringToSign.Append(DateTime.Today.ToString("dd.MM.yyyy")); //During day must not fail hash

            return HMACSHA256.HashData(userShaKey, Encoding.UTF8.GetBytes(stringToSign.ToString()));
        }

        internal House ToStandardEntity()
        {
            var h = new House
            {
                Id = Id,
                Name = Name,
                IsDeleted = IsDeleted,
                OwnerId = OwnerId,
                AdminPermissionForHouse = AdminPermissionsForHouse,
            };

            h.Room = Rooms.Select(r => r.ToStandardEntity()).ToList();
            // Only the current malfunction goes back, so the resulting House holds at most one.
            h.HouseMalfunction = (CurrMalfunction == null) ? new List<HouseMalfunction>() : new List<HouseMalfunction> { CurrMalfunction };

            return h;
        }
    }
}
