/*
 * Carries a group's edited fields together with the sleeps and payments to add or edit, and the
 * ids of the sleeps and payments to delete.
 */
using System.Collections.Generic;
using ObdaLin.Base;

namespace ObdaLin.Entities.NotGeneratedFiles
{
    public class GroupEditModel : IApiEntity
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
        public string Mail { get; set; }
        public string Telephone { get; set; }
        public int? AgencyId { get; set; }

        /// <summary>
        /// The lists start empty, so a request that omits them deserializes with empty lists; none
        /// of the lists enters GetEntityHash.
        /// </summary>
        public List<Sleep> AddedEditedSleeps { get; set; } = new List<Sleep>();
        public List<int> DeletedSleeps { get; set; } = new List<int>();

        public List<Payment> AddedEditedPayments { get; set; } = new List<Payment>();
        public List<int> DeletedPayments { get; set; } = new List<int>();

        public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken) =>
            SecurityEx.CyvitecHash(userPublicToken, userShaKey, Id, Name, Note, Mail, Telephone, AgencyId);


    }
}
