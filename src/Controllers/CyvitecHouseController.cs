using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using ObdaLin.Entities;
using ObdaLin.Entities.App;
using ObdaLin.Base;
using ObdaLin.Utils;
using Microsoft.EntityFrameworkCore;

namespace ObdaLin.Controllers
{
    /// <summary>
    /// This controller manages requests regarding house actions
    /// </summary>
    public class CyvitecHouseController : ObdaLinControllerBase
    {
        /// <summary>
        /// Creates a new house
        /// </summary>
        /// <param name="security">Apikey + token</param>
        /// <param name="house">Name</param>
        /// <returns></returns>
        [HttpPost]
        public IActionResult Create([FromBody] HouseApp house, CyvitecSecurity security)
        {
            // This is declared outside the try so that both catch blocks can log the user id. It
            // stays null, logged as 0, if CheckRequest throws.
            User currUser = null;
            try
            {
                if (CheckRequest(out var errorType, security, house, out currUser, PermissionLevel.FullPermission))
                {
                    try
                    {
                        // The owner is always set to the owner of the authenticated user's licence,
                        // whatever OwnerId the client sent.
                        house.OwnerId = currUser.GetAssociatedLicence().OwnerId;

                        var standardEnt = house.ToStandardEntity();
                        db.Add(standardEnt);
                        // SaveChanges runs before building the response so that standardEnt
                        // carries its generated Id.
                        db.SaveChanges();

                        int licenceId = currUser.GetAssociatedLicence().Id;
                        return DataResponse(new HouseApp(standardEnt), licenceId).Also(onSuccess: () => {
                            Caches.Houses_IncVersion(licenceId);
                        });
                    }
                    catch (Exception e)
                    {
                        ErrorLogger.Log(e, "House/Create", currUser?.Id ?? 0);
                        return ErrorResponse(ErrorStatuses.ServerError);
                    }
                }

                //otherchecks
                return ErrorResponse(errorType);
            }
            catch (Exception e)
            {
                ErrorLogger.Log(e, "House/Create", currUser?.Id ?? 0);
                return ErrorResponse(ErrorStatuses.ServerError);
            }
        }

        /// <summary>
        /// Fetches all houses of a certain user. If the user hasn't a licence or the supplied token/apikey is invalid, it returns an error
        /// </summary>
        /// <param name="security">Apikey + token</param>
        /// <returns></returns>
        [HttpPost]
        public IActionResult FetchAll(CyvitecSecurity security)
        {
            User currUser = null;
            try
            {
                if (CheckRequest(out var errorType, security, null, out currUser, PermissionLevel.StandardPermission))
                {
                    try
                    {
                        // FromSql with an interpolated string passes currUser.Id as a SQL
                        // parameter rather than as text.
                        var houses = db.House.FromSql($"FetchHouses {currUser.Id}").ToList();
                        return DataResponse(houses.Select(h => new HouseApp(h)),
                            currUser.GetAssociatedLicence().Id);
                    }
                    catch (Exception e)
                    {
                        ErrorLogger.Log(e, "House/FetchAll", currUser?.Id ?? 0);
                        return ErrorResponse(ErrorStatuses.ServerError);
                    }
                }

                //otherchecks
                return ErrorResponse(errorType);
            }
            catch (Exception e)
            {
                ErrorLogger.Log(e, "House/FetchAll", currUser?.Id ?? 0);
                return ErrorResponse(ErrorStatuses.ServerError);
            }
        }

        /// <summary>
        /// Fetches all properties of a certain house. If the user doesn't have this house or the supplied token/apikey is invalid, it returns an error
        /// </summary>
        /// <param name="security">Apikey + token</param>
        /// <param name="houseId"></param>
        /// <returns></returns>
        [HttpPost]
        public IActionResult FetchDetails([FromBody] int houseId, CyvitecSecurity security)
        {
            User currUser = null;
            try
            {
                if (CheckRequest(out var errorType, security, new PseudoEntityHash(houseId), out currUser, PermissionLevel.StandardPermission))
                {
                    var licence = currUser.GetAssociatedLicence();
                    // First throws when no house has this id. The outer catch then turns that into
                    // ServerError rather than InvalidDataRequest.
                    var house = db.House
                        .Include(h => h.AdminPermissionForHouse)
                        .Include(h => h.Room)
                            .ThenInclude(rm => rm.RoomMalfunction)
                        .First(h => h.Id == houseId);

                    // The house must belong to the owner of the caller's licence. This stops an id
                    // from another licence from being read.
                    if (house.OwnerId != licence.OwnerId)
                        return ErrorResponse(ErrorStatuses.InvalidDataRequest);

                    // A non-owner without any valid admin invitation is refused before the
                    // per-house check, which would otherwise read GetValidAdminInvitation.
                    if (licence.OwnerId != currUser.Id && !currUser.HasValidAdminInvitations())
                        return ErrorResponse(ErrorStatuses.AdminPermissionCancelled);
                    // Access is granted when the caller owns the licence, or is an admin whose
                    // valid invitation has full permission, or holds an AdminPermissionForHouse
                    // row for this house.
                    if (!(licence.OwnerId != currUser.Id && !currUser.GetValidAdminInvitation().HasFullPermission)
                        || currUser.AdminPermissionForHouse.Any(per => per.HouseId == houseId))
                    {
                        var response = new HouseApp(house);
                        // Only a malfunction that is open-ended or still running today is
                        // reported. Past ones are ignored.
                        response.CurrMalfunction = db.HouseMalfunction
                            .FirstOrDefault(mal => mal.HouseId == house.Id && (mal.To == null || mal.To >= System.DateTime.Today));

                        return DataResponse(response, licence.Id);
                    }
                    return ErrorResponse(ErrorStatuses.OperationNotAllowed);
                }

                //otherchecks
                return ErrorResponse(errorType);
            }
            catch (Exception e)
            {
                ErrorLogger.Log(e, "House/FetchDetails", currUser?.Id ?? 0);
                return ErrorResponse(ErrorStatuses.ServerError);
            }
        }

        /// <summary>
        /// Modifies a house
        /// </summary>
        /// <param name="security">Apikey + token</param>
        /// <param name="houseEditModel">House info, rooms and furthemore</param>
        /// <returns></returns>
        [HttpPost]
        public IActionResult Edit([FromBody] HouseEditModel houseEditModel, CyvitecSecurity security)
        {
            User currUser = null;
            try
            {
                if (CheckRequest(out var errorType, security, houseEditModel, out currUser, PermissionLevel.FullPermission))
                {
                    var licence = currUser.GetAssociatedLicence();
                    var house = db.House.First(h => h.Id == houseEditModel.HouseId);
                    if (house.OwnerId == licence.OwnerId)
                    {
                        if (house.Name != houseEditModel.HouseName) //test if name changed
                            house.Name = houseEditModel.HouseName;

                        //add new ones
                        house.Room.AddRange(houseEditModel.AddedEditedRooms.Where(rm => rm.Id == 0).Select(rm => rm.ToStandardEntity()));
                        //update past ones
                        foreach (var r in houseEditModel.AddedEditedRooms.Where(rm => rm.Id != 0))
                        {
                            // Each edited room is reloaded with its house so that ownership is
                            // checked per room. A room id from another owner aborts the request
                            // before SaveChanges.
                            var room = db.Room.Include(rm => rm.House).First(rm => rm.Id == r.Id);

                            //access control
                            if (room.House.OwnerId == licence.OwnerId)
                            { 
                                // SetValues copies every property whose name matches between the
                                // incoming room model and the tracked entity, so the incoming
                                // model fully overwrites those columns.
                                db.Entry(room).CurrentValues.SetValues(r); //update the behaviour
                                                                                
                                //update malfunction
                                if (r.MalfunctionState == DataState.Deleted)
                                {
                                    foreach (var mal in db.RoomMalfunction.Where(mal => mal.RoomId == r.Id))
                                        db.Remove(mal);
                                }
                                // A Changed state with a null Malfunction leaves the existing
                                // malfunctions as they are.
                                if(r.MalfunctionState == DataState.Changed && r.Malfunction != null)
                                {
                                    // Existing malfunctions of the room are removed first, so
                                    // after saving the room holds exactly the supplied one.
                                    foreach (var mal in db.RoomMalfunction.Where(mal => mal.RoomId == r.Id))
                                    {
                                        db.Remove(mal); //remove the overlapping ones (there's only one)
                                    }
                                    if (r.Malfunction != null) //check details avoid warning (for sure)
                                        room.RoomMalfunction.Add(r.Malfunction);
                                }
                            }
                            else return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                        }
                        //delete deleted rooms
                        foreach (var rId in houseEditModel.DeletedRooms)
                        {
                            // Deleted room ids follow the same ownership rule. A foreign id
                            // returns InvalidDataRequest before anything is saved.
                            var room = db.Room
                                .Include(r => r.House)
                                .Include(r => r.RoomMalfunction)
                                .First(r => r.Id == rId);
                            if (room.House.OwnerId == licence.OwnerId)
                            {
                                DeleteUnusedRoomOrSoftDelete(room);
                            }
                            else return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                        }

                        //update malfunction logic
                        if (houseEditModel.MalfunctionCancelled || houseEditModel.Malfunction != null)
                        {
                            // Only current or open-ended house malfunctions are removed, and past
                            // ones are kept. A new malfunction replaces the running one, and
                            // MalfunctionCancelled alone just ends it.
                            foreach (var mal in db.HouseMalfunction.Where(mal => mal.HouseId == houseEditModel.HouseId && (mal.To == null || mal.To >= System.DateTime.Today)))
                                db.Remove(mal);
                            if (houseEditModel.Malfunction != null)
                                house.HouseMalfunction.Add(houseEditModel.Malfunction);
                        }
                        

                        //refresh admin permissions AND check if every added id is valid
                        #region refresh admin permissions
                        foreach (var removedAdminId in houseEditModel.RemovedAdminPermissions)
                        {
                            // Removing a permission that does not exist is silently ignored.
                            var admin = db.AdminPermissionForHouse
                                .FirstOrDefault(ap => ap.UserId == removedAdminId && ap.HouseId == houseEditModel.HouseId);
                            if (admin != null) db.AdminPermissionForHouse.Remove(admin);
                        }

                        var editedAdmins = houseEditModel.AddedAdminPermissions
                            .Select(usId => new AdminPermissionForHouse() { HouseId = houseEditModel.HouseId, UserId = usId }).ToList();

                        // Each added user must exist and belong to the same licence. One invalid
                        // id rejects the whole request, and because this happens before
                        // SaveChanges, none of this request's edits are saved by this method.
                        foreach (var newAdminPerm in editedAdmins)
                        {
                            //msg: license owner MAY be present in this list in the case he has been an admin in the past, so a new admin perm must be created
                            var newAdmin = db.User
                                .Include(us => us.AdminInvitation)
                                .FirstOrDefault(us => us.Id == newAdminPerm.UserId);

                            //nonexistent id? such user isn't supervisioned by the owner? -> refuse
                            if (newAdmin != null && newAdmin.GetAssociatedLicence().Id == licence.Id)
                            {
                                db.AdminPermissionForHouse.Add(newAdminPerm); //insert or ignore if exists
                            } else return ErrorResponse(ErrorStatuses.InvalidDataRequest); //illegal attempt
                        }
                        #endregion

                        // All room, malfunction and permission changes are written in this single
                        // SaveChanges call.
                        db.SaveChanges();

                        // The cache version is bumped only when the response succeeds, so clients
                        // refetch after a real change.
                        return DataResponse(new HouseApp(house), licence.Id).Also(onSuccess: () => {
                            Caches.Houses_IncVersion(licence.Id);
                        });
                    }
                    return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                }

                //otherchecks
                return ErrorResponse(errorType);
            }
            catch (Exception e)
            {
                ErrorLogger.Log(e, "House/Edit", currUser?.Id ?? 0);
                return ErrorResponse(ErrorStatuses.ServerError);
            }
        }
        
        /// <summary>
        /// Deletes a house
        /// </summary>
        /// <param name="security">Apikey + token</param>
        /// <param name="houseId"></param>
        /// <returns></returns>
        [HttpPost]
        public IActionResult Delete([FromBody] int houseId, CyvitecSecurity security)
        {
            User currUser = null;
            try
            {
                if (CheckRequest(out var errorType, security, new PseudoEntityHash(houseId), out currUser, PermissionLevel.FullPermission))
                {
                    var house = db.House
                        .Include(h => h.AdminPermissionForHouse)
                        .Include(h => h.HouseMalfunction)
                        .Include(h => h.Room)
                            .ThenInclude(rm => rm.RoomMalfunction)
                        .FirstOrDefault(h => h.Id == houseId);
                    // An unknown house id gives InvalidDataRequest here instead of an exception.
                    if (house == null) return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                    var licence = currUser.GetAssociatedLicence();
                    if (house.OwnerId == licence.OwnerId)
                    {
                        DeleteUnusedRoomsOrSoftDelete(house.Room);
                        // IMPORTANT! Must be checked *NOW*. If we delete the rooms, the check may break
                        if (IsHouseUnused(house))
                        {
                            // Dependent rows are removed explicitly before the house, so its admin
                            // permissions, house malfunctions, room malfunctions and rooms all
                            // disappear in the same SaveChanges.
                            db.AdminPermissionForHouse.RemoveRange(house.AdminPermissionForHouse);
                            db.HouseMalfunction.RemoveRange(house.HouseMalfunction);
                            foreach(var r in house.Room)
                                db.RoomMalfunction.RemoveRange(r.RoomMalfunction);
                            db.Room.RemoveRange(house.Room);
                            db.Remove(house);
                            db.SaveChanges();
                        }
                        else
                        {
                            //soft-delete
                            house.IsDeleted = true;
                            db.SaveChanges();
                        }
                        // The response and cache bump are the same whether the house was removed
                        // or only soft-deleted.
                        return OkResponse(licence.Id).Also(onSuccess: () => {
                            Caches.Houses_IncVersion(licence.Id);
                        });
                    }
                    return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                }

                //otherchecks
                return ErrorResponse(errorType);
            }
            catch (Exception e)
            {
                ErrorLogger.Log(e, "House/Delete", currUser?.Id ?? 0);
                return ErrorResponse(ErrorStatuses.ServerError);
            }
        }
        
        /// <summary>
        /// Checks if none of the rooms of the house is used by a sleep
        /// </summary>
        /// <param name="house"></param>
        /// <returns></returns>
        private bool IsHouseUnused(House house)
        {
            foreach (var room in house.Room)
                if (!IsRoomUnused(room))
                    return false;
            return true;
        }

        /// <summary>
        /// Soft-deletes or hard-deletes the set of supplied rooms
        /// </summary>
        /// <param name="rooms"></param>
        private void DeleteUnusedRoomsOrSoftDelete(IEnumerable<Room> rooms)
        {
            // Only rooms not yet flagged IsDeleted are handled here. Rooms already soft-deleted
            // are left untouched, and IsHouseUnused then decides whether the house itself can go.
            foreach(var room in rooms.Where(r => !r.IsDeleted))
                DeleteUnusedRoomOrSoftDelete(room);
        }

        /// <summary>
        /// Soft-deletes or hard-deletes the supplied rooms
        /// </summary>
        /// <param name="r"></param>
        private void DeleteUnusedRoomOrSoftDelete(Room r)
        {
            // A room with no Sleep is removed together with its malfunctions. A room with a Sleep
            // only gets IsDeleted set, so existing stays keep a valid RoomId.
            if (IsRoomUnused(r))
            {
                db.RoomMalfunction.RemoveRange(r.RoomMalfunction);
                db.Room.Remove(r);//delete
            }
            else
            {
                r.IsDeleted = true; //soft-delete
            }
        }

        /// <summary>
        /// Checks if no sleep refers to the room
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        private bool IsRoomUnused(Room room)
        {
            // Any Sleep referencing the room counts, regardless of its dates. This means a room
            // that was ever used is never hard-deleted.
            if (db.Sleep.Any(sl => sl.RoomId == room.Id))
                return false;
            return true;
        }
    }
}
