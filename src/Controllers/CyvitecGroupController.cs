/*
 * Handles group bookings: creating, editing, deleting and fetching groups along with their stays
 * (sleeps) and payments, plus room availability queries for a house. Each action first runs
 * CheckRequest, which validates the security object against the request and sets the user. It then
 * scopes everything to that user's licence through CreatedUnderLicence and to the licence owner
 * through the house's OwnerId. Create and Edit write only after FinalCapacityCheck passes. That
 * check calls GetFreeRooms once per stay and counts nightly occupancy per room. Any exception is
 * logged with the action name and user id and turned into a ServerError response.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using ObdaLin.Base;
using ObdaLin.Entities;
using ObdaLin.Entities.NotGeneratedFiles;
using ObdaLin.Utils;

namespace ObdaLin.Controllers
{
    /// <summary>
    /// Every action is a POST returning the base class's response wrappers: DataResponse,
    /// OkResponse or ErrorResponse, each carrying the licence id where one is known.
    /// </summary>
    public class CyvitecGroupController : ObdaLinControllerBase
    {
        /// <summary>
        /// Saves a new group with its stays and payments, rejecting it if any guest, room or house
        /// check fails or a room would be over capacity.
        /// </summary>
        [HttpPost]
        public IActionResult Create([FromBody] Group gr, CyvitecSecurity security)
        {
            // Declared outside the try so the catch block can log the user id; it stays null, and
            // is logged as 0, if CheckRequest threw before setting it.
            User user = null;

            try
            {
                if (CheckRequest(out var errorStatus, security, gr, out user))
                {
                    var licence = user.GetAssociatedLicence();

                    // WARNING! Directly modifying the request object. I am aware of its potential dangers, but considering that this is relatively simple, I think it is more readable this way
                    gr.CreatedUnderLicence = licence.Id;
                    // Blank or whitespace-only names are stored as null rather than as empty text.
                    gr.Name = string.IsNullOrWhiteSpace(gr.Name) ? null : gr.Name;

                    // Zero means no house has been seen yet; the first valid stay sets it, and
                    // every later stay must be in a room of that same house. With an empty Sleep
                    // list it stays 0 and the capacity check loops over nothing and passes.
                    int houseId = 0;
                    foreach (var sl in gr.Sleep)
                    {
                        sl.CreatedUnderLicence = licence.Id;

                        // A guest that doesn't exist yields 0 through the null-coalescing, so an
                        // unknown GuestId is rejected the same way as a guest from another
                        // licence.
                        if ((db.Guest.FirstOrDefault(g => g.Id == sl.GuestId)?.CreatedUnderLicence ?? 0) != licence.Id)
                            return ErrorResponse(ErrorStatuses.InvalidDataRequest);

                        var room = db.Room.Include(r => r.House).FirstOrDefault(r => r.Id == sl.RoomId);
                        // The room must exist and its house must belong to the licence owner; a
                        // missing room or house becomes 0 and falls to the error branch.
                        if ((room?.House?.OwnerId ?? 0) == licence.OwnerId)
                        {
                            if (houseId == 0)
                                houseId = room.HouseId;
                            else if (houseId != room.HouseId)
                                return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                        }
                        else return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                    }

                    foreach (var pay in gr.Payment)
                    {
                        pay.CreatedUnderLicence = licence.Id;
                    }

                    // Runs after all ownership checks, so the capacity check only sees rooms
                    // already proven to be in houseId.
                    if (!FinalCapacityCheck(gr.Sleep, houseId))
                        return ErrorResponse(ErrorStatuses.Group_OverCapacity);

                    db.Group.Add(gr);
                    db.SaveChanges();

                    // The id is read after SaveChanges, when the database-generated key has been
                    // written back to the entity.
                    return DataResponse(gr.Id, licence.Id);
                }
                else
                {
                    return ErrorResponse(errorStatus);
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log(e, "Group/Create", user?.Id ?? 0);
                return ErrorResponse(ErrorStatuses.ServerError);
            }
        }

        /// <summary>
        /// Applies a partial edit: it overwrites the group's contact fields, adds or updates
        /// payments and stays, and removes the ids listed for deletion, all in one SaveChanges. An
        /// early return comes before SaveChanges, so this call writes none of the changes tracked
        /// so far.
        /// </summary>
        [HttpPost]
        public IActionResult Edit([FromBody] GroupEditModel model, CyvitecSecurity security)
        {
            User user = null;

            try
            {
                if (CheckRequest(out var errorStatus, security, model, out user))
                {
                    var licence = user.GetAssociatedLicence();

                    // First throws for an unknown id, which the catch reports as ServerError
                    // rather than InvalidDataRequest.
                    var groupInDb = db.Group.First(h => h.Id == model.Id);
                    if (groupInDb.CreatedUnderLicence == licence.Id)
                    {
                        groupInDb.Mail = model.Mail;
                        groupInDb.Name = string.IsNullOrWhiteSpace(model.Name) ? null : model.Name;
                        groupInDb.Note = model.Note;
                        groupInDb.Telephone = model.Telephone;
                        groupInDb.AgencyId = model.AgencyId;

                        // An Id of 0 marks a new payment and a positive Id marks an existing one;
                        // these two loops split AddedEditedPayments on that rule.
                        foreach (var addedPayment in model.AddedEditedPayments.Where(p => p.Id == 0))
                        {
                            addedPayment.CreatedUnderLicence = licence.Id;
                            groupInDb.Payment.Add(addedPayment);
                        }

                        foreach (var editedPayment in model.AddedEditedPayments.Where(p => p.Id > 0))
                        {
                            var entityInDb = db.Payment.First(p => p.Id == editedPayment.Id);
                            if (entityInDb.CreatedUnderLicence == licence.Id)
                            {
                                // SetValues copies every mapped property from the incoming object,
                                // including CreatedUnderLicence, so the next line restores the
                                // licence id after the copy.
                                db.Entry(entityInDb).CurrentValues.SetValues(editedPayment);
                                entityInDb.CreatedUnderLicence = licence.Id;
                            }
                            else return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                        }

                        // All stays are validated and capacity-checked before any is attached. A
                        // rejected stay therefore leaves none of them added or edited.
                        if (model.AddedEditedSleeps.Any())
                        {
                            foreach (var sl in model.AddedEditedSleeps)
                            {
                                if ((db.Guest.FirstOrDefault(g => g.Id == sl.GuestId)?.CreatedUnderLicence ?? 0) != licence.Id)
                                    return ErrorResponse(ErrorStatuses.InvalidDataRequest);

                                var room = db.Room.Include(r => r.House).FirstOrDefault(r => r.Id == sl.RoomId);
                                if ((room?.House?.OwnerId ?? 0) != licence.OwnerId)
                                    return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                            }

                            // Safe to use First here because the loop above already returned an
                            // error for any RoomId without a room.
                            var houseId = db.Room.First(r => r.Id == model.AddedEditedSleeps.First().RoomId).HouseId;
                            // As in Create, all the stays must be in rooms of one house.
                            if (model.AddedEditedSleeps.Any(sl => db.Room.First(r => r.Id == sl.RoomId).HouseId != houseId))
                                return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                            // Passes the group's id so its stored stays are ignored, and the
                            // deleted ids so freed places count as free. The incoming stays,
                            // edited ones included, are then counted as the group's occupancy. For
                            // example, moving a stay to new dates doesn't collide with its own old
                            // row.
                            if (FinalCapacityCheck(model.AddedEditedSleeps, houseId, groupInDb.Id, model.DeletedSleeps))
                            {
                                // ToList materialises the new stays before they are added to
                                // groupInDb.Sleep.
                                foreach (var addedSleep in model.AddedEditedSleeps.Where(s => s.Id == 0).ToList())
                                {
                                    addedSleep.CreatedUnderLicence = licence.Id;
                                    groupInDb.Sleep.Add(addedSleep);
                                }

                                foreach (var editedSleep in model.AddedEditedSleeps.Where(s => s.Id > 0))
                                {
                                    var entityInDb = db.Sleep.First(s => s.Id == editedSleep.Id);
                                    if (entityInDb.CreatedUnderLicence != licence.Id)
                                        return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                                    db.Entry(entityInDb).CurrentValues.SetValues(editedSleep);
                                    entityInDb.CreatedUnderLicence = licence.Id;
                                }
                            }
                            else return ErrorResponse(ErrorStatuses.Group_OverCapacity);
                        }

                        // Deletions are validated one by one. A missing id or one from another
                        // licence aborts the whole edit, including the payment and stay changes
                        // above.
                        foreach (var delSleepId in model.DeletedSleeps)
                        {
                            var entity = db.Sleep.FirstOrDefault(sl => sl.Id == delSleepId);
                            if (entity == null || entity.CreatedUnderLicence != licence.Id)
                                return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                            db.Sleep.Remove(entity);

                        }
                        foreach (var delPaymentId in model.DeletedPayments)
                        {
                            var entity = db.Payment.FirstOrDefault(sl => sl.Id == delPaymentId);
                            if (entity == null || entity.CreatedUnderLicence != licence.Id)
                                return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                            db.Payment.Remove(entity);
                        }

                        db.SaveChanges();

                        // Returns the tracked group entity after saving, not just its id as Create
                        // does.
                        return DataResponse(groupInDb, licence.Id);
                    }
                    else
                    {
                        return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                    }
                }
                else
                {
                    return ErrorResponse(errorStatus);
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log(e, "Group/Edit", user?.Id ?? 0);
                return ErrorResponse(ErrorStatuses.ServerError);
            }
        }

        /// <summary>
        /// Deletes a group together with its stays and payments, provided it belongs to the
        /// caller's licence.
        /// </summary>
        [HttpPost]
        public IActionResult Delete([FromBody] int groupId, CyvitecSecurity security)
        {
            User user = null;

            try
            {
                // The bare id is wrapped in a PseudoEntityHash so that CheckRequest receives it in
                // the same role as the request entity in the other actions.
                if (CheckRequest(out var errorStatus, security, new PseudoEntityHash(groupId), out user))
                {
                    var licence = user.GetAssociatedLicence();
                    // Stays and payments are included so they are tracked and can be removed
                    // explicitly in the same SaveChanges as the group.
                    var groupInDb = db.Group.Include(g => g.Payment).Include(g => g.Sleep).FirstOrDefault(g => g.Id == groupId);
                    if (groupInDb == null || groupInDb.CreatedUnderLicence != licence.Id)
                        return ErrorResponse(ErrorStatuses.InvalidDataRequest);

                    db.Sleep.RemoveRange(groupInDb.Sleep);
                    db.Payment.RemoveRange(groupInDb.Payment);
                    db.Group.Remove(groupInDb);
                    db.SaveChanges();

                    return OkResponse(licence.Id);
                }
                else
                {
                    return ErrorResponse(errorStatus);
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log(e, "Group/Delete", user?.Id ?? 0);
                return ErrorResponse(ErrorStatuses.ServerError);
            }
        }

        /// <summary>
        /// Returns a group with its payments, stays and the stays' rooms, if it belongs to the
        /// caller's licence.
        /// </summary>
        [HttpPost]
        public IActionResult FetchById([FromBody] int groupId, CyvitecSecurity security)
        {
            User user = null;
            try
            {
                if (CheckRequest(out var errorStatus, security, new PseudoEntityHash(groupId), out user))
                {
                    var licence = user.GetAssociatedLicence();
                    var groupInDb = db.Group
                        .Include(g => g.Payment)
                        .Include(g => g.Sleep)
                            .ThenInclude(sl => sl.Room)
                        .FirstOrDefault(g => g.Id == groupId);

                    // An unknown id takes the first branch as well, so the caller gets a data
                    // response whose payload is null, not an error.
                    if (groupInDb == null || groupInDb.CreatedUnderLicence == licence.Id)
                    {
                        return DataResponse(groupInDb, licence.Id);
                    }
                    else
                    {
                        return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                    }
                }
                else
                {
                    return ErrorResponse(errorStatus);
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log(e, "Group/FetchById", user?.Id ?? 0);
                return ErrorResponse(ErrorStatuses.ServerError);
            }
        }

        /// <summary>
        /// Returns display data for the licence's stays in one house that fall in the requested
        /// window, optionally leaving out stays the client already holds.
        /// </summary>
        [HttpPost]
        public IActionResult FetchSleepDisplayInfo([FromBody] SleepDisplayInfoRequest req, CyvitecSecurity security)
        {
            User user = null;
            try
            {
                if (CheckRequest(out var errorStatus, security, req, out user))
                {
                    var licence = user.GetAssociatedLicence();
                    var resp = db.Sleep
                        .Include(sl => sl.Room)
                        .Include(sl => sl.Group)
                        .Include(sl => sl.Guest)
                        .Where(sl => sl.CreatedUnderLicence == licence.Id &&
                            sl.Room.HouseId == req.HouseId && (
                            (sl.FromDate <= req.From && sl.ToDate > req.From && (
                                (req.FromDownloaded == null && req.ToDownloaded == null) ||
                                sl.ToDate <= req.FromDownloaded ||
                                sl.FromDate >= req.ToDownloaded
                            )) ||
                            (sl.FromDate >= req.From && sl.FromDate <= req.To && (
                                (req.FromDownloaded == null && req.ToDownloaded == null) ||
                                sl.ToDate <= req.FromDownloaded ||
                                sl.ToDate >= req.ToDownloaded
                            ))))
                        .Select(sl => new SleepDisplayInfo(sl))
                        .ToList();
                    return DataResponse(resp, licence.Id);
                }
                else return ErrorResponse(errorStatus);
            }
            catch (Exception e)
            {
                ErrorLogger.Log(e, "Group/FetchSleepDisplayInfo", user?.Id ?? 0);
                return ErrorResponse(ErrorStatuses.ServerError);
            }
        }

        /// <summary>
        /// Lists the rooms of a house owned by the licence owner that still have free places for
        /// the requested dates.
        /// </summary>
        [HttpPost]
        public IActionResult FetchFreeRooms([FromBody] FreeRoomsRequest freeRoomsRequest, CyvitecSecurity security)
        {
            User user = null;
            try
            {
                if (CheckRequest(out var errorStatus, security, freeRoomsRequest, out user))
                {
                    var licence = user.GetAssociatedLicence();

                    // First throws for an unknown house, which surfaces as ServerError; an
                    // existing house of another owner is rejected as InvalidDataRequest.
                    if (db.House.First(h => h.Id == freeRoomsRequest.HouseId).OwnerId != user.GetAssociatedLicence().OwnerId)
                        return ErrorResponse(ErrorStatuses.InvalidDataRequest);

                    var freeRooms = GetFreeRooms(freeRoomsRequest);
                    // Each entry becomes an anonymous object with the room id, room number and the
                    // lowest free capacity over the period.
                    return DataResponse(freeRooms.Select(r => new
                    {
                        RoomId = r.Key.Id,
                        RoomNumber = r.Key.Number,
                        FreeCapacity = r.Value
                    }).ToList(), licence.Id);
                }
                else return ErrorResponse(errorStatus);
            }
            catch (Exception e)
            {
                ErrorLogger.Log(e, "Group/FetchFreeRooms", user?.Id ?? 0);
                return ErrorResponse(ErrorStatuses.ServerError);
            }
        }

        /// <summary>
        /// Maps each usable room to its minimum free places per night, omitting rooms with none
        /// free. It only considers the house's first HouseMalfunction and each room's first
        /// RoomMalfunction. The result can be restricted to one room, and addingSleeps supplies
        /// stays not yet saved so they count as occupancy.
        /// </summary>
        private Dictionary<Room, int> GetFreeRooms(FreeRoomsRequest frr, int? restrictRoomId = null, List<Sleep> addingSleeps = null)
        {
            Dictionary<Room, int> freeRooms = new Dictionary<Room, int>();

            // Check House Malfunction Status and filter it
            var houseMalfunction = db.House.Include(h => h.HouseMalfunction).First(h => h.Id == frr.HouseId).HouseMalfunction.FirstOrDefault();
                        
            // An open-ended malfunction (To is null) is treated as lasting until 1 January 9999.
            // The house is usable only if there is no malfunction or its period doesn't intersect
            // the requested dates; otherwise the empty dictionary is returned.
            if (houseMalfunction == null || (houseMalfunction.To != null && !DateTimeEx.IntervalsHaveIntersection(frr.DateFrom, frr.DateTo, houseMalfunction.From, houseMalfunction.To.Value)) || (houseMalfunction.To == null && !DateTimeEx.IntervalsHaveIntersection(frr.DateFrom, frr.DateTo, houseMalfunction.From, new DateTime(9999,01,01))))
            {
                // With restrictRoomId set, only that room is examined, found by id alone rather
                // than by HouseId.
                foreach (var room in !restrictRoomId.HasValue ? db.Room.Include(r => r.RoomMalfunction).Where(r => r.HouseId == frr.HouseId) : db.Room.Include(r => r.RoomMalfunction).Where(r => r.Id == restrictRoomId))
                {
                    // Check Room Malfunction Status and filter it
                    var roomMalfunction = room.RoomMalfunction.FirstOrDefault();
                    if (roomMalfunction == null || (roomMalfunction.To != null && !DateTimeEx.IntervalsHaveIntersection(roomMalfunction.From, roomMalfunction.To.Value, frr.DateFrom, frr.DateTo)) || (roomMalfunction.To == null && !DateTimeEx.IntervalsHaveIntersection(roomMalfunction.From, new DateTime(9999, 01, 01), frr.DateFrom, frr.DateTo)))
                    {
                        Dictionary<DateTime, int> freeCapacityPerDay = new Dictionary<DateTime, int>();
                        int freeCapacity = room.Capacity;

                        // Picks stays in the given room that overlap the requested dates, leaving
                        // out stays of IgnoreGroupId (0 ignores none) and those in DeletedSleeps.
                        // Overlap means the stay runs across DateFrom, or starts on or after
                        // DateFrom and before DateTo.
                        Func<IEnumerable<Sleep>, int, List<Sleep>> overlappingSleeps = (sleeps, currRoomId) =>
                            sleeps.Where(s => s.RoomId == currRoomId &&
                                (frr.IgnoreGroupId == 0 || s.GroupId != frr.IgnoreGroupId) &&
                                (frr.DeletedSleeps == null || !frr.DeletedSleeps.Contains(s.Id)) &&
                                ((s.FromDate <= frr.DateFrom && s.ToDate > frr.DateFrom) || (s.FromDate >= frr.DateFrom && s.FromDate < frr.DateTo))
                            ).ToList();


                        // Stored stays and pending stays are merged. Each overlapping stay then
                        // takes one place from every night between its FromDate and ToDate, with
                        // ToDate excluded as the departure day, including nights outside the
                        // requested range.
                        foreach (var curSl in overlappingSleeps(db.Sleep, room.Id).Union(addingSleeps == null ? new List<Sleep>() : overlappingSleeps(addingSleeps, room.Id)))
                        {
                            for (DateTime curDate = curSl.FromDate; curDate < curSl.ToDate; curDate = curDate.AddDays(1))
                            {
                                // A night seen for the first time starts at Capacity - 1. For
                                // example, with capacity 3 and two stays covering the 5th, that
                                // night ends at 1, so freeCapacity becomes 1 unless another night
                                // is lower.
                                if (freeCapacityPerDay.ContainsKey(curDate))
                                    freeCapacityPerDay[curDate]--;
                                else freeCapacityPerDay[curDate] = room.Capacity - 1;

                                if (freeCapacityPerDay[curDate] < freeCapacity)
                                    freeCapacity = freeCapacityPerDay[curDate];

                                // Once the room is full, the rest of this stay's nights are
                                // skipped; later stays still run, but they can't raise the
                                // minimum.
                                if (freeCapacity <= 0)
                                    break;
                            }
                        }

                        // Rooms with no free place on their worst night are left out entirely,
                        // which is what FinalCapacityCheck relies on.
                        if (freeCapacity > 0)
                            freeRooms[room] = freeCapacity;
                    }
                }
            }

            return freeRooms;
        }

        /// <summary>
        /// Returns true only if each stay still fits in its room for its own dates. For each stay
        /// it counts every other stay in the batch as occupancy, alongside stored stays minus the
        /// ignored group and the deleted ids.
        /// </summary>
        private bool FinalCapacityCheck(ICollection<Sleep> sleeps, int houseId, int ignoredGroupId = 0, List<int> deletedSleeps = null)
        {
            foreach (var sleep in sleeps)
            {
                // Restricted to the stay's room, so the result has one entry when at least one
                // place is free after the others are counted, and is empty otherwise.
                var res = GetFreeRooms(new FreeRoomsRequest
                {
                    DateFrom = sleep.FromDate,
                    DateTo = sleep.ToDate,
                    HouseId = houseId,
                    IgnoreGroupId = ignoredGroupId,
                    DeletedSleeps = deletedSleeps
                }, sleep.RoomId,
                    // here we are looking for sleeps that are added, but not in DB yet
                    sleeps.Except(new[] { sleep }).ToList());
                // An empty result means this stay doesn't fit, so the whole batch fails on the
                // first such stay.
                if (res.Count == 0)
                    return false;
            }

            return true;
        }
    }
}
