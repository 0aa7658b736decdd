using System;
using ObdaLin.Base;

namespace ObdaLin.Entities.NotGeneratedFiles
{
    public class SleepDisplayInfoRequest : IApiEntity
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public DateTime? FromDownloaded { get; set; }
        public DateTime? ToDownloaded { get; set; }
        public int HouseId { get; set; }

        /// <summary>
        /// An absent downloaded date is passed to CyvitecHash as null.
        /// </summary>
        public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken) =>
            SecurityEx.CyvitecHash(userPublicToken, userShaKey,
                From.ToString("dd.MM.yyyy"),
                To.ToString("dd.MM.yyyy"),
                FromDownloaded?.ToString("dd.MM.yyyy"),
                ToDownloaded?.ToString("dd.MM.yyyy"),
                HouseId
            );

    }
}
