/*
 * Authenticates API requests by finding the sender from its public token, checking an HMAC-SHA256
 * request hash, then permission level and licence expiry, and builds JSON success and error
 * replies. CheckRequest drives the checks and loads the user through GetUserSender from the shared
 * db context, which lives and is disposed with the controller. Actions call CheckRequest first and
 * answer a failure with ErrorResponse, passing the returned status.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using ObdaLin.Utils;
using System.Text;
using System.Security.Cryptography;
using ObdaLin.Entities;
using ObdaLin.Responses;
using ObdaLin.Base;
using Microsoft.EntityFrameworkCore;
using System.Data.SqlClient;

namespace ObdaLin.Controllers
{
      
    public abstract class ObdaLinControllerBase : Controller
    {
        protected override void Dispose(bool disposing) {
            // Releases the context made by the db field initializer, so each controller instance
            // owns one context.
            db.Dispose();
        }

        /// <summary>
        /// Checks run in fixed order and stop at the first failure, whose status is returned in
        /// errorApiCode; userSender keeps the looked-up user even when a later check fails.
        /// </summary>
        protected bool CheckRequest(out ErrorStatuses errorApiCode, CyvitecSecurity security, IApiEntity entity, out User userSender, PermissionLevel requiredPermissionLevel = PermissionLevel.StandardPermission)
        {

            userSender = GetUserSender(security);
            
            if (userSender == null)
            {
                errorApiCode = ErrorStatuses.UserNotFound;
                return false;
            }

            byte[] computedHash = null;
            // Without an entity the signed text is the public token followed by today's server
            // date as dd.MM.yyyy, so a hash holds for one calendar day only; token abc on the
            // fifth of March gives abc05.03 and the four-digit year.
            if(entity == null)
            {
                StringBuilder keyBuilder = new StringBuilder();
                keyBuilder.Append(userSender.PublicToken);
                keyBuilder.Append(DateTime.Today.ToString("dd.MM.yyyy"));


                using (var hmac = new HMACSHA256(userSender.Shakey))
                {
                    computedHash = hmac.ComputeHash(Encoding.UTF8.GetBytes(keyBuilder.ToString()));
                }
            }
            else
            {
                // With an entity, the entity builds the hash from the user's key and the token
                // sent in the request.
                computedHash = entity.GetEntityHash(userSender.Shakey, security.UserPublicToken);
            }

            // Compared as Base64 text after trimming whitespace from the sent hash.
            if (Convert.ToBase64String(computedHash) != security.RequestHash.Trim())
            {
                errorApiCode = ErrorStatuses.WrongRequestHash;
                return false;
            }

            switch (requiredPermissionLevel)
            {
                // LicenceOwner needs an exact match; the other cases compare levels by enum order.
                case PermissionLevel.LicenceOwner:
                    if (userSender.GetPermissionLevel() != PermissionLevel.LicenceOwner)
                    {
                        errorApiCode = ErrorStatuses.OperationNotAllowed;
                        return false;
                    }   
                    break;
                case PermissionLevel.FullPermission:
                    if (userSender.GetPermissionLevel() < PermissionLevel.FullPermission)
                    {
                        // Below the required level, the user's first admin invitation that is not
                        // cancelled decides, else the first one.
                        var ai = userSender.AdminInvitation.OrderBy(a => a.IsCancelled).First();
                        if (ai.IsCancelled)
                        {
                            errorApiCode = ErrorStatuses.AdminPermissionCancelled;
                            return false;
                        }

                        if (!ai.HasFullPermission)
                        {
                            errorApiCode = ErrorStatuses.OperationNotAllowed;
                            return false;
                        }
                    }
                    break;
                case PermissionLevel.StandardPermission:
                    if (userSender.GetPermissionLevel() < PermissionLevel.StandardPermission)
                    {
                        // Takes the first invitation in loaded order, without the not-cancelled
                        // preference used above; First throws when the collection is empty.
                        var ai = userSender.AdminInvitation.First();
                        if (ai.IsCancelled)
                        {
                            errorApiCode = ErrorStatuses.AdminPermissionCancelled;
                            return false;
                        }
                    }
                    break;
            }


            var senderLicence = userSender.GetAssociatedLicence();
            // A licence still passes on its expire date itself, since only dates before today
            // fail.
            if (senderLicence.ExpireDate < DateTime.Today)
            {
                errorApiCode = ErrorStatuses.LicenceExpired;
                return false;
            }

            errorApiCode = ErrorStatuses.None;
            return true;

        }

        protected JsonResult ErrorResponse(ErrorStatuses status) {
            // Every error status goes out as HTTP 500; the status in the body tells which check
            // failed.
            Response.StatusCode = StatusCodes.Status500InternalServerError;
            return Json(new ErrorResponse(status));
        }

        protected JsonResult OkResponse(int licenceId) {
            return Json(new DataResponse<object>(null, licenceId));
        }
        protected JsonResult DataResponse<TData>(TData data, int licenceId) {
            return Json(new DataResponse<TData>(data, licenceId));
        }

        private User GetUserSender(CyvitecSecurity security)
        {

            // A null token returns null without a query; otherwise licence and invitation data
            // load eagerly so CheckRequest can read AdminInvitation directly.
            return (security.UserPublicToken == null) ? null :
                db.User
                .Include(us => us.Licence)
                .Include(us => us.AdminInvitation).ThenInclude(ai => ai.Licence)
                .Include(us => us.AdminPermissionForHouse)
                .FirstOrDefault(us => us.PublicToken == security.UserPublicToken);
        }

        protected Cyvitec2Context db = new Cyvitec2Context();
    }
}
