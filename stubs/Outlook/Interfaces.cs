// Part of the stand-in for Outlook's interop assembly: the interfaces of the objects that the add-in
// calls. NameSpace, Accounts, Account and MailItem are COM interfaces, their members in slot order;
// the others are implemented by managed classes.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("6c1e9a52-3f0b-4d7e-9a41-0e8d2b7c5f10"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface NameSpace
    {
        Accounts Accounts { get; }

        Recipient CurrentUser { get; }

        AddressEntry GetAddressEntryFromID(string ID);
    }

    [ComImport, Guid("6c1e9a52-3f0b-4d7e-9a41-0e8d2b7c5f11"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Accounts
    {
        int Count { get; }

        Account this[int Index] { get; }
    }

    [ComImport, Guid("6c1e9a52-3f0b-4d7e-9a41-0e8d2b7c5f12"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Account
    {
        string SmtpAddress { get; }
    }

    [ComImport, Guid("6c1e9a52-3f0b-4d7e-9a41-0e8d2b7c5f13"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface MailItem
    {
        string Subject { set; }

        string To { set; }

        string Body { set; }

        Attachments Attachments { get; }

        void Send();
    }

    public interface Attachments
    {
        void Add(object Source, object Type, object Position, object DisplayName);
    }

    public interface Recipient
    {
        string Name { get; }

        string Address { get; }

        AddressEntry AddressEntry { get; }
    }

    public interface AddressEntry
    {
        string Type { get; }

        string Address { get; }

        ExchangeUser GetExchangeUser();
    }

    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlAttachmentType
    {
        olByValue = 1
    }
}
