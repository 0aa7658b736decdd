/*
 * Stored error entry. ErrorLogger fills it, setting OnWeb when a URL was passed and UserId when
 * one is known.
 */
using System;

namespace ObdaLin.Entities
{
	public class ErrorLog
	{
		public int Id { get; set; }
		public string Message { get; set; }
		public string ExceptionType { get; set; }
		public DateTime DateTime { get; set; }
		public bool OnWeb { get; set; }
		public int? UserId { get; set; }
		public string Url { get; set; }

		public User User { get; set; }
	}
}
