/*
 * Records a span when a room was out of order, starting at From; a null To leaves the span
 * open-ended.
 */
using System;

namespace ObdaLin.Entities
{
    public partial class RoomMalfunction
    {
        public int Id { get; set; }
        public DateTime From { get; set; }
        public DateTime? To { get; set; }
        public int RoomId { get; set; }
        public int? CreatedUnderLicence { get; set; }

        public virtual Licence CreatedUnderLicenceNavigation { get; set; }
        public virtual Room Room { get; set; }
    }
}
