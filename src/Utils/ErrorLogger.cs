/*
 * Writes an exception to the ErrorLog table through a new context. Any failure while saving is
 * caught and written to Debug output, so it does not reach the caller.
 */
using System;
using System.Diagnostics;
using ObdaLin.Base;
using ObdaLin.Entities;
using ObdaLin.Entities.App;

namespace ObdaLin.Utils
{
	public static class ErrorLogger
	{
		public static void Log(Exception ex, string url, int? userId = null)
		{
			try
			{
				var errLog = new ErrorLog
				{
					DateTime = DateTime.Now,
					ExceptionType = ex.GetType().Name,
					Message = ex.ToString().TakeMax(2046),
					OnWeb = url != null,
					UserId = userId
				};

				// A fresh context for each call keeps this write apart from any context the
				// failing request was using.
				using var context = new Cyvitec2Context();
				context.ErrorLog.Add(errLog);
				context.SaveChanges();
			}
			catch (Exception exc)
			{
				Debug.WriteLine(exc.Message);
			}
		}
	}
}
