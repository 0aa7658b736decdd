/*
 * Lets a full-permission user manage admin invitations for the licence they are associated with.
 * The user can create and cancel invitations, list invitations, list admins, and set the
 * full-permission flag on several invitations at once. Every action first passes CheckRequest with
 * PermissionLevel.FullPermission, which also yields the sending user, then resolves that user's
 * licence and refuses any invitation that belongs to another licence. Actions that change
 * invitations bump the licence's admin cache version when the response is built; the two fetches
 * do not. Any exception is logged under the action's name with the sender's id, or 0 before the
 * sender is known, and is answered with ServerError.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using ObdaLin.Base;
using ObdaLin.Entities;
using ObdaLin.Utils;

namespace ObdaLin.Controllers
{
    public class CyvitecAdminInvitationController : ObdaLinControllerBase
    {
        [HttpPost]
        public IActionResult NewInvitation([FromBody] AdminInvitation invit, CyvitecSecurity security)
        {
            // Declared outside the try so that the catch block can log the sender's id if
            // CheckRequest already resolved it.
            User userSender = null;
            try
            {

                if (CheckRequest(out var error, security, invit, out userSender, PermissionLevel.FullPermission))
                {
                    Licence licence = userSender.GetAssociatedLicence();

                    // These fields are set by the server whatever the client sent: the invitation
                    // starts uncancelled and unaccepted, and it is bound to the sender's licence,
                    // not to a licence id from the body.
                    invit.IsCancelled = false;
                    invit.NewUserId = null;
                    invit.LicenceId = licence.Id;
                    // Draws random tokens until none of the stored invitations has the same one.
                    do { invit.PublicToken = SecurityEx.GetRandomBase64String(); }
                    while (db.AdminInvitation.Any(ai => ai.PublicToken == invit.PublicToken));
                    db.Add(invit);
                    db.SaveChanges();
                    return DataResponse(invit, licence.Id).Also(() => { Caches.Admins_IncVersion(licence.Id); });
                }
                return ErrorResponse(error);
            }
            catch (Exception ex)
            { ErrorLogger.Log(ex, "AdminInvitation/NewInvitation", userSender?.Id ?? 0); return ErrorResponse(ErrorStatuses.ServerError); }
        }
        [HttpPost]
        public IActionResult CancelInvitation([FromBody] int invitId, CyvitecSecurity security)
        {
            User userSender = null;
            try
            {

                // The bare id is wrapped in PseudoEntityHash so it can go to CheckRequest in the
                // place of an entity.
                if (CheckRequest(out var error, security, new PseudoEntityHash(invitId), out userSender, PermissionLevel.FullPermission))
                {
                    Licence licence = userSender.GetAssociatedLicence();

                    var invit = db.AdminInvitation.FirstOrDefault(ai => ai.Id == invitId);
                    // An unknown id and an invitation of another licence both get
                    // InvalidDataRequest, so the caller cannot tell them apart.
                    if (invit == null || invit.LicenceId != licence.Id)
                        return ErrorResponse(ErrorStatuses.InvalidDataRequest);

                    // Cancelling only sets the flag; the row stays, and from then on FetchAll and
                    // FetchAdmins skip it.
                    invit.IsCancelled = true;
                    db.SaveChanges();
                    return DataResponse(invitId, licence.Id).Also(() => { Caches.Admins_IncVersion(licence.Id); });
                }
                return ErrorResponse(error);
            }
            catch (Exception ex)
            { ErrorLogger.Log(ex, "AdminInvitation/CancelInvitation", userSender?.Id ?? 0); return ErrorResponse(ErrorStatuses.ServerError); }
        }
        [HttpPost]
        public IActionResult FetchAll(CyvitecSecurity security)
        {
            User userSender = null;
            try
            {
                if (CheckRequest(out var error, security, null, out userSender, PermissionLevel.FullPermission))
                {
                    Licence licence = userSender.GetAssociatedLicence();

                    var invitationsAdmin = db.AdminInvitation
                        .Include(ai => ai.NewUser) //Take that user object
                        .Where(ai => ai.LicenceId == licence.Id && !ai.IsCancelled) //From this licence, not cancelled invitations
                        .OrderByDescending(ai => ai.NewUserId) //From list start pending, when they're done show them at the end.
                        .ToList();

                    return DataResponse(invitationsAdmin, licence.Id);
                }
                return ErrorResponse(error);
            }
            catch (Exception ex)
            { ErrorLogger.Log(ex, "AdminInvitation/FetchAll", userSender?.Id ?? 0); return ErrorResponse(ErrorStatuses.ServerError); }
        }
        [HttpPost]
        public IActionResult FetchAdmins(CyvitecSecurity security)
        {
            User userSender = null;
            try
            {
                if (CheckRequest(out var error, security, null, out userSender, PermissionLevel.FullPermission))
                {
                    Licence licence = userSender.GetAssociatedLicence();

                    // A user counts as an admin only through their first invitation (by id) that
                    // is not cancelled, as in User.GetAssociatedLicence.
                    var admins = db.User
                        .Where(u => u.AdminInvitation.Any(ai => !ai.IsCancelled) &&
                        u.AdminInvitation.Where(ai => !ai.IsCancelled).OrderBy(ai => ai.Id).First().LicenceId == licence.Id)
                        .ToList();

                    // Example for the admins query: a user with invitations 3 (cancelled, licence
                    // 1), 5 (licence 2) and 8 (licence 1) is listed under licence 2 only, because
                    // 5 is the lowest uncancelled id. The Any test drops users with no uncancelled
                    // invitation before First is reached.
                    return DataResponse(admins, licence.Id);
                }
                return ErrorResponse(error);
            }
            catch (Exception ex)
            { ErrorLogger.Log(ex, "AdminInvitation/FetchAdmins", userSender?.Id ?? 0); return ErrorResponse(ErrorStatuses.ServerError); }
        }
        [HttpPost]
        public IActionResult EditSet([FromBody] AdminInvitationEditList editModels, CyvitecSecurity security)
        {
            User userSender = null;
            try
            {
                // Only HasFullPermission is copied from each edit model, and the match is by
                // AdminInvitationId.
                if (CheckRequest(out var error, security, editModels, out userSender, PermissionLevel.FullPermission))
                {
                    Licence licence = userSender.GetAssociatedLicence();

                    foreach (var adminInvitEditModel in editModels.EditModels)
                    {
                        var inv = db.AdminInvitation.FirstOrDefault(ai => ai.Id == adminInvitEditModel.AdminInvitationId);
                        // The first unknown or foreign id ends the request before SaveChanges, so
                        // this call saves none of the edits made to earlier items in the batch.
                        if (inv == null || inv.LicenceId != licence.Id)
                            return ErrorResponse(ErrorStatuses.InvalidDataRequest);

                        inv.HasFullPermission = adminInvitEditModel.HasFullPermission;
                    }

                    // An empty EditModels list still reaches this point, saving nothing but
                    // returning OK and bumping the cache version; a null list throws in the
                    // foreach and ends as ServerError.
                    db.SaveChanges();
                    return OkResponse(licence.Id).Also(() => { Caches.Admins_IncVersion(licence.Id); });
                }
                return ErrorResponse(error);
            }
            catch (Exception ex)
            { ErrorLogger.Log(ex, "AdminInvitation/EditSet", userSender?.Id ?? 0); return ErrorResponse(ErrorStatuses.ServerError); }
        }
    }
}
