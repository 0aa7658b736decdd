using System;
using System.Collections.Generic;
using ObdaLin.Base;

namespace ObdaLin.Entities.NotGeneratedFiles
{
    public class FreeRoomsRequest : IApiEntity
    {
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public int HouseId { get; set; }
        public int IgnoreGroupId { get; set; }
        //Rooms that the user choose between app's last update and from this query. They can be free, or not but won't be in the next query results.
        public List<int> DeletedSleeps { get; set; }

        /// <summary>
        /// Only the two dates, house and ignored group are signed; DeletedSleeps is not part of the
        /// hash, so changing it alone does not change the signature.
        /// </summary>
        public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken) =>
            SecurityEx.CyvitecHash(
                userPublicToken,
                userShaKey,
                DateFrom.ToString("dd.MM.yyyy"),
                DateTo.ToString("dd.MM.yyyy"),
                HouseId,
                IgnoreGroupId
            );
    }
}
