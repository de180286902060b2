// Stand-in for Outlook's part as the add-in's host: makes the Outlook stand-in from a mailbox file,
// creates the add-in with it and starts it, then delivers one command as Outlook would deliver a
// ribbon click or an item event, prints what came back and shuts the add-in down.
using MinoVan.AddIns.Outlook;
using MinoVan.AddIns.Outlook.Forms;
using MinoVan.AddIns.Outlook.Helpers;
using MinoVan.AddIns.Outlook.Models;
using Microsoft.Office.Interop.Outlook;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace OutlookHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: OutlookHost.exe <mailbox file> about | create <startUtc> <endUtc> | open <entryId> | update <meetingId> <entryId>"
                    + " | convert <entryId> [organizer] [occurrenceDate] | snapshot <entryId> | check <meetingId>"
                    + " | update-meeting <meetingId> <entryId> | cancel-meeting <meetingId> <entryId>");
                return 2;
            }

            var mailbox = Mailbox.Load(args[0]);
            var application = new Application(mailbox);
            var addIn = new ThisAddIn(application);
            // Startup is called directly here, and Shutdown in the finally block. In Outlook, the
            // runtime raises these as the add-in's Startup and Shutdown events.
            addIn.ThisAddIn_Startup(application, EventArgs.Empty);

            try
            {
                Run(mailbox, args[1], args.Skip(2).ToArray());
                return 0;
            }
            catch (Win32Exception ex)
            {
                // Mono hands no URL to a browser; the URL is in the add-in's log at Debug.
                Console.WriteLine("Process.Start failed: " + ex.Message);
                return 0;
            }
            finally
            {
                addIn.ThisAddIn_Shutdown(application, EventArgs.Empty);
            }
        }

        private static void Run(Mailbox mailbox, string command, string[] args)
        {
            switch (command)
            {
                case "about":
                    new AboutPopup().ShowDialog();
                    break;
                case "create":
                    Redirect.ToWebApplicationCreate(ParseUtc(args[0]), ParseUtc(args[1]));
                    break;
                case "open":
                    Redirect.ToWebApplicationOpen(args[0]);
                    break;
                case "update":
                    Redirect.ToWebApplicationUpdate(args[0], args[1]);
                    break;
                case "convert":
                    Redirect.ToWebApplicationConvert(args[0], args.ElementAtOrDefault(1), args.Length > 2 ? DateTime.Parse(args[2], CultureInfo.InvariantCulture) : (DateTime?)null);
                    break;
                case "snapshot":
                    var snapshot = new AppointmentCacheItem(mailbox.Appointments.First(item => item.EntryID == args[0]));
                    foreach (var property in typeof(AppointmentCacheItem).GetProperties())
                    {
                        Console.WriteLine($"{property.Name}: {property.GetValue(snapshot)}");
                    }
                    break;
                case "check":
                    Console.WriteLine(Redirect.ToWebApiCheckExchangeVersion(args[0]).Result);
                    break;
                case "update-meeting":
                    var update = Redirect.ToWebApiUpdateMeeting(args[0], args[1]).Result;
                    Console.WriteLine($"Success: {update.Success}\nContent: {update.Content}");
                    break;
                case "cancel-meeting":
                    var cancel = Redirect.ToWebApiCancelMeeting(args[0], args[1]).Result;
                    Console.WriteLine($"Success: {cancel.Success}\nContent: {cancel.Content}");
                    break;
                default:
                    throw new ArgumentException("Unknown command: " + command);
            }
        }

        private static DateTime ParseUtc(string value)
        {
            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
