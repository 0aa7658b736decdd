/*
 * Pairs a user's public token with a request hash; it holds no logic.
 */
using ObdaLin.Base;
using ObdaLin.Entities;
using ObdaLin.Entities.App;

namespace ObdaLin
{
	public class CyvitecSecurity
	{
		public string UserPublicToken { get; set; }
		public string RequestHash { get; set; }
	}
}
