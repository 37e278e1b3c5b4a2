// Stands in for Outlook: mails from .eml files, their recipients and attachments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using MimeKit;
using Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    /// <summary>A mail: a draft when read with "X-Unsent: 1", else sent or received.</summary>
    internal sealed class OutlookMail : MailItem
    {
        private static int _sentCount;
        private readonly OutlookApplication _app;
        private readonly OutlookRecipients _recipients = new OutlookRecipients();
        private readonly List<OutlookAttachment> _attachments = new List<OutlookAttachment>();
        private string _fromName = string.Empty;
        private string _fromAddress = string.Empty;
        private DateTime _date = DateTime.Now;

        private OutlookMail(OutlookApplication app) { _app = app; }

        internal static OutlookMail Load(OutlookApplication app, string emlPath)
        {
            MimeMessage message = MimeMessage.Load(emlPath);
            MailboxAddress from = message.From.Mailboxes.FirstOrDefault();
            var mail = new OutlookMail(app)
            {
                Sent = message.Headers["X-Unsent"]?.Trim() != "1",
                Subject = message.Subject ?? string.Empty,
                Body = message.TextBody ?? string.Empty,
                _fromName = from?.Name ?? string.Empty,
                _fromAddress = from?.Address ?? string.Empty,
            };
            if (message.Date != DateTimeOffset.MinValue)
            {
                mail._date = message.Date.LocalDateTime;
            }
            foreach (Header header in message.Headers)
            {
                int type = Array.IndexOf(new[] { HeaderId.To, HeaderId.Cc, HeaderId.Bcc }, header.Id) + 1; // olTo, olCC, olBCC
                if (type > 0)
                {
                    mail.AddRecipients(header.Value, (OlMailRecipientType)type);
                }
            }
            foreach (MimePart part in message.Attachments.OfType<MimePart>())
            {
                var bytes = new MemoryStream();
                part.Content.DecodeTo(bytes);
                mail._attachments.Add(new OutlookAttachment(part.FileName ?? "attachment", bytes.ToArray()));
            }
            return mail;
        }

        public Application Application => _app;
        public Attachments Attachments => ComWrapper.Wrap<Attachments>(new OutlookAttachments(_attachments));
        public string Body { get; private set; }
        public string CC => _recipients.Names(OlMailRecipientType.olCC);
        public Inspector GetInspector => Inspector != null && !Inspector.Closed ? Inspector : (Inspector = new OutlookInspector(_app, this));
        public DateTime ReceivedTime => _date;
        public Recipients Recipients => _recipients;
        public string SenderEmailAddress => Sent ? _fromAddress : string.Empty;
        public Account SendUsingAccount { get; set; }
        public bool Sent { get; private set; }
        public DateTime SentOn => Sent ? _date : new DateTime(4501, 1, 1);
        public string Subject { get; private set; }
        public string To => _recipients.Names(OlMailRecipientType.olTo);

        public MailItem Reply()
        {
            // Only the subject and the sender carry over here, and the body starts empty, unlike
            // Outlook, whose reply body quotes the original message.
            var reply = new OutlookMail(_app) { Subject = "RE: " + Subject, Body = string.Empty };
            if (_fromName.Length + _fromAddress.Length > 0)
            {
                reply._recipients.Add(new OutlookRecipient(_app, _fromName, _fromAddress, OlMailRecipientType.olTo));
            }
            return reply;
        }

        /// <summary>
        /// This does nothing in the stub, whereas Outlook's Save stores the item in its folder,
        /// such as Drafts for an unsent mail.
        /// </summary>
        public void Save() { }

        /// <summary>Writes the mail as .eml into the outbox, From the sending account.</summary>
        public void Send()
        {
            var account = SendUsingAccount as OutlookAccount ?? (_app.IsOutlook2003 ? PickedAccount : null) ?? _app.Accounts.FirstOrDefault()
                ?? throw new InvalidOperationException("There is no account to send from.");
            var message = new MimeMessage { Subject = Subject, Date = DateTimeOffset.Now };
            message.From.Add(new MailboxAddress(account.Name, account.SmtpAddress));
            foreach (OutlookRecipient recipient in _recipients)
            {
                var list = recipient.Type == 1 ? message.To : recipient.Type == 2 ? message.Cc : message.Bcc;
                list.Add(new MailboxAddress(recipient.Name, recipient.SmtpAddress));
            }
            var body = new BodyBuilder { TextBody = Body };
            _attachments.ForEach(a => body.Attachments.Add(a.FileName, a.Bytes));
            message.Body = body.ToMessageBody();
            Directory.CreateDirectory(_app.OutboxFolder);
            message.WriteTo(Path.Combine(_app.OutboxFolder, string.Format("{0:yyyyMMdd-HHmmss}-{1}.eml", DateTime.Now, ++_sentCount)));

            // The mail stays in the explorer's list, now marked sent from the account; in Outlook,
            // a sent mail leaves its folder for the Outbox and then Sent Items.
            _fromName = account.Name;
            _fromAddress = account.SmtpAddress;
            _date = message.Date.LocalDateTime;
            Sent = true;
            _app.MailChanged();
            OpenInspector?.CloseWindow();
        }

        internal OutlookInspector Inspector { get; set; }
        internal OutlookInspector OpenInspector => Inspector?.IsOpen == true ? Inspector : null;
        internal OutlookAccount PickedAccount { get; set; }
        internal string From => _fromName.Length > 0 ? _fromName + " <" + _fromAddress + ">" : _fromAddress;
        internal IEnumerable<string> AttachmentNames => _attachments.Select(a => a.FileName);

        // One by one, as MimeKit drops what it can't parse (such as "Bob" <>), which is kept by name, unresolved.
        private void AddRecipients(string value, OlMailRecipientType type)
        {
            foreach (Match address in Regex.Matches(value, "(?:\"[^\"]*\"|<[^>]*>|:[^;]*;|[^,\"<:])+"))
            {
                InternetAddressList parsed;
                if (InternetAddressList.TryParse(address.Value, out parsed))
                {
                    parsed.Mailboxes.ToList().ForEach(m => _recipients.Add(new OutlookRecipient(_app, m.Name, m.Address.Trim('"'), type)));
                }
                else if (address.Value.Trim().Length > 0)
                {
                    _recipients.Add(new OutlookRecipient(_app, Regex.Replace(address.Value, "<[^>]*>", string.Empty).Trim().Trim('"'), string.Empty, type));
                }
            }
        }
    }

    /// <summary>A mail's recipients in header order, 1-based.</summary>
    internal sealed class OutlookRecipients : List<OutlookRecipient>, Recipients
    {
        /// <summary>
        /// Only a number is accepted here, and a name throws an invalid cast, while Outlook's
        /// Recipients can also find an item by name.
        /// </summary>
        Recipient Recipients.this[object Index] => this.ElementAtOrDefault((int)Index - 1) ?? throw new COMException("Array index out of bounds.");

        internal string Names(OlMailRecipientType type) =>
            string.Join("; ", this.Where(r => r.Type == (int)type).Select(r => r.Name.Length > 0 ? r.Name : r.SmtpAddress));
    }

    /// <summary>A recipient, resolved when its address has an '@'.</summary>
    internal sealed class OutlookRecipient : Recipient
    {
        private readonly OutlookAddressEntry _entry;

        public OutlookRecipient(OutlookApplication app, string name, string address, OlMailRecipientType type)
        {
            Name = name ?? string.Empty;
            SmtpAddress = address != null && address.Contains("@") ? address : string.Empty;
            Type = (int)type;
            _entry = app.GetEntry(Name, SmtpAddress);
        }

        public string Address => _entry.Address;
        public AddressEntry AddressEntry => _entry;
        public string EntryID => _entry.ID;
        public PropertyAccessor PropertyAccessor => _entry;
        public bool Resolved => SmtpAddress.Length > 0;
        public int Type { get; }
        /// <summary>
        /// This looks nothing up and only reports whether the address held an '@', unlike Outlook,
        /// which resolves the name against the address book.
        /// </summary>
        public bool Resolve() => Resolved;
        internal string Name { get; }
        internal string SmtpAddress { get; }
    }

    /// <summary>Wraps a managed object in a runtime-callable wrapper, for Marshal.ReleaseComObject.</summary>
    internal static class ComWrapper
    {
        [ComImport, Guid("6E3F1A5C-9B0D-4C55-8E6A-2D7F0B1C3A49")]
        private class ComObject { }

        public static T Wrap<T>(object managed)
        {
            IntPtr unknown = Marshal.GetIUnknownForObject(managed);
            var wrapper = (T)Marshal.GetTypedObjectForIUnknown(unknown, typeof(ComObject));
            Marshal.Release(unknown);
            return wrapper;
        }
    }

    /// <summary>A mail's attachments, each enumerated as a new COM wrapper.</summary>
    [ComVisible(true)]
    public sealed class OutlookAttachments : Attachments
    {
        private readonly List<OutlookAttachment> _attachments;

        internal OutlookAttachments(List<OutlookAttachment> attachments) { _attachments = attachments.ToList(); }

        public int Count => _attachments.Count;
        public IEnumerator GetEnumerator() => _attachments.Select(a => ComWrapper.Wrap<Attachment>(new OutlookAttachment(a.FileName, a.Bytes))).GetEnumerator();
    }

    /// <summary>An attachment: its file name and decoded bytes.</summary>
    [ComVisible(true)]
    public sealed class OutlookAttachment : Attachment
    {
        internal OutlookAttachment(string fileName, byte[] bytes) { FileName = fileName; Bytes = bytes; }

        public string FileName { get; }
        internal byte[] Bytes { get; }
        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, Bytes);
    }
}
