/*
 * Server-rendered pages for acting on an admin invitation identified by its public token.
 * RefuseInvitation marks the invitation cancelled. The GET Register shows the form unless the
 * invitation is unknown or already used, and passes the token through ViewData. The POST Register
 * rechecks both conditions and rejects a taken email. On a valid model it creates the user with a
 * unique token and key, then records the new user's id on the invitation. The controller creates
 * its own database context and disposes it.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using ObdaLin.Base;
using ObdaLin.Entities;
using ObdaLin.Entities.App;
using ObdaLin.Models;

namespace ObdaLin.Controllers
{
    public class UserController : Controller
    {
        private Cyvitec2Context db = new Cyvitec2Context();
        protected override void Dispose(bool disposing)
        {
            db.Dispose();
        }
        public IActionResult RefuseInvitation(string registerToken)
        {
            AdminInvitation inv = db.AdminInvitation.FirstOrDefault(ai => ai.PublicToken == registerToken);
            if (inv == null)
                return Content("Neplatný registrační token");
            inv.IsCancelled = true;
            db.SaveChanges();
            return Content("Pozvání k registraci bylo odmítnuto");
        }
        public IActionResult Register(string registerToken)
        {
            AdminInvitation inv = db.AdminInvitation.FirstOrDefault(ai => ai.PublicToken == registerToken);
            if (inv == null)
                return Content("Neplatný registrační token");
            if (inv.NewUserId != null)
                return Content("Na toto pozvání již registrace proběhla");
            ViewData["token"] = registerToken;
            return View();
        }

        [HttpPost]
        public IActionResult Register(CyvitecRegisterModel model)
        {
            AdminInvitation inv = db.AdminInvitation.FirstOrDefault(ai => ai.PublicToken == model.RegisterToken);
            if (inv == null)
                return Content("Neplatný registrační token");
            if (inv.NewUserId != null)
                return Content("Na toto pozvání již registrace proběhla");
            //uživatel s emailem pozvánky již existuje
            if (db.User.Any(us=>us.Email==model.Email))
            {
                ViewData["emailTaken"] = true;
                return View(model);
            }
            if (ModelState.IsValid)
            {
                User newUser = new User
                {
                    Email = model.Email,
                    Firstname = model.Firstname,
                    Lastname = model.Lastname,
                    PasswordHash = SecurityEx.GetPasswordHash(model.Password),
                };
                do { newUser.PublicToken = SecurityEx.GetRandomBase64String(); } while (db.User.Any(us => us.PublicToken == newUser.PublicToken));
                do { newUser.Shakey = SecurityEx.GetRandomShaHash(); } while (db.User.Any(us => us.Shakey.SequenceEqual(newUser.Shakey)));
                newUser.AdminInvitation.Add(inv);
                db.Add(newUser);
                db.SaveChanges(); //uložení nového uživatele
                // NewUserId is copied from newUser.Id after the first save, when the saved user's
                // Id is available; a non-null value makes both Register actions refuse the token.
                inv.NewUserId = newUser.Id;
                db.SaveChanges(); //uložení invitation s novým uživatelem
                return Content("Registrace OK");
            }
            return View(model);
        }
    }
}
