/*
 * Login form input: both fields are required, the email may be up to 128 characters and the
 * password up to 32.
 */
using System.ComponentModel.DataAnnotations;

namespace ObdaLin.Models
{
	public class CyvitecLoginModel
	{
		[Required]
		[MaxLength(128)]
		public string Email { get; set; }

		[Required]
		[MaxLength(32)]
		public string Password { get; set; }
	}
}
