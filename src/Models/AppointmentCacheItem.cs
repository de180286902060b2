/*
 * Takes a snapshot of an Outlook appointment's scheduling fields as plain properties, each read
 * once in the constructor. The meeting id comes from an extension method. The organizer's SMTP
 * address is resolved through the session's address book, falling back to the add-in's own
 * address.
 */
using MinoVan.AddIns.Outlook.Helpers;
using MinoVan.AddIns.Outlook.Properties;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Linq;

namespace MinoVan.AddIns.Outlook.Models
{
    public class AppointmentCacheItem
    {
        public AppointmentCacheItem(AppointmentItem appointment)
        {
            OrganizerEmail = getOrganizerEmail(appointment);
            EntryId = appointment.EntryID;
            End = appointment.End;
            EndUTC = appointment.EndUTC;
            EndInEndTimeZone = appointment.EndInEndTimeZone;
            Location = appointment.Location;
            Optionalattendees = appointment.OptionalAttendees;
            Requiredattendees = appointment.RequiredAttendees;
            Resources = appointment.Resources;
            Start = appointment.Start;
            StartUTC = appointment.StartUTC;
            StartInStartTimeZone = appointment.StartInStartTimeZone;
            Subject = appointment.Subject;
            MeetingId = appointment.GetMeetingIdPropertyValue();
            IsRecurring = appointment.IsRecurring;
        }

        public string OrganizerEmail { get; set; }
        public string EntryId { get; set; }
        public DateTime End { get; set; }
        public DateTime EndUTC { get; set; }
        public DateTime EndInEndTimeZone { get; set; }
        public string Location { get; set; }
        public string Optionalattendees { get; set; }
        public string Requiredattendees { get; set; }
        public string Resources { get; set; }
        public DateTime Start { get; set; }
        public DateTime StartUTC { get; set; }
        public DateTime StartInStartTimeZone { get; set; }
        public string Subject { get; set; }
        public bool IsRecurring { get; set; }
        public string MeetingId { get; set; }

        /// <summary>
        /// Reads a binary entry id from a MAPI property, converts it to a string and looks up the
        /// address entry in the current session to get the Exchange user's primary SMTP address. A
        /// null appointment, a missing property, a null Exchange user or any other exception all
        /// fall back to returnGlobalEmail.
        /// </summary>
        private string getOrganizerEmail(AppointmentItem appt)
        {
            try
            {
                if (appt == null) throw new ArgumentNullException();

                string url = "http://schemas.microsoft.com/mapi/proptag/0x00410102";
                string entryID = appt.PropertyAccessor.BinaryToString(appt.PropertyAccessor.GetProperty(url));

                AddressEntry sender = Globals.ThisAddIn.Application.Session.GetAddressEntryFromID(entryID);

                if (sender != null)
                {
                    return sender.GetExchangeUser().PrimarySmtpAddress;
                }
                else
                {
                    return returnGlobalEmail();
                }
            }
            catch
            {
                return returnGlobalEmail();
            }
        }

        /// <summary>
        /// Uses the add-in's own email address only if it contains an @; anything else becomes an
        /// empty string.
        /// </summary>
        private string returnGlobalEmail()
        {
            string gEmail = Globals.ThisAddIn.EmailAddress;

            if (!gEmail.Contains('@'))
            {
                gEmail = "";
            }

            return gEmail;
        }
    }
}
