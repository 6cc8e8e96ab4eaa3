// Stand-in for Exchange Web Services (Microsoft.Exchange.WebServices): the Exchange server is a
// mail host that is not reachable here. Only the members the client calls exist. Messages are
// kept in the ExchangeService object (its "mailbox"), so drafts can be saved, updated and bound
// again; autodiscover has no server to ask and fails.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    public enum AutodiscoverErrorCode { NoError = 0, InvalidUser = 2 }
}

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013 }

    [Flags]
    public enum TraceFlags : long { None = 0, All = long.MaxValue }

    public enum IdFormat { EwsLegacyId, EwsId, EntryId, HexEntryId, StoreId, OwaId }

    public enum ConflictResolutionMode { NeverOverwrite, AutoResolve, AlwaysOverwrite }

    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public abstract class ExchangeCredentials
    {
    }

    public class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(string username, string password)
        {
            Credentials = new NetworkCredential(username, password);
        }

        public ICredentials Credentials { get; }
    }

    public class ServiceLocalException : Exception
    {
        public ServiceLocalException(string message) : base(message) { }
    }

    public class ExchangeService
    {
        internal readonly Dictionary<string, Item> Mailbox = new Dictionary<string, Item>();

        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
            RequestedServerVersion = requestedServerVersion;
        }

        public ExchangeVersion RequestedServerVersion { get; }
        public ExchangeCredentials Credentials { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public bool TraceEnabled { get; set; }
        public TraceFlags TraceFlags { get; set; }
        public Uri Url { get; set; }

        /// <summary>There is no autodiscover service to ask: the address cannot be resolved.</summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            throw new ServiceLocalException($"Autodiscover für {emailAddress} nicht möglich: kein Exchange-Server erreichbar.");
        }

        /// <summary>Ids are the same in every format here; the id is returned in the asked format.</summary>
        public AlternateIdBase ConvertId(AlternateIdBase id, IdFormat destinationFormat)
        {
            var alt = (AlternateId)id;
            return new AlternateId(destinationFormat, alt.UniqueId, alt.Mailbox);
        }
    }

    public abstract class AlternateIdBase
    {
        public IdFormat Format { get; set; }
    }

    public class AlternateId : AlternateIdBase
    {
        public AlternateId(IdFormat format, string id, string mailbox)
        {
            Format = format;
            UniqueId = id;
            Mailbox = mailbox;
        }

        public string UniqueId { get; set; }
        public string Mailbox { get; set; }
    }

    public class ItemId
    {
        public ItemId(string uniqueId) { UniqueId = uniqueId; }
        public string UniqueId { get; }
        public override string ToString() => UniqueId;
    }

    public class PropertyDefinitionBase
    {
        internal PropertyDefinitionBase(string name) { Name = name; }
        public string Name { get; }
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinitionBase Id = new PropertyDefinitionBase("Id");
        public static readonly PropertyDefinitionBase WebClientReadFormQueryString = new PropertyDefinitionBase("WebClientReadFormQueryString");
        public static readonly PropertyDefinitionBase WebClientEditFormQueryString = new PropertyDefinitionBase("WebClientEditFormQueryString");
    }

    public class PropertySet : List<PropertyDefinitionBase>
    {
    }

    public class EmailAddress
    {
        public EmailAddress(string smtpAddress) { Address = smtpAddress; }
        public string Address { get; set; }
        public override string ToString() => Address;
    }

    public class EmailAddressCollection : List<EmailAddress>
    {
        public EmailAddress Add(string smtpAddress)
        {
            var address = new EmailAddress(smtpAddress);
            Add(address);
            return address;
        }
    }

    public class MessageBody
    {
        public MessageBody(string text) { Text = text; }
        public string Text { get; set; }
        public static implicit operator MessageBody(string textBody) => new MessageBody(textBody);
        public override string ToString() => Text;
    }

    public class Attachment
    {
        public string Name { get; set; }
        public byte[] Content { get; set; }
        public string FileName { get; set; }
    }

    public class AttachmentCollection : List<Attachment>
    {
        public Attachment AddFileAttachment(string name, byte[] content)
        {
            var a = new Attachment { Name = name, Content = content };
            Add(a);
            return a;
        }

        public Attachment AddFileAttachment(string name, string fileName)
        {
            var a = new Attachment { Name = name, FileName = fileName };
            Add(a);
            return a;
        }
    }

    public class Item
    {
        protected Item(ExchangeService service) { Service = service; }

        public ExchangeService Service { get; }
        public ItemId Id { get; private set; }
        public string Subject { get; set; }
        public MessageBody Body { get; set; }
        public AttachmentCollection Attachments { get; } = new AttachmentCollection();

        /// <summary>Relative OWA query for editing this item.</summary>
        public string WebClientEditFormQueryString => Id == null ? null : "?ItemID=" + Uri.EscapeDataString(Id.UniqueId) + "&exvsurl=1&viewmodel=ReadMessageItem";
        public string WebClientReadFormQueryString => WebClientEditFormQueryString;

        public void Save()
        {
            if (Service == null)
                throw new ServiceLocalException("Kein ExchangeService.");
            if (Id == null)
                Id = new ItemId(Guid.NewGuid().ToString("N"));
            Service.Mailbox[Id.UniqueId] = this;
        }

        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            if (Id == null || !Service.Mailbox.ContainsKey(Id.UniqueId))
                throw new ServiceLocalException("Das Element wurde noch nicht gespeichert.");
            Service.Mailbox[Id.UniqueId] = this;
        }

        public static Item Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            if (!service.Mailbox.TryGetValue(id.UniqueId, out var item))
                throw new ServiceLocalException("Element nicht gefunden: " + id);
            return item;
        }
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service) { }

        public EmailAddress From { get; set; }
        public EmailAddressCollection ToRecipients { get; } = new EmailAddressCollection();
    }
}
