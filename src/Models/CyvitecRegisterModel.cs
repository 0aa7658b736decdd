/*
 * Registration form input checked by data annotations. A missing required field shows an asterisk,
 * and the display names are Czech labels.
 */
using System.ComponentModel.DataAnnotations;

namespace ObdaLin.Models
{
	public class CyvitecRegisterModel
	{
		[Required(ErrorMessage = "*")]
		[MaxLength(128)]
		[Display(Name = "Email")]
		public string Email { get; set; }

		[Required(ErrorMessage = "*")]
		[MinLength(5)]
		[MaxLength(32)]
		[Display(Name = "Heslo")]
		public string Password { get; set; }

		/// <summary>
		/// Compare makes validation fail unless this value equals Password.
		/// </summary>
		[Required(ErrorMessage = "*")]
		[MinLength(5)]
		[MaxLength(32)]
		[Compare(nameof(Password))]
		[Display(Name = "Heslo znovu")]
		public string PasswordConf { get; set; }

		[Required(ErrorMessage = "*")]
		[MaxLength(64)]
		[Display(Name = "Jméno")]
		public string Firstname { get; set; }

		[Required(ErrorMessage = "*")]
		[MaxLength(64)]
		[Display(Name = "Příjmení")]
		public string Lastname { get; set; }

		/// <summary>
		/// The only field without validation attributes, so it may be missing.
		/// </summary>
		public string RegisterToken { get; set; }
    }
}
