using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ObdaLin.Base;
using ObdaLin.Entities;
using ObdaLin.Utils;

namespace ObdaLin.Controllers
{
    public class ObdaLinController : Controller
    {
        /// <summary>
        /// Disposes the context created per controller instance; the base Dispose is not called
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            db.Dispose();
        }

        protected Cyvitec2Context db = new Cyvitec2Context();

        /// <summary>
        /// Compute request hash and compares it to Base64 request hash from CyvitecSecurity.RequestHash. 
        /// </summary>
        /// <param name="errorHttpCode">Sets error http code based on what errors has been detected. </param>
        /// <param name="security">CyvitecSecurity object with base64 hash.</param>
        /// <param name="entity">Entity object that will be used for computing.</param>
        /// <param name="userSender">Request sender. </param>
        /// <param name="requiredPermissionLevel">Required signed-in user's permission to perform an action. Set PermissionLevel.Nothing for skipping all checks. Also can be used for validating if token belogns to the user. </param>
        /// <returns>Returns true if request has passed all code, time and permission tests.</returns>
        protected bool CheckIfAuthorized(out int errorHttpCode, CyvitecSecurity security, IApiEntity entity, out User userSender, PermissionLevel requiredPermissionLevel)
        {
            // An unknown or missing public token gives null, which fails with 401 before any hash
            // work.
            userSender = GetUserSender(security);

            if (userSender == null)
            {
                errorHttpCode = StatusCodes.Status401Unauthorized;
                return false;
            }

            byte[] requestBytes = null;
            // Without an entity the signature covers the public token plus today's date, so it is
            // valid only for one local calendar day, e.g. token followed by "05.03.2024".
            if (entity == null)     //If entity is null hash current date
            {
                StringBuilder str = new StringBuilder();
                str.Append(userSender.PublicToken);
                str.Append(DateTime.Today.ToString("dd.MM.yyyy"));

                requestBytes = HMACSHA256.HashData(userSender.Shakey, Encoding.UTF8.GetBytes(str.ToString()));
            }
            else
            {
                requestBytes = entity.GetEntityHash(userSender.Shakey, security.UserPublicToken);
            }

            // The hash is compared as Base64 text, so the client must send exactly this encoding;
            // an empty token always fails even if the hash matched.
            if(string.IsNullOrEmpty(security.UserPublicToken) || Convert.ToBase64String(requestBytes) != security.RequestHash)
            {
                errorHttpCode = StatusCodes.Status401Unauthorized;
                return false;
            }

            switch (requiredPermissionLevel)
            {
                case PermissionLevel.LicenceOwner:
                    if (userSender.GetPermissionLevel() != PermissionLevel.LicenceOwner)
                    {
                        errorHttpCode = (int)ApiHttpErrors.OperationNotAllowed;
                        return false;
                    }
                    break;
                case PermissionLevel.FullPermission:
                    // Users below the required level pass only through their first admin
                    // invitation that is not cancelled, else the first one; First throws if the
                    // user has none.
                    if(userSender.GetPermissionLevel() < PermissionLevel.FullPermission)
                    {
                        AdminInvitation invitation = userSender.AdminInvitation.OrderBy(ai => ai.IsCancelled).First();

                        //Check if permission has been cancelled
                        if(invitation.IsCancelled)
                        {
                            errorHttpCode = (int)ApiHttpErrors.AdminPermissionCancelled;
                            return false;
                        }

                        //Check if permission level is less than full permission
                        if(!invitation.HasFullPermission)
                        {
                            errorHttpCode = (int)ApiHttpErrors.OperationNotAllowed;
                            return false;
                        }
                    }
                    break;
                case PermissionLevel.StandardPermission:
                    // Standard permission needs only an invitation that is not cancelled, with no
                    // check on full permission.
                    if(userSender.GetPermissionLevel() < PermissionLevel.StandardPermission)
                    {
                        AdminInvitation invitation = userSender.AdminInvitation.First();

                        if(invitation.IsCancelled)
                        {
                            errorHttpCode = (int)ApiHttpErrors.AdminPermissionCancelled;
                            return false;
                        }
                    }
                    break;
            }

            //Check if licence is expired
            if(userSender.GetAssociatedLicence().ExpireDate < DateTime.Today)
            {
                errorHttpCode = (int)ApiHttpErrors.LicenceExpired;
                return false;
            }

            errorHttpCode = StatusCodes.Status200OK;
            return true;
        }

        /// <summary>
        /// Lets actions return the application codes from ApiHttpErrors as status results.
        /// </summary>
        protected StatusCodeResult StatusCode(ApiHttpErrors error) => StatusCode((int)error);

        /// <summary>
        /// Performs one query based on PublicToken to get entire User Hierarchy
        /// </summary>
        /// <param name="security">Public licence and user tokens</param>
        private User GetUserSender(CyvitecSecurity security)
        {
            // One query loads the licence, the invitations with their licences and the house
            // permissions that the later checks read.
            return db.User
                .Include(us => us.Licence)
                .Include(us => us.AdminInvitation).ThenInclude(ai => ai.Licence)
                .Include(us => us.AdminPermissionForHouse)
                .FirstOrDefault(us => us.PublicToken == security.UserPublicToken);
        }
    }
}
