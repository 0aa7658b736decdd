/*
 * Licence owned by one user, with purchase and expiry dates and the records created under it:
 * invitations, agencies, groups, guests, house and room malfunctions, payments and sleeps.
 */
using System;
using System.Collections.Generic;

namespace ObdaLin.Entities
{
	public class Licence
	{
		/// <summary>
		/// All eight collections start empty so navigation code can add to them or enumerate them
		/// without null checks.
		/// </summary>
		public Licence()
		{
			AdminInvitation = new HashSet<AdminInvitation>();
			Agency = new HashSet<Agency>();
			Group = new HashSet<Group>();
			Guest = new HashSet<Guest>();
			HouseMalfunction = new HashSet<HouseMalfunction>();
			Payment = new HashSet<Payment>();
			RoomMalfunction = new HashSet<RoomMalfunction>();
			Sleep = new HashSet<Sleep>();
		}

		public int Id { get; set; }
		public int OwnerId { get; set; }
		public DateTime BoughtDate { get; set; }
		public DateTime ExpireDate { get; set; }

		public User Owner { get; set; }
		public ICollection<AdminInvitation> AdminInvitation { get; set; }
		public ICollection<Agency> Agency { get; set; }
		public ICollection<Group> Group { get; set; }
		public ICollection<Guest> Guest { get; set; }
		public ICollection<HouseMalfunction> HouseMalfunction { get; set; }
		public ICollection<Payment> Payment { get; set; }
		public ICollection<RoomMalfunction> RoomMalfunction { get; set; }
		public ICollection<Sleep> Sleep { get; set; }
	}
}
