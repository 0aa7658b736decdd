/*
 * Country record with a short and a full name and two guest sets: guests whose address country it
 * is, and guests whose country it is.
 */
using System.Collections.Generic;

namespace ObdaLin.Entities
{
	public class Country
	{
		public Country()
		{
			GuestAddrCountryNavigation = new HashSet<Guest>();
			GuestCountryNavigation = new HashSet<Guest>();
		}

		public string ShortName { get; set; }
		public string FullName { get; set; }

		public ICollection<Guest> GuestAddrCountryNavigation { get; set; }
		public ICollection<Guest> GuestCountryNavigation { get; set; }
	}
}
