/*
 * Carries edits to admin invitations' full-permission flags. The list hashes all of its edits as
 * one concatenated string, and each single edit hashes its own two fields.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;
using ObdaLin.Base;
using ObdaLin.Entities.App;

namespace ObdaLin.Entities
{
	public class AdminInvitationEditList : IApiEntity
	{
		/// <summary>
		/// Initialised, so GetEntityHash can run Select without a null check unless a caller
		/// assigns null.
		/// </summary>
		public List<AdminInvitationEditModel> EditModels { get; set; } = new List<AdminInvitationEditModel>();

		public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken)
		{
			// Each edit becomes its id followed by the bool's text, e.g. id 7 with true gives
			// "7True". Entries are joined with no separator, so the result depends on list order.
			var joinedEdits = string.Join("", EditModels.Select(em => $"{em.AdminInvitationId}{em.HasFullPermission}"));
			return SecurityEx.CyvitecHash(userPublicToken, userShaKey, joinedEdits);
		}
	}

	public class AdminInvitationEditModel : IApiEntity
	{
		public int AdminInvitationId { get; set; }
		public bool HasFullPermission { get; set; }

		public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken) => SecurityEx.CyvitecHash(userPublicToken, userShaKey, AdminInvitationId, HasFullPermission);
	}
}
