/*
 * Describes one edit to a house: a new name, rooms added or edited, room ids deleted, ids added to
 * or removed from admin permissions, and malfunction changes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ObdaLin.Base;
using ObdaLin.Entities.App;

namespace ObdaLin.Entities
{
	public class HouseEditModel : IApiEntity
	{
		public int HouseId { get; set; }
		public string HouseName { get; set; }
		/// <summary>
		/// Get-only and initialised, so these lists are never null; callers fill them by adding
		/// items rather than replacing the list.
		/// </summary>
		public List<RoomApp> AddedEditedRooms { get; } = new List<RoomApp>();
		public List<int> DeletedRooms { get; } = new List<int>();
		public List<int> AddedAdminPermissions { get; } = new List<int>();
		public List<int> RemovedAdminPermissions { get; } = new List<int>();
		public bool MalfunctionCancelled { get; set; }
		public HouseMalfunction Malfunction { get; set; }
		/// <summary>
		/// Only HouseId and HouseName are hashed. Room, permission and malfunction changes leave
		/// the hash unchanged.
		/// </summary>
		public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken) => SecurityEx.CyvitecHash(userPublicToken, userShaKey, HouseId, HouseName);
	}
}
