/*
 * Checks plain model behaviour: how JsonWrapper turns an exception into error fields, that the
 * environment setter is seen by the next read, and how AppointmentCacheItem picks its organizer
 * address. The snapshot test starts the add-in first, so the organizer lookup has an address book
 * and current user to work from.
 */
using MinoVan.AddIns.Outlook.Configuration;
using MinoVan.AddIns.Outlook.Models;
using Microsoft.Office.Interop.Outlook;
using System;
using Xunit;

namespace MinoVan.AddIns.Outlook.Tests
{
    public class ModelTests
    {
        [Fact]
        public void JsonWrapper_MarksOnlyFriendlyExceptions_AndTakesDisplayFlagsFromItsArguments()
        {
            // The wrapper's own showStackTrace argument wins over the one given to the
            // FriendlyException.
            var friendly = new JsonWrapper<bool>(new FriendlyException("Meeting is locked", showStackTrace: true), showStackTrace: false, hideCloseButton: true);
            var other = new JsonWrapper<bool>(new InvalidOperationException("Boom"));

            Assert.False(friendly.Success);
            Assert.True(friendly.FriendlyError);
            // Only the friendly exception gets error code 1000; the plain one gets 0 and, with no
            // flags passed, shows its stack trace.
            Assert.Equal(1000, friendly.ErrorCode);
            Assert.Equal("Meeting is locked", friendly.ErrorMessage);
            Assert.False(friendly.ShowStackTrace);
            Assert.True(friendly.HideCloseButton);

            Assert.False(other.Success);
            Assert.False(other.FriendlyError);
            Assert.Equal(0, other.ErrorCode);
            Assert.Equal("Boom", other.ErrorMessage);
            Assert.True(other.ShowStackTrace);
        }

        [Fact]
        public void SetEnvironment_IsWhatTheNextReadSees()
        {
            LocalState.SetEnvironment(LocalState.EnvironmentType.Acceptance);
            Assert.Equal(LocalState.EnvironmentType.Acceptance, LocalState.CurrentEnvironmentType);

            LocalState.SetEnvironment(LocalState.EnvironmentType.Local);
            Assert.Equal(LocalState.EnvironmentType.Local, LocalState.CurrentEnvironmentType);
            // The Local environment's API host is the same address that the diagnostic mail and
            // redirect URLs show in the other tests.
            Assert.Equal("http://localhost:5080", LocalState.CurrentEnvironment.ApiHostName);
        }

        [Fact]
        public void Snapshot_TakesOrganizerFromExchangeEntry_ElseTheAddInsOwnAddress()
        {
            AddIn.Start(AddIn.ExchangeUser);
            // The organizer ID resolves to the Exchange entry in the address book, and that
            // entry's primary SMTP address becomes the organizer.
            var exchange = new AppointmentCacheItem(new AppointmentItem { EntryID = "AP1", Subject = "Planning", OrganizerEntryID = new byte[] { 0x00, 0xAA, 0x01 }, MeetingId = "0f8fad5b-d9cb-469f-a165-70867728950e" });
            var none = new AppointmentCacheItem(new AppointmentItem { EntryID = "AP2" });

            Assert.Equal("dana@northwind.example", exchange.OrganizerEmail);
            Assert.Equal("Planning", exchange.Subject);
            Assert.Equal("0f8fad5b-d9cb-469f-a165-70867728950e", exchange.MeetingId);
            // The current user's Exchange address has no '@', so the fallback is empty.
            Assert.Equal("", none.OrganizerEmail);
            // A meeting ID that was never set stays null rather than becoming empty.
            Assert.Null(none.MeetingId);

            // An SMTP organizer has no Exchange user, so the add-in's own address stands in.
            AddIn.Start(new AddressBookEntry { EntryID = "00BB02", Type = "SMTP", Name = "Sam", Address = "sam@contoso.example" });
            // The second start replaces the current user, so this item falls back to the SMTP
            // entry's address.
            var smtp = new AppointmentCacheItem(new AppointmentItem { EntryID = "AP3", OrganizerEntryID = new byte[] { 0x00, 0xBB, 0x02 } });
            Assert.Equal("sam@contoso.example", smtp.OrganizerEmail);
        }
    }
}
