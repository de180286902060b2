// Stand-in for Outlook (Microsoft.Office.Interop.Outlook), which can't run here: the host application
// that the add-in is loaded into, with its profile accounts, current user, address book and
// appointments read from a mailbox file, and the mail that the add-in sends kept in its sent items.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application
    {
        private readonly Mailbox mailbox;

        public Application(Mailbox mailbox)
        {
            this.mailbox = mailbox;
        }

        public List<Mail> SentItems { get; } = new List<Mail>();

        public NameSpace Session
        {
            get
            {
                return (NameSpace)ComObject.Create(
                    new ComObject.GetPointerSlot(this.GetAccounts),
                    new ComObject.GetPointerSlot(this.GetCurrentUser),
                    new ComObject.LookupSlot(this.GetAddressEntryFromID));
            }
        }

        /// <summary>
        /// ItemType is ignored: every call makes a mail item, whereas Outlook creates an item of
        /// the requested type.
        /// </summary>
        public object CreateItem(OlItemType ItemType)
        {
            var mail = new Mail();

            return ComObject.Create(
                new ComObject.SetPointerSlot((IntPtr self, IntPtr value) => { mail.Subject = Marshal.PtrToStringBSTR(value); return 0; }),
                new ComObject.SetPointerSlot((IntPtr self, IntPtr value) => { mail.To = Marshal.PtrToStringBSTR(value); return 0; }),
                new ComObject.SetPointerSlot((IntPtr self, IntPtr value) => { mail.Body = Marshal.PtrToStringBSTR(value); return 0; }),
                new ComObject.GetPointerSlot((IntPtr self, out IntPtr value) => { value = ComObject.For<Attachments>(mail); return 0; }),
                new ComObject.CallSlot(self => { this.Send(mail); return 0; }));
        }

        /// <summary>
        /// Sending only adds the mail to SentItems and prints it to the console. Outlook, by
        /// contrast, hands the mail to its transport for delivery.
        /// </summary>
        private void Send(Mail mail)
        {
            this.SentItems.Add(mail);
            Console.WriteLine($"Outlook: sent to {mail.To}: {mail.Subject}\n{mail.Body}");
            mail.Files.ForEach(file => Console.WriteLine("Outlook: attached " + file));
        }

        private int GetAccounts(IntPtr self, out IntPtr value)
        {
            value = ComObject.Build(
                new ComObject.GetIntSlot((IntPtr me, out int count) => { count = this.mailbox.Accounts.Count; return 0; }),
                new ComObject.GetItemSlot(this.GetAccount));
            return 0;
        }

        private int GetAccount(IntPtr self, int index, out IntPtr value)
        {
            value = IntPtr.Zero;

            // Outlook's collections are 1-based.
            if (index < 1 || index > this.mailbox.Accounts.Count)
            {
                return unchecked((int)0x80070057);
            }

            var address = this.mailbox.Accounts[index - 1];
            value = ComObject.Build(
                new ComObject.GetPointerSlot((IntPtr me, out IntPtr smtpAddress) => { smtpAddress = Marshal.StringToBSTR(address); return 0; }));
            return 0;
        }

        private int GetCurrentUser(IntPtr self, out IntPtr value)
        {
            value = ComObject.For<Recipient>(this.mailbox.CurrentUser);
            return 0;
        }

        private int GetAddressEntryFromID(IntPtr self, IntPtr id, out IntPtr value)
        {
            var entryId = Marshal.PtrToStringBSTR(id);

            value = ComObject.For<AddressEntry>(this.mailbox.AddressBook.FirstOrDefault(entry => string.Equals(entry.EntryID, entryId, StringComparison.OrdinalIgnoreCase)));
            return 0;
        }
    }

    /// <summary>
    /// The stand-in's state, as read from a mailbox file.
    /// </summary>
    public class Mailbox
    {
        public AddressBookEntry CurrentUser { get; set; }

        [XmlArrayItem("Account")]
        public List<string> Accounts { get; set; } = new List<string>();

        [XmlArrayItem("Entry")]
        public List<AddressBookEntry> AddressBook { get; set; } = new List<AddressBookEntry>();

        [XmlArrayItem("Appointment")]
        public List<AppointmentItem> Appointments { get; set; } = new List<AppointmentItem>();

        public static Mailbox Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (Mailbox)new XmlSerializer(typeof(Mailbox)).Deserialize(stream);
            }
        }
    }

    public class AddressBookEntry : AddressEntry, Recipient
    {
        [XmlAttribute]
        public string EntryID { get; set; }

        /// <summary>
        /// "EX" for an Exchange user, "SMTP" for an internet address.
        /// </summary>
        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Address { get; set; }

        [XmlAttribute]
        public string PrimarySmtpAddress { get; set; }

        AddressEntry Recipient.AddressEntry => this;

        public ExchangeUser GetExchangeUser()
        {
            return this.Type == "EX" ? new ExchangeUser { Name = this.Name, PrimarySmtpAddress = this.PrimarySmtpAddress } : null;
        }
    }

    public class ExchangeUser
    {
        public string Name { get; internal set; }

        public string PrimarySmtpAddress { get; internal set; }
    }

    public class Mail : Attachments
    {
        public string Subject { get; internal set; }

        public string To { get; internal set; }

        public string Body { get; internal set; }

        public List<string> Files { get; } = new List<string>();

        /// <summary>
        /// Only Source is kept, as a path string. Type, Position and DisplayName are ignored and
        /// the file is not read, whereas Outlook attaches the file's contents.
        /// </summary>
        void Attachments.Add(object Source, object Type, object Position, object DisplayName)
        {
            this.Files.Add((string)Source);
        }
    }

    public class AppointmentItem
    {
        [XmlAttribute]
        public string EntryID { get; set; }

        [XmlAttribute]
        public string Subject { get; set; }

        [XmlAttribute]
        public string Location { get; set; }

        [XmlAttribute]
        public DateTime Start { get; set; }

        [XmlAttribute]
        public DateTime End { get; set; }

        public DateTime StartUTC => this.Start.ToUniversalTime();

        public DateTime EndUTC => this.End.ToUniversalTime();

        /// <summary>
        /// Read from the mailbox file separately from Start, so the two need not agree. Outlook
        /// derives both from the same start time.
        /// </summary>
        [XmlAttribute]
        public DateTime StartInStartTimeZone { get; set; }

        [XmlAttribute]
        public DateTime EndInEndTimeZone { get; set; }

        [XmlAttribute]
        public string RequiredAttendees { get; set; }

        [XmlAttribute]
        public string OptionalAttendees { get; set; }

        [XmlAttribute]
        public string Resources { get; set; }

        [XmlAttribute]
        public bool IsRecurring { get; set; }

        /// <summary>
        /// The organizer's address book entry id, read as the binary property PR_SENT_REPRESENTING_ENTRYID.
        /// </summary>
        [XmlAttribute(DataType = "hexBinary")]
        public byte[] OrganizerEntryID { get; set; }

        /// <summary>
        /// The named property MeetingId, which the web application stores on the appointment.
        /// </summary>
        [XmlAttribute]
        public string MeetingId { get; set; }

        public PropertyAccessor PropertyAccessor => new PropertyAccessor(this);
    }

    public class PropertyAccessor
    {
        private const string OrganizerEntryIdProperty = "http://schemas.microsoft.com/mapi/proptag/0x00410102";

        private const string MeetingIdProperty = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/MeetingId";

        private readonly AppointmentItem item;

        internal PropertyAccessor(AppointmentItem item)
        {
            this.item = item;
        }

        /// <summary>
        /// Only the organizer entry id and MeetingId are known here. Any other schema name throws
        /// as a missing property would, whereas Outlook reads any property the item has.
        /// </summary>
        public object GetProperty(string SchemaName)
        {
            object value = SchemaName == OrganizerEntryIdProperty ? (object)this.item.OrganizerEntryID
                : SchemaName == MeetingIdProperty ? this.item.MeetingId : null;

            if (value == null)
            {
                throw new COMException($"The property \"{SchemaName}\" is unknown or cannot be found.", unchecked((int)0x8004010F));
            }

            return value;
        }

        public string BinaryToString(object Value)
        {
            return BitConverter.ToString((byte[])Value).Replace("-", "");
        }
    }
}
