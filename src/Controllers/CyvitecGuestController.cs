/*
 * Lets an authenticated user create, edit, fetch and search guest records, each tied to the
 * licence of that user. Every action first passes the security payload and a view of the request
 * body to CheckRequest, then works through db. Any exception is logged with ErrorLogger.Log and
 * answered with ServerError. Edit and FetchById only touch a guest whose CreatedUnderLicence
 * equals the caller's licence id, and otherwise answer InvalidDataRequest. The search splits the
 * pattern into name words and a year through AutoGetSearchPatternParts and returns at most 20
 * guests.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json;
using ObdaLin.Base;
using ObdaLin.Entities;
using ObdaLin.Utils;
using System.Text.RegularExpressions;


namespace ObdaLin.Controllers
{
    public class CyvitecGuestController : ObdaLinControllerBase
    {
        [HttpPost]
        public IActionResult Create([FromBody] Guest guest, CyvitecSecurity security)
        {            
            // Declared outside the try so the catch can log the user id; if CheckRequest throws
            // before assigning it, the log receives 0.
            User user = null;

            try
            {
                if (CheckRequest(out var errorStatus, security, guest, out user, PermissionLevel.StandardPermission))
                {
                    Licence userLicence = user.GetAssociatedLicence();
                    // The licence is set on the server, so any value the client sent is replaced
                    // and the new guest belongs to the caller's licence.
                    guest.CreatedUnderLicence = userLicence.Id;

                    db.Guest.Add(guest);
                    db.SaveChanges();

                    return DataResponse(guest, userLicence.Id);
                }

                return ErrorResponse(errorStatus);
            }
            catch (Exception err)
            {
                ErrorLogger.Log(err, "Guest/Create", user?.Id ?? 0);
                return ErrorResponse(ErrorStatuses.ServerError);
            }
        }


        [HttpPost]
        public IActionResult Edit([FromBody] Guest guest, CyvitecSecurity security)
        {         
            User user = null;

            try
            {
                if (CheckRequest(out var errorStatus, security, guest, out user, PermissionLevel.StandardPermission))
                {
                    Licence userLicence = user.GetAssociatedLicence();
                    var dbGuest = db.Guest.FirstOrDefault(g => g.Id == guest.Id);

                    // For an unknown id dbGuest is null, the comparison yields null and never
                    // matches, so a missing guest gets the same InvalidDataRequest as a guest of
                    // another licence.
                    if (dbGuest?.CreatedUnderLicence == userLicence.Id)
                    {
                        // The licence is reassigned before SetValues copies the posted values onto
                        // the tracked entity, so an edit cannot move a guest to another licence.
                        guest.CreatedUnderLicence = userLicence.Id;

                        db.Entry(dbGuest).CurrentValues.SetValues(guest);

                        db.SaveChanges();

                        return DataResponse(guest, userLicence.Id);
                    }

                    return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                }

                return ErrorResponse(errorStatus);
            }
            catch (Exception err)
            {
                ErrorLogger.Log(err, "Guest/Edit", user?.Id ?? 0);
                return ErrorResponse(ErrorStatuses.ServerError);
            }
        }


        public IActionResult FetchById([FromBody] int id, CyvitecSecurity security)
        {
            User user = null;

            try
            {
                // The id is wrapped in PseudoEntityHash because the body here is a bare int, not
                // an entity.
                if (CheckRequest(out var errorStatus, security, new PseudoEntityHash(id), out user, PermissionLevel.StandardPermission))
                {
                    Licence licence = user.GetAssociatedLicence();
                    var guest = db.Guest.FirstOrDefault(g => g.Id == id);
                    
                    if (guest?.CreatedUnderLicence == licence.Id)
                    {
                        return DataResponse(guest, licence.Id);
                    }

                    return ErrorResponse(ErrorStatuses.InvalidDataRequest);
                }

                return ErrorResponse(errorStatus);
            }
            catch (Exception err)
            {
                ErrorLogger.Log(err, "Guest/FetchById", user?.Id ?? 0);
                return ErrorResponse(ErrorStatuses.ServerError);
            }
        }


        [HttpPost]
        public IActionResult FetchGuestsBySearchPattern([FromBody] string searchPattern, CyvitecSecurity security)
        {
            // A null body becomes an empty string, which keeps Split from failing and selects the
            // unfiltered branch below.
            searchPattern = searchPattern ?? "";
            User user = null;

            try
            {
                if (CheckRequest(out var errorStatus, security, new PseudoEntityHash(searchPattern), out user, PermissionLevel.StandardPermission))
                {
                    Licence licence = user.GetAssociatedLicence();
                    var (firstname, lastname, birthYear) = AutoGetSearchPatternParts(searchPattern);
                    // A blank pattern lists the licence's guests by descending id. Otherwise a
                    // guest must contain the year in the text of BirthDate and any of the two name
                    // words in either name field. With no word free of digits, lastname is null
                    // and only the year filter applies. For example, "Novak Jan 1980" gives
                    // lastname Novak, year 1980, and firstname Jan if Jan is in TopNamesCZ.
                    var guests = !string.IsNullOrWhiteSpace(searchPattern) ?

                        db.Guest.Where(g => 
                            g.CreatedUnderLicence == licence.Id && 
                            (birthYear == null || g.BirthDate.ToString().Contains(birthYear.ToString())) &&
                            (lastname == null || g.Lastname.Contains(lastname) || g.Firstname.Contains(firstname) ||
                             g.Lastname.Contains(firstname) || g.Firstname.Contains(lastname))) :

                        db.Guest.Where(g => g.CreatedUnderLicence == licence.Id).OrderByDescending(g => g.Id);                    
                    
                    // Take(20) caps both branches at 20 rows.
                    return DataResponse(guests.Take(20).ToList(), licence.Id);
                }

                return ErrorResponse(errorStatus);
            }
            catch (Exception err)
            {
                ErrorLogger.Log(err, "Guest/FetchGuestsBySearchPattern", user?.Id ?? 0);
                return ErrorResponse(ErrorStatuses.ServerError);
            }
        }


        private (string,string,int?) AutoGetSearchPatternParts(string searchPattern)
        {
            string firstname = null;
            string lastname = null;
            int? birthYear = null;
            var searchParts = searchPattern.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            
            foreach (var part in searchParts)
            {
                // Any word containing a digit is treated as the year. A later numeric word
                // replaces an earlier one; a word that is no whole number is skipped.
                if (Regex.IsMatch(part, @"\d+"))
                    birthYear = int.TryParse(part, out int year) ? year : birthYear;
                else
                {
                    // A later word becomes firstname only if it is in TopNamesCZ; a later listed
                    // word replaces an earlier one. The first word without a digit is always the
                    // lastname, and any other word outside the list is dropped.
                    if (FavoriteLocalFirstnames.TopNamesCZ.Any(n => n == part) && lastname != null)
                        firstname = part;

                    if (lastname == null)
                        lastname = part;
                }
            }

            return (firstname, lastname, birthYear);
        }
    }
}
