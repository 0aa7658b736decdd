/*
 * Agency and Group records that can be tied to the licence they were created under. An agency
 * holds a set of groups, and a group links to payments and sleeps. Each type hashes selected
 * fields with the user's key and token.
 */
using System.Collections.Generic;
using ObdaLin.Base;
using ObdaLin.Entities.App;

namespace ObdaLin.Entities
{
	public class Agency : IApiEntity
	{
		/// <summary>
		/// Starts Group empty so callers can add to it or enumerate it without null checks.
		/// </summary>
		public Agency()
		{
			Group = new HashSet<Group>();
		}

		public int Id { get; set; }
		public string Name { get; set; }
		public string Mail { get; set; }
		public string Website { get; set; }
		public string Telephone { get; set; }
		/// <summary>
		/// Nullable, so an agency need not be tied to a licence.
		/// </summary>
		public int? CreatedUnderLicence { get; set; }
		public bool IsDeleted { get; set; }

		public Licence CreatedUnderLicenceNavigation { get; set; }
		public ICollection<Group> Group { get; set; }

		/// <summary>
		/// IsDeleted and CreatedUnderLicence are not hashed, so those two can change without
		/// changing the hash.
		/// </summary>
		public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken) 
			=> SecurityEx.CyvitecHash(userPublicToken, userShaKey, Id, Mail, Name, Telephone, Website);
	}

	public class Group : IApiEntity
	{
		/// <summary>
		/// Both collections start empty so callers can add to them or enumerate them without null
		/// checks.
		/// </summary>
		public Group()
		{
			Payment = new HashSet<Payment>();
			Sleep = new HashSet<Sleep>();
		}

		public int Id { get; set; }
		public string Name { get; set; }
		public string Note { get; set; }
		public string Mail { get; set; }
		public string Telephone { get; set; }
		public int? AgencyId { get; set; }
		public int? CreatedUnderLicence { get; set; }

		public Agency Agency { get; set; }
		public Licence CreatedUnderLicenceNavigation { get; set; }
		public ICollection<Payment> Payment { get; set; }
		public ICollection<Sleep> Sleep { get; set; }

		/// <summary>
		/// AgencyId is included, so moving a group to another agency or detaching it changes the
		/// hash.
		/// </summary>
		public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken) 
			=> SecurityEx.CyvitecHash(userPublicToken, userShaKey, Id, Name, Note, Mail, Telephone, AgencyId);
	}
}
