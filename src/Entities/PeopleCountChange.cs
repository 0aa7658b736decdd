/*
 * Entity recording the new people count for the Sleep given by SleepId, at Date.
 */
using System;

namespace ObdaLin.Entities
{
    public class PeopleCountChange
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }

        public int NewCount { get; set; }

        public int SleepId { get; set; }
        public Sleep Sleep { get; set; }
    }
}
