// Stand-in for the Outlook interop assembly (Microsoft.Office.Interop.Outlook): Outlook is a
// host program that is not installed here. Only the members the client calls exist; the client
// creates Outlook only through its ProgID, so where no Outlook is registered none of this runs.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }

    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }

    public enum OlDefaultFolders { olFolderInbox = 6, olFolderDrafts = 16 }

    public enum OlFolderDisplayMode { olFolderDisplayNormal = 0 }

    public enum OlAttachmentType { olByValue = 1 }

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    public interface Application
    {
        NameSpace Session { get; }
        Explorers Explorers { get; }
        NameSpace GetNamespace(string Type);
        object CreateItem(OlItemType ItemType);
    }

    public interface NameSpace
    {
        Accounts Accounts { get; }
        Recipient CurrentUser { get; }
        void Logon(object Profile, object Password, object ShowDialog, object NewSession);
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
    }

    public interface MAPIFolder
    {
        Items Items { get; }
    }

    public interface Items : IEnumerable
    {
        event ItemsEvents_ItemAddEventHandler ItemAdd;
    }

    public interface Explorers
    {
        int Count { get; }
        Explorer Add(object Folder, OlFolderDisplayMode DisplayMode);
    }

    public interface Explorer
    {
        void Display();
    }

    public interface Accounts : IEnumerable
    {
    }

    public interface Account
    {
        string SmtpAddress { get; }
    }

    public interface Recipient
    {
        string Address { get; }
        AddressEntry AddressEntry { get; }
    }

    public interface AddressEntry
    {
        ExchangeUser GetExchangeUser();
    }

    public interface ExchangeUser
    {
        string PrimarySmtpAddress { get; }
    }

    public interface Attachments
    {
        int Count { get; }
        Attachment Add(object Source, object Type, object Position, object DisplayName);
    }

    public interface Attachment
    {
        string DisplayName { get; }
    }

    public interface MailItem
    {
        string To { get; set; }
        string Subject { get; set; }
        OlBodyFormat BodyFormat { get; set; }
        string HTMLBody { get; set; }
        Account SendUsingAccount { get; set; }
        Attachments Attachments { get; }
        void Save();
        void Display(object Modal);
    }
}
