/*
 * Holds one e-mail record in three forms. It is filled from an Outlook MailItem (FromMailItem),
 * written to an XmlDocument rooted at CWEmailInbound (ToXml), or rebuilt from such a document
 * (FromXml). The private fields carry all state, and the properties are plain pass-throughs over
 * them. Whether the record has an Id decides which identity elements ToXml writes. FromMailItem
 * also wraps each Outlook attachment in an Attach held in Attachments. Those wrappers still hold
 * live COM objects, which the caller releases through Attach.ReleaseCom.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;
using NorteNor.TelretorApi;
using NorteNor.Helpers;
using NorteNor.OutlookAPI;
using Microsoft.Office.Interop.Outlook;

namespace NorteNor.Bo
{
    public class Mail
    {
        protected static readonly ILog Log = LogHelper.GetLog();

        /// <summary>
        /// Element names shared by ToXml and FromXml; changing one here changes both what is
        /// written and what is read back.
        /// </summary>
        public static class Constants
        {
            public const string RecordStateDraft = "Draft";
            public const string RecordStateActive = "Active";

            public const string CWEmailInbound = "CWEmailInbound";
            public static class Fields
            {
                public const string Guid = "Guid";
                public const string ProjectGuid = "ProjectGuid";
                public const string Number = "Number";
                public const string RecordState = "RecordState";
                public const string Subject = "Subject";
                public const string Date = "Date";
                public const string To = "To";
                public const string From = "From";
                public const string CC = "CC";
                public const string Message = "Message";
                public const string Notes = "Notes";
                public const string ExpectedFileCount = "ExpectedFileCount";
                public const string FileCount = "FileCount";
            }
        }

        #region Ctor

        /// <summary>
        /// Starts with empty Guids and strings, the Active state, DateTime.MinValue and zero
        /// counts. FromMailItem and FromXml build on this and overwrite the fields they read.
        /// </summary>
        public Mail()
            : this(Guid.Empty, string.Empty, Guid.Empty, Constants.RecordStateActive, DateTime.MinValue, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, 0, 0)
        {
        }

        public Mail(Guid id, string number, Guid projectId, string recordState, DateTime emailReceiveOrSendDate, string subject, string body,
            string from, string to, string cc, string userNote, int expectedFileCount, int actualFileCount)
        {
            _id = id;
            _number = number;
            _projectId = projectId;
            _recordState = recordState;
            _emailReceiveOrSendDate = emailReceiveOrSendDate;
            _subject = subject;
            _body = body;
            _from = from;
            _to = to;
            _cc = cc;
            _note = userNote;
            _expectedFileCount = expectedFileCount;
            _actualFileCount = actualFileCount;
            // Attachments is never null after construction; only FromMailItem adds entries to it.
            Attachments = new List<Attach>();
        }

        #endregion

        #region Fields
        private Guid _id;
        private string _number;
        private Guid _projectId;
        private string _recordState;
        private DateTime _emailReceiveOrSendDate;
        private string _subject;
        private string _to;
        private string _cc;
        private string _from;
        private string _body;
        private string _note;
        private int _expectedFileCount;
        private int _actualFileCount;
        public List<Attach> Attachments;
        #endregion

        #region Properties

        public Guid Id { get { return _id; } set { _id = value; } }

        public string Number { get { return _number; } set { _number = value; } }

        public Guid ProjectId { get { return _projectId; } set { _projectId = value; } }

        public string RecordState { get { return _recordState; } set { _recordState = value; } }

        public DateTime EmailReceiveOrSendDate { get { return _emailReceiveOrSendDate; } set { _emailReceiveOrSendDate = value; } }

        public string Subject { get { return _subject; } set { _subject = value; } }

        public string To { get { return _to; } set { _to = value; } }

        public string Cc { get { return _cc; } set { _cc = value; } }

        public string From { get { return _from; } set { _from = value; } }

        public string Body { get { return _body; } set { _body = value; } }

        public string Note { get { return _note; } set { _note = value; } }

        public int ExpectedFileCount { get { return _expectedFileCount; } set { _expectedFileCount = value; } }

        public int ActualFileCount { get { return _actualFileCount; } set { _actualFileCount = value; } }

        #endregion

        #region Public methods

        /// <summary>
        /// Streams the elements in a fixed order into memory, then parses them back as a document.
        /// Guid, Number and FileCount are written only when _id is not Guid.Empty. Notes is written
        /// only when it has non-whitespace text. Every other element is always present, even when
        /// empty. For example, a new Mail() yields a root whose first child is ProjectGuid holding
        /// the all-zero Guid text.
        /// </summary>
        public XmlDocument ToXml()
        {
            var result = new XmlDocument();
            using (var memStream = new MemoryStream())
            {
                using (var xw = new XmlTextWriter(memStream, Encoding.UTF8))
                {
                    // No WriteStartDocument call is made, so the buffer holds only the root
                    // element and no XML declaration.
                    xw.WriteStartElement(Constants.CWEmailInbound);

                    if (_id != Guid.Empty)
                    {
                        xw.WriteStartElement(Constants.Fields.Guid);
                        xw.WriteString(XmlConvert.ToString(_id));
                        xw.WriteEndElement();

                        xw.WriteStartElement(Constants.Fields.Number);
                        xw.WriteString(_number);
                        xw.WriteEndElement();

                        xw.WriteStartElement(Constants.Fields.FileCount);
                        xw.WriteString(XmlConvert.ToString(_actualFileCount));
                        xw.WriteEndElement();
                    }

                    xw.WriteStartElement(Constants.Fields.ProjectGuid);
                    xw.WriteString(XmlConvert.ToString(_projectId));
                    xw.WriteEndElement();

                    xw.WriteStartElement(Constants.Fields.RecordState);
                    xw.WriteValue(_recordState);
                    xw.WriteEndElement();

                    xw.WriteStartElement(Constants.Fields.Subject);
                    xw.WriteString(_subject);
                    xw.WriteEndElement();

                    xw.WriteStartElement(Constants.Fields.Date);
                    // Utc mode writes the value as UTC with a trailing Z. FromMailItem already
                    // stores a UTC value, so for those records the time is written unchanged.
                    xw.WriteString(XmlConvert.ToString(_emailReceiveOrSendDate, XmlDateTimeSerializationMode.Utc));
                    xw.WriteEndElement();

                    xw.WriteStartElement(Constants.Fields.To);
                    xw.WriteString(_to);
                    xw.WriteEndElement();

                    xw.WriteStartElement(Constants.Fields.From);
                    xw.WriteString(_from);
                    xw.WriteEndElement();

                    xw.WriteStartElement(Constants.Fields.CC);
                    xw.WriteString(_cc);
                    xw.WriteEndElement();

                    xw.WriteStartElement(Constants.Fields.Message);
                    xw.WriteString(_body);
                    xw.WriteEndElement();

                    if (!string.IsNullOrWhiteSpace(_note))
                    {
                        xw.WriteStartElement(Constants.Fields.Notes);
                        xw.WriteString(_note);
                        xw.WriteEndElement();
                    }

                    xw.WriteStartElement(Constants.Fields.ExpectedFileCount);
                    xw.WriteString(XmlConvert.ToString(_expectedFileCount));
                    xw.WriteEndElement();

                    xw.WriteEndElement();
                    // The writer must be flushed into memStream and the stream rewound before
                    // Load. Without Seek(0), Load would start reading at the end of the data.
                    xw.Flush();

                    memStream.Flush();
                    memStream.Seek(0, SeekOrigin.Begin);

                    // Load runs inside the using blocks because disposing the XmlTextWriter also
                    // closes memStream, after which the bytes could not be read.
                    result.Load(memStream);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads fields from the MailItem through COM in a fixed sequence: date, subject, body,
        /// sender, recipients, then attachments. RecordState is set to Active and ActualFileCount
        /// stays 0.
        /// </summary>
        public static Mail FromMailItem(MailItem mailItem)
        {
            Log.Info("Entering public static Mail FromMailItem(MailItem mailItem)");
            var result = new Mail();

            Log.Info("retieving recieved/sent date");
            if (mailItem.Sent)
            {
                Log.Info("mailItem.Sent == True");
                Log.InfoFormat("mailItem.SentOn = {0}", mailItem.SentOn);
            }
            else
            {
                Log.Info("mailItem.Sent == False");
                Log.InfoFormat("mailItem.ReceivedTime; = {0}", mailItem.ReceivedTime);
            }


            // Sent items take SentOn and received items take ReceivedTime. The value is then
            // converted to UTC so that ToXml writes a consistent instant.
            result._emailReceiveOrSendDate = mailItem.Sent ? mailItem.SentOn : mailItem.ReceivedTime;
            result._emailReceiveOrSendDate = result._emailReceiveOrSendDate.ToUniversalTime();

            Log.Info("retieving subject");
            result._subject = mailItem.Subject ?? string.Empty;

            Log.Info("retieving body");
            result._body = mailItem.Body ?? string.Empty;

            if (OutlookHelper.Instance.IsNotOutlook2003)
            {
                Log.Info("retieving 'from' field");
                // Uses SenderEmailAddress when present; otherwise it uses the SMTP address of the
                // sending account, or an empty string when no account is set.
                result._from = !string.IsNullOrEmpty(mailItem.SenderEmailAddress) ?
                    mailItem.SenderEmailAddress :
                    (mailItem.SendUsingAccount != null ? mailItem.SendUsingAccount.SmtpAddress : string.Empty);
            }
            else
            {
                Log.Info("retieving 'from' field (outlook 2003)");
                Log.InfoFormat("mailItem.SenderEmailAddress = {0}", mailItem.SenderEmailAddress);
                Log.InfoFormat("Controller.SenderEmailAddressOutlook2003 = {0}", Controller.SenderEmailAddressOutlook2003);
                // On the other branch the fallback comes from
                // Controller.SenderEmailAddressOutlook2003 instead of the sending account.
                result._from = !string.IsNullOrEmpty(mailItem.SenderEmailAddress)
                                   ? mailItem.SenderEmailAddress
                                   : Controller.SenderEmailAddressOutlook2003;
            }

            Log.Info("retieving mailItem.To");
            // To and Cc set here are replaced by FillToCcBccFields below, which rebuilds both from
            // the Recipients collection.
            result._to = mailItem.To ?? string.Empty;

            Log.Info("retieving mailItem.CC");
            result._cc = mailItem.CC ?? string.Empty;

            Log.Info("calling FillToCcBccFields(result, mailItem);");
            FillToCcBccFields(result, mailItem);

            Log.Info("retieving mailItem.Attachments.Count");
            // Counted before iteration, so ExpectedFileCount reflects Outlook's count even if a
            // wrapper later fails to be created.
            result._expectedFileCount = mailItem.Attachments.Count;
            result._recordState = Constants.RecordStateActive;


            Log.Info("start interating through attachments.");
            // The collection is kept in a local so that this exact runtime wrapper can be released
            // after the loop. The individual attachments are not released here; they stay alive
            // inside the Attach objects.
            Attachments attachments = mailItem.Attachments;
            foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in attachments)
            {
                Log.InfoFormat("attachment.FileName = {0}", attachment.FileName);
                Log.Info("calling result.Attachments.Add(new Attach(attachment));");
                result.Attachments.Add(new Attach(attachment));
            }

            Log.Info("Marshal.ReleaseComObject(attachments);");
            Marshal.ReleaseComObject(attachments);

            Log.Info("GC.Collect();GC.WaitForPendingFinalizers();GC.Collect();");
            // Collect, wait for finalizers, then collect again. The second pass reclaims objects
            // whose finalizers ran during the wait, including unreferenced COM wrappers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();


            Log.Info("Leaving public static Mail FromMailItem(MailItem mailItem)");
            return result;
        }

        /// <summary>
        /// doc must not be null. String fields that come back null become empty strings. Guid,
        /// DateTime and int fields take whatever XmlHelper.GetValue returns.
        /// </summary>
        public static Mail FromXml(XmlDocument doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            var result = new Mail();

            // The path is relative to the document node, so it matches only a root element named
            // CWEmailInbound.
            XmlNode node = doc.SelectSingleNode(Constants.CWEmailInbound);
            result._id = XmlHelper.GetValue<Guid>(node, Constants.Fields.Guid);
            result._number = XmlHelper.GetValue<string>(node, Constants.Fields.Number) ?? string.Empty;
            result._projectId = XmlHelper.GetValue<Guid>(node, Constants.Fields.ProjectGuid);
            result._recordState = XmlHelper.GetValue<string>(node, Constants.Fields.RecordState) ?? string.Empty;
            result._subject = XmlHelper.GetValue<string>(node, Constants.Fields.Subject) ?? string.Empty;
            result._emailReceiveOrSendDate = XmlHelper.GetValue<DateTime>(node, Constants.Fields.Date);
            result._to = XmlHelper.GetValue<string>(node, Constants.Fields.To) ?? string.Empty;
            result._from = XmlHelper.GetValue<string>(node, Constants.Fields.From) ?? string.Empty;
            result._cc = XmlHelper.GetValue<string>(node, Constants.Fields.CC) ?? string.Empty;
            result._body = XmlHelper.GetValue<string>(node, Constants.Fields.Message) ?? string.Empty;
            // A missing Notes element becomes an empty string, so a later ToXml on this object
            // omits Notes again.
            result._note = XmlHelper.GetValue<string>(node, Constants.Fields.Notes) ?? string.Empty;
            result._expectedFileCount = XmlHelper.GetValue<int>(node, Constants.Fields.ExpectedFileCount);
            result._actualFileCount = XmlHelper.GetValue<int>(node, Constants.Fields.FileCount);

            return result;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Logs on to the MAPI namespace with an empty profile and password, no dialog and no new
        /// session, then rebuilds To and Cc from the recipients. For sent items it also replaces
        /// From with the address of the first recipient on the item returned by mailItem.Reply().
        /// </summary>
        private static void FillToCcBccFields(Mail mailToFill, MailItem mailItem)
        {
            Log.Info("Entering private static void FillToCcBccFields(Mail mailToFill, MailItem mailItem)");
            Log.Info("Application application = mailItem.Application;");
            Microsoft.Office.Interop.Outlook.Application application = mailItem.Application;
            Log.Info("NameSpace nameSpace = application.GetNamespace(OutlookHelper.Constants.MapiNamespaceName);");
            NameSpace nameSpace = application.GetNamespace(OutlookHelper.Constants.MapiNamespaceName);
            Log.Info("nameSpace.Logon(string.Empty, string.Empty, false, false);");
            nameSpace.Logon(string.Empty, string.Empty, false, false);
            var sbTo = new StringBuilder();
            var sbCc = new StringBuilder();
            Log.Info("IterateRecipients(mailItem, sbTo, sbCc);");
            IterateRecipients(mailItem, sbTo, sbCc);
            Log.Info("mailToFill.To = sbTo.ToString();");
            mailToFill.To = sbTo.ToString();
            Log.Info("mailToFill.Cc = sbCc.ToString();");
            mailToFill.Cc = sbCc.ToString();

            if (mailItem.Sent)
            {
                try
                {
                    Log.Info("MailItem reply = mailItem.Reply();");
                    MailItem reply = mailItem.Reply();
                    Log.Info("Recipient recipient = reply.Recipients[1];");
                    // Outlook collections are 1-based, so index 1 is the first recipient. If the
                    // reply has none, the exception is caught below and the earlier From value
                    // stays.
                    Recipient recipient = reply.Recipients[1];
                    Log.Info("mailToFill.From = OutlookHelper.GetRecipientAddress(recipient);");
                    mailToFill.From = OutlookHelper.GetRecipientAddress(recipient);
                    Log.InfoFormat("mailToFill.From = {0}", mailToFill.From);
                }
                catch (System.Exception ex)
                {
                    // Any failure in the reply path is only logged; the method still completes
                    // with To and Cc already set.
                    Log.InfoFormat("exception {0}", ex.ToString());
                }
            }
            Log.Info("Leaving private static void FillToCcBccFields(Mail mailToFill, MailItem mailItem)");
        }

        /// <summary>
        /// Appends each olTo address to sbTo and each olCC address to sbCc, each followed by a
        /// semicolon; other recipient types such as BCC are skipped. It then trims the final
        /// semicolon from each builder. For example, To recipients a and b give "a;b;", which
        /// becomes "a;b".
        /// </summary>
        private static void IterateRecipients(MailItem mailItem, StringBuilder sbTo, StringBuilder sbCc)
        {
            Log.Info("Entering private static void IterateRecipients(MailItem mailItem, StringBuilder sbTo, StringBuilder sbCc)");
            Recipients recips = mailItem.Recipients;
            Log.InfoFormat("start iterating recipients. Count = {0}", recips.Count);
            foreach (Recipient recipient in recips)
            {
                Log.Info("string address = OutlookHelper.GetRecipientAddress(recipient);");
                string address = OutlookHelper.GetRecipientAddress(recipient);
                if (recipient.Type == (int)OlMailRecipientType.olTo)
                {
                    Log.Info("recipient.Type == 1");
                    sbTo.Append(address);
                    sbTo.Append(";");
                }
                else if (recipient.Type == (int)OlMailRecipientType.olCC)
                {
                    Log.Info("recipient.Type == 2");
                    sbCc.Append(address);
                    sbCc.Append(";");
                }
            }
            // The check keeps Remove from being called on an empty builder, where Length - 1 would
            // be -1 and throw.
            if (sbTo.ToString().Contains(";"))
            {
                sbTo.Remove(sbTo.Length - 1, 1);
            }
            if (sbCc.ToString().Contains(";"))
            {
                sbCc.Remove(sbCc.Length - 1, 1);
            }
        } 
        #endregion
    }
}
