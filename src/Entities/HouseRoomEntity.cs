/*
 * Holds a house, its rooms and its malfunction periods. House and Room each hash their own fields
 * and convert to app-side models through VersionForApp. HouseMalfunction has no hash.
 */
using System;
using System.Collections.Generic;
using ObdaLin.Base;
using ObdaLin.Entities.App;

namespace ObdaLin.Entities
{
	public class House : IApiEntity
	{
		/// <summary>
		/// All three collections start empty so navigation code can enumerate them without null
		/// checks.
		/// </summary>
		public House()
		{
			AdminPermissionForHouse = new HashSet<AdminPermissionForHouse>();
			HouseMalfunction = new HashSet<HouseMalfunction>();
			Room = new HashSet<Room>();
		}

		public int Id { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// Soft-delete flag. It is hashed, so marking a house deleted changes its hash.
		/// </summary>
		public bool IsDeleted { get; set; }
		public int OwnerId { get; set; }

		public User Owner { get; set; }
		public ICollection<AdminPermissionForHouse> AdminPermissionForHouse { get; set; }
		public ICollection<HouseMalfunction> HouseMalfunction { get; set; }
		public ICollection<Room> Room { get; set; }

		public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken) => SecurityEx.CyvitecHash(userPublicToken, userShaKey, Id, IsDeleted, Name, OwnerId);
		/// <summary>
		/// Wraps this house in a HouseApp and returns it typed as object.
		/// </summary>
		public object VersionForApp() => new HouseApp(this);
    }

	public class Room : IApiEntity
	{
		/// <summary>
		/// Both collections start empty so callers can enumerate them without null checks.
		/// </summary>
		public Room()
		{
			RoomMalfunction = new HashSet<RoomMalfunction>();
			Sleep = new HashSet<Sleep>();
		}

		public int Id { get; set; }
		public int Number { get; set; }
		public int Capacity { get; set; }
		public bool IsDeleted { get; set; }
		public int HouseId { get; set; }

		public House House { get; set; }
		public ICollection<RoomMalfunction> RoomMalfunction { get; set; }
		public ICollection<Sleep> Sleep { get; set; }
		/// <summary>
		/// The hash includes HouseId, so moving a room to another house changes it.
		/// </summary>
		public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken) => SecurityEx.CyvitecHash(userPublicToken, userShaKey, Capacity, HouseId, Id, IsDeleted, Number);
		public object VersionForApp() => new RoomApp(this);
    }

	public class HouseMalfunction
	{
		public int Id { get; set; }
		public DateTime From { get; set; }
		/// <summary>
		/// Nullable, so a period can exist with only a start date.
		/// </summary>
		public DateTime? To { get; set; }
		public int HouseId { get; set; }
		/// <summary>
		/// Nullable, so a malfunction need not be tied to a licence.
		/// </summary>
		public int? CreatedUnderLicence { get; set; }

		public Licence CreatedUnderLicenceNavigation { get; set; }
		public House House { get; set; }
	}
}
