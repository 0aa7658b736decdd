/*
 * Guest record under a licence. It holds identity, address, document and visa data, links to two
 * countries, and holds the guest's sleeps. Its hash takes every scalar field except
 * CreatedUnderLicence.
 */
using System;
using System.Collections.Generic;
using ObdaLin.Base;
using ObdaLin.Entities.App;

namespace ObdaLin.Entities
{
	public class Guest : IApiEntity
	{
		/// <summary>
		/// Sleep starts empty so it can be enumerated without null checks.
		/// </summary>
		public Guest() {
			Sleep = new HashSet<Sleep>();
		}

		public int Id { get; set; }
		public string Description { get; set; }
		public string Telephone { get; set; }
		public string Mail { get; set; }
		public bool IsMale { get; set; }
		public DateTime BirthDate { get; set; }
		public string BirthPlace { get; set; }
		public string AddrCity { get; set; }
		public string AddrStreet { get; set; }
		public string AddrHouse { get; set; }
		public string AddrRegionCode { get; set; }
		public string Spz { get; set; }
		public string DocumentNumber { get; set; }
		public int DocumentType { get; set; }
		public string VisaNumber { get; set; }
		public string VisaPlaceOfIssue { get; set; }
		public string VisaType { get; set; }
		public string Firstname { get; set; }
		public string Lastname { get; set; }
		/// <summary>
		/// Not nullable here, unlike on Agency and Group, so every guest carries a licence id.
		/// </summary>
		public int CreatedUnderLicence { get; set; }
		public string Country { get; set; }
		public string AddrCountry { get; set; }

		public Country AddrCountryNavigation { get; set; }
		public Country CountryNavigation { get; set; }
		public Licence CreatedUnderLicenceNavigation { get; set; }
		public ICollection<Sleep> Sleep { get; set; }

		/// <summary>
		/// BirthDate is formatted as dd.MM.yyyy, so the time of day never affects the hash.
		/// Example: 5 March 1990 at any hour gives "05.03.1990". The field order here must stay the
		/// same for the same input to give the same hash.
		/// </summary>
		public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken) 
			=> SecurityEx.CyvitecHash(userPublicToken, userShaKey, Id, Firstname, Lastname, Description, Telephone, Mail, IsMale, BirthDate.ToString("dd.MM.yyyy"), BirthPlace, Country, AddrCountry, AddrCity, AddrStreet, AddrHouse, AddrRegionCode, Spz, DocumentNumber, DocumentType, VisaNumber, VisaPlaceOfIssue, VisaType);
	}
}
