/*
 * Manages the agencies owned by the requesting user's licence: create, edit, list and soft-delete.
 * Create, Edit and Delete require PermissionLevel.FullPermission, while FetchAll accepts
 * StandardPermission; all are checked through CheckRequest, which also supplies the sending user.
 * Ownership is kept in CreatedUnderLicence. It is taken from the sender's licence on create and
 * compared with that licence before any edit or delete. Each successful change bumps the licence's
 * agency cache version, and exceptions are logged per action and answered with ServerError.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using ObdaLin.Base;
using ObdaLin.Entities;
using ObdaLin.Utils;

namespace ObdaLin.Controllers
{
    public class CyvitecAgencyController : ObdaLinControllerBase
    {
        [HttpPost]
        public IActionResult Create([FromBody] Agency agency, CyvitecSecurity security)
        {
            User userSender = null;
            try
            {
                if (CheckRequest(out var error, security, agency, out userSender, PermissionLevel.FullPermission))
                {
                    // Angle brackets are stripped from the name before saving; a null Name throws
                    // here and ends as a ServerError response.
                    agency.Name = agency.Name.Replace("<", "").Replace(">", "");
                    // The owning licence comes from the sender, not from the posted agency.
                    agency.CreatedUnderLicence = userSender.GetAssociatedLicence().Id;
                    db.Add(agency);
                    db.SaveChanges();

                    int licenceId = userSender.GetAssociatedLicence().Id;
                    return DataResponse(agency, licenceId).Also(() => { Caches.Agencies_IncVersion(licenceId); });
                }
                return ErrorResponse(error);
            }
            catch (Exception ex)
            { ErrorLogger.Log(ex, "Agency/Create", userSender?.Id ?? 0); return ErrorResponse(ErrorStatuses.ServerError); }
        }
        [HttpPost]
        public IActionResult Edit([FromBody] Agency agency, CyvitecSecurity security)
        {
            User userSender = null;
            try
            {
                if (CheckRequest(out var error, security, agency, out userSender, PermissionLevel.FullPermission))
                {
                    int licenceId = userSender.GetAssociatedLicence().Id;
                    var dbAgency = db.Agency.FirstOrDefault(ag => ag.Id == agency.Id);
                    // A missing agency gives null, which never equals licenceId, so unknown ids
                    // and agencies of other licences both end in InvalidDataRequest.
                    if (dbAgency?.CreatedUnderLicence == licenceId)
                    {
                        agency.Name = agency.Name.Replace("<", "").Replace(">", "");
                        agency.CreatedUnderLicence = licenceId;
                        // SetValues copies every matching property of the posted agency onto the
                        // tracked row, so all of them, IsDeleted included, take the posted values.
                        db.Entry(db.Agency.First(ag => ag.Id == agency.Id)).CurrentValues.SetValues(agency);
                        db.SaveChanges();
                        return DataResponse(agency, licenceId).Also(() => { Caches.Agencies_IncVersion(licenceId); });
                    }
                    return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                }
                return ErrorResponse(error);
            }
            catch (Exception ex)
            { ErrorLogger.Log(ex, "Agency/Edit", userSender?.Id ?? 0); return ErrorResponse(ErrorStatuses.ServerError); }
        }
        [HttpPost]
        public IActionResult FetchAll(CyvitecSecurity security)
        {
            User userSender = null;
            try
            {
                if (CheckRequest(out var error, security, null, out userSender, PermissionLevel.StandardPermission))
                {
                    var agencies = db.Agency
                        .Where(ag => ag.CreatedUnderLicence == userSender.GetAssociatedLicence().Id && !ag.IsDeleted)
                        .ToList();

                    return DataResponse(agencies, userSender.GetAssociatedLicence().Id);
                }
                return ErrorResponse(error);
            }
            catch (Exception ex)
            { ErrorLogger.Log(ex, "Agency/FetchAll", userSender?.Id ?? 0); return ErrorResponse(ErrorStatuses.ServerError); }
        }
        [HttpPost]
        public IActionResult Delete([FromBody] int agencyId, CyvitecSecurity security)
        {
            User userSender = null;
            try
            {
                if (CheckRequest(out var error, security, new PseudoEntityHash(agencyId), out userSender, PermissionLevel.FullPermission))
                {
                    int licenceId = userSender.GetAssociatedLicence().Id;
                    var agency = db.Agency.FirstOrDefault(ag => ag.Id == agencyId);
                    if (agency == null || agency.CreatedUnderLicence != licenceId)
                        return ErrorResponse(ErrorStatuses.InvalidDataRequest);

                    // Deletion is soft: the row stays with IsDeleted set, and the IsDeleted filter
                    // in FetchAll leaves it out from then on.
                    agency.IsDeleted = true;
                    db.SaveChanges();
                    return OkResponse(licenceId).Also(() => { Caches.Agencies_IncVersion(licenceId); });
                }
                return ErrorResponse(error);
            }
            catch (Exception ex)
            { ErrorLogger.Log(ex, "Agency/Delete", userSender?.Id ?? 0); return ErrorResponse(ErrorStatuses.ServerError); }
        }
    }
}
