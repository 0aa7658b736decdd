/*
 * Stores a guest's stay in a room under a group and licence, and hashes it for the API from its
 * id, dates, guest and room.
 */
using System;
using ObdaLin.Base;

namespace ObdaLin.Entities
{
    public partial class Sleep : IApiEntity
    {
        /// <summary>
        /// Dates are cut to day.month.year, so time of day never changes the hash; GroupId and
        /// CreatedUnderLicence are not hashed.
        /// </summary>
        public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken) 
        => SecurityEx.CyvitecHash(userPublicToken, userShaKey, Id, FromDate.ToString("dd.MM.yyyy"),ToDate.ToString("dd.MM.yyyy"),GuestId,RoomId);

        public int GuestId { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public int RoomId { get; set; }
        public int CreatedUnderLicence { get; set; }
        public int GroupId { get; set; }
        public int Id { get; set; }

        public virtual Licence CreatedUnderLicenceNavigation { get; set; }
        public virtual Group Group { get; set; }
        public virtual Guest Guest { get; set; }
        public virtual Room Room { get; set; }
    }
}
