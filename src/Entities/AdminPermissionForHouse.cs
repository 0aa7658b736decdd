/*
 * Join record giving a user admin rights on a house. Its hash covers only HouseId and UserId, not
 * Id.
 */
using ObdaLin.Base;
using ObdaLin.Entities.App;

namespace ObdaLin.Entities
{
	public class AdminPermissionForHouse : IApiEntity
	{
		public int Id { get; set; }
		public int HouseId { get; set; }
		public int UserId { get; set; }

		public House House { get; set; }
		public User User { get; set; }

		public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken) => SecurityEx.CyvitecHash(userPublicToken, userShaKey, HouseId, UserId);
    }
}
