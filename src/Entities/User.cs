/*
 * User account with a password hash, a per-user key and a public token. A user either owns a
 * licence or reaches one through an admin invitation that is not cancelled. GetAssociatedLicence
 * and GetPermissionLevel both apply that rule, and VersionForApp packs the fields sent to the app.
 */
using System.Collections.Generic;
using System.Linq;
using ObdaLin.Base;
using ObdaLin.Entities.App;
using ObdaLin.Utils;

namespace ObdaLin.Entities {
	public class User : IApiEntity {
		/// <summary>
		/// Navigation collections start empty, so the invitation queries below see an empty set
		/// rather than null.
		/// </summary>
		public User()
		{
			AdminInvitation = new HashSet<AdminInvitation>();
			AdminPermissionForHouse = new HashSet<AdminPermissionForHouse>();
			ErrorLog = new HashSet<ErrorLog>();
			House = new HashSet<House>();
		}

        public int Id { get; set; }
        public string PublicToken { get; set; }
        public string Email { get; set; }
        public string PasswordHash { get; set; }
        public byte[] Shakey { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Varsymbol { get; set; }
        public string Telephone { get; set; }

        public Licence Licence { get; set; }
        public ICollection<AdminInvitation> AdminInvitation { get; set; }
        public ICollection<AdminPermissionForHouse> AdminPermissionForHouse { get; set; }
        public ICollection<ErrorLog> ErrorLog { get; set; }
        public ICollection<House> House { get; set; }
		/// <summary>
		/// PasswordHash, Shakey, PublicToken and Varsymbol are left out of the hash.
		/// </summary>
		public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken)
			=> SecurityEx.CyvitecHash(userPublicToken, userShaKey, Id, Email, Firstname, Lastname, Telephone);

		/// <summary>
		/// When there is no owned licence and no valid invitation, First throws
		/// InvalidOperationException. HasValidAdminInvitations can check for this before the call.
		/// </summary>
		public Licence GetAssociatedLicence()
		{
			if (Licence != null) return Licence;
			return AdminInvitation.Where(ai => !ai.IsCancelled).First().Licence;
		}

		public bool HasValidAdminInvitations() => AdminInvitation.Any(ai => !ai.IsCancelled);

		/// <summary>
		/// Applies the same first-match rule as GetAssociatedLicence and throws the same way when
		/// no invitation is valid.
		/// </summary>
		public AdminInvitation GetValidAdminInvitation() => AdminInvitation.Where(ai => !ai.IsCancelled).First();

		/// <summary>
		/// Owning a licence takes precedence. Otherwise the first invitation that is not cancelled
		/// decides the level, as in GetAssociatedLicence.
		/// </summary>
		public PermissionLevel GetPermissionLevel()
        {
			// Example: no owned licence and invitations [cancelled, valid with full permission]
			// gives FullPermission. No invitations, or only cancelled ones, gives NoPermission.
			if (Licence != null) return PermissionLevel.LicenceOwner;
			else
			{
				AdminInvitation ai = AdminInvitation.FirstOrDefault(a => !a.IsCancelled);
				if (ai is null || ai.IsCancelled) return PermissionLevel.NoPermission;
				else if (ai.HasFullPermission) return PermissionLevel.FullPermission;
				else return PermissionLevel.StandardPermission;
			}

		}

		/// <summary>
		/// Anonymous object sent to the app. It includes Shakey and the licence, leaves out
		/// PasswordHash, and gives the permission level as its int value.
		/// </summary>
		public object VersionForApp() => new { Email, Firstname, Id, Lastname, PublicToken, Shakey, Licence, PermissionLevel = (int)GetPermissionLevel() };
	}
}
