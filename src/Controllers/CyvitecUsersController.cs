/*
 * JSON endpoints for the app's own account flow. Register checks the password confirmation and
 * email uniqueness. It then creates a user with a freshly generated unique public token and key
 * and a licence running 365 days from now, saves the user, and answers with the user's app view
 * and licence id. Login loads the user with the licence, invitation and house-permission data,
 * compares password digests and answers the same way. Any exception is logged under the action's
 * route and returns a bare 500.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ObdaLin.Base;
using ObdaLin.Entities;
using ObdaLin.Entities.App;
using ObdaLin.Models;
using ObdaLin.Utils;
using static ObdaLin.Base.ErrorStatuses;

namespace ObdaLin.Controllers
{
    public class CyvitecUsersController : ObdaLinControllerBase
    {
        [HttpPost]
        public IActionResult Register([FromBody] CyvitecRegisterModel model)
        {
            try
            {
                if (model.Password == model.PasswordConf)
                {
                    User newUser = new User();
                    newUser.PasswordHash = SecurityEx.GetPasswordHash(model.Password);
                    newUser.Email = model.Email;
                    if (db.User.Any(us => us.Email == model.Email))
                        return ErrorResponse(Register_EmailTaken);
                    newUser.Firstname = model.Firstname;
                    newUser.Lastname = model.Lastname;
                    //vygenerování unikátního hashkey a tokenu
                    do { newUser.PublicToken = SecurityEx.GetRandomBase64String(); } while (db.User.Any(us => us.PublicToken == newUser.PublicToken));
                    // Each loop draws a new value until no stored user holds it, so every user's
                    // public token and key stay unique, as checked by a database query.
                    do { newUser.Shakey = SecurityEx.GetRandomShaHash(); } while (db.User.Any(us => us.Shakey.SequenceEqual(newUser.Shakey)));
                    //nastavení roční licence k začátku užívání
                    DateTime now = DateTime.Now;
                    newUser.Licence = new Licence
                    {
                        BoughtDate = now,
                        ExpireDate = now.AddDays(365)
                    };
                    db.User.Add(newUser);
                    db.SaveChanges();
                    return DataResponse(newUser.VersionForApp(), newUser.GetAssociatedLicence().Id);
                }
                else
                    return ErrorResponse(Register_PasswordsNotMatching);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex, "CyvitecUsers/Register");
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }


        [HttpPost]
        public IActionResult Login([FromBody] CyvitecLoginModel model)
        {
            try
            {
                User user = db.User.Include(u => u.Licence).Include(u => u.AdminInvitation).ThenInclude(ai => ai.Licence).Include(u => u.AdminPermissionForHouse).FirstOrDefault(us => us.Email == model.Email);
                if (user == null) //uživatel nenalezen
                    return ErrorResponse(Login_Failed);
                // This recomputes the same digest as SecurityEx.GetPasswordHash, Base64 of SHA-256
                // over the UTF-8 bytes, so the stored and entered passwords compare as plain
                // strings.
                if (Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(model.Password))) == user.PasswordHash)
                {
                    return DataResponse(user.VersionForApp(), user.GetAssociatedLicence().Id);
                }
                else //neshoduje se hash
                {
                    // An unknown email and a wrong password both return Login_Failed, so the
                    // response doesn't show which check failed.
                    return ErrorResponse(Login_Failed);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex, "CyvitecUsers/Login");
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }
    }
}
