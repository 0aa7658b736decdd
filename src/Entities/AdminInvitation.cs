/*
 * Invitation record linking a licence to an optional new user. Its hash covers the id, both flags
 * and the email, so changing LicenceId, PublicToken or NewUserId leaves the hash unchanged.
 */
using ObdaLin.Base;
using ObdaLin.Entities.App;

namespace ObdaLin.Entities
{
	public class AdminInvitation : IApiEntity
	{
		public int Id { get; set; }
		public int LicenceId { get; set; }
		public string PublicToken { get; set; }
		public string SentToEmail { get; set; }

		public int? NewUserId { get; set; }
		/// <summary>
		/// User methods skip invitations with this set when resolving a licence or permission
		/// level.
		/// </summary>
		public bool IsCancelled { get; set; }
		public bool HasFullPermission { get; set; }

		public Licence Licence { get; set; }
		public User NewUser { get; set; }

		public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken) 
			=> SecurityEx.CyvitecHash(userPublicToken, userShaKey, Id, HasFullPermission, IsCancelled, SentToEmail);
	}
}
