/*
 * Builds response envelopes. A data response carries the payload plus the licence's current
 * version counters, and an error response carries a status. Both carry today's date.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ObdaLin.Base;
using ObdaLin.Entities;

namespace ObdaLin.Responses
{
	public abstract class Response
	{
		public SystemResponseData SystemInfo { get; set; } = new SystemResponseData();
	}

	public class DataResponse<TData> : Response
	{
		public TData Data { get; set; }
		/// <summary>
		/// Reading versions for a licence not yet seen registers it at 0 in Caches. So building a
		/// response changes that shared state.
		/// </summary>
		public DataResponse(TData data, int licenceId)
		{
			Data = data;

			SystemInfo.Versions = new SystemResponseData.VersionsVector
			{
				Agencies = Caches.Agencies_GetVersion(licenceId),
				Houses = Caches.Houses_GetVersion(licenceId),
				Admins = Caches.Admins_GetVersion(licenceId)
			};
		}
	}

	public class ErrorResponse : Response
	{
		public ErrorStatuses ErrorStatus { get; }

		public ErrorResponse(ErrorStatuses status)
		{
			ErrorStatus = status;
		}
	}

	public class SystemResponseData
	{
		public class VersionsVector
		{
			public int Agencies { get; set; }
			public int Houses { get; set; }
			public int Admins { get; set; }
		}

		public VersionsVector Versions { get; set; } = new VersionsVector();

        /// <summary>
        /// Set once when the object is built, from the server's local date, e.g. "05.03.2024".
        /// </summary>
        public string Today { get; } = DateTime.Today.ToString("dd.MM.yyyy");
	}
}
