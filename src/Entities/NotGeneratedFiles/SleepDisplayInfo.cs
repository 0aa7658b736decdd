/*
 * Flat view of one sleep for display, with the guest and group names and the room's house copied
 * out of the related entities.
 */
using System;

namespace ObdaLin.Entities.NotGeneratedFiles
{
    public class SleepDisplayInfo
    {
        public int GroupId { get; set; }
        public int SleepId { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public string GuestNameDesc { get; set; }
        public string GroupName { get; set; }
        public int RoomId { get; set; }
        public int HouseId { get; set; }

        public SleepDisplayInfo() { }
        /// <summary>
        /// sl.Guest, sl.Group and sl.Room must be loaded; a blank group name such as "  " becomes
        /// null.
        /// </summary>
        public SleepDisplayInfo(Sleep sl)
        {
            GroupId = sl.GroupId;
            SleepId = sl.Id;
            From = sl.FromDate;
            To = sl.ToDate;
            GuestNameDesc = sl.Guest.Firstname + " " + sl.Guest.Lastname;
            GroupName = (string.IsNullOrWhiteSpace(sl.Group.Name)) ? null : sl.Group.Name;
            RoomId = sl.RoomId;
            HouseId = sl.Room.HouseId;
        }
    }
}
