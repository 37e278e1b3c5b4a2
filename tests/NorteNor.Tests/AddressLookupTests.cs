/*
 * Saves one mail with Outlook reporting version 16 and again with version 11, then checks that
 * each To and CC recipient reaches the stored record as its SMTP address. A lookup file handed to
 * the Outlook object lists a user, a remote user and a list, and a bare name with no address
 * stands for a recipient that resolves to nothing.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Interop.Outlook;
using NorteNor.OutlookAPI;
using OutlookStandIn;
using Xunit;

namespace NorteNor.Tests
{
    /// <summary>
    /// Recipient SMTP addresses as the add-in saves them: Exchange entries through PropertyAccessor
    /// and the Exchange lookups, or on Outlook 2003 through MAPIRaw; unresolved ones.
    /// </summary>
    public class AddressLookupTests
    {
        [Theory]
        [InlineData("16.0.0.0")]
        [InlineData("11.0.0.0")]
        public void ExchangeUserRemoteUserAndList_AreSavedWithTheirSmtpAddresses_AnUnresolvedRecipientAsNotRetrieved(string version)
        {
            string directory = Path.GetTempFileName();
            // Each line holds a kind word, an SMTP address and a display name.
            File.WriteAllLines(directory, new[] { "user ann@corp.example Ann Lee", "remote eve@partner.example Eve Park", "list sales@corp.example Sales" });
            var outlook = new OutlookApplication(version, new[] { "Ann Lee=ann@acme.example" }, directory, null);
            var controller = new Controller(new OutlookHelper(outlook));
            string subject = Eml.Unique("Exchange " + version);
            MailItem mail = outlook.AddMail(Eml.Write(subject, to: "Ann Lee <ann@corp.example>, Eve Park <eve@partner.example>, nobody", cc: "Sales <sales@corp.example>"));

            using (new DialogDriver().LogIn().AddTo("P-100"))
            {
                Assert.True(controller.StartAddToTelretorWorkflow(new List<MailItem> { mail }));
            }

            // To keeps the recipients' order, joined by semicolons without spaces, and the
            // unresolved name takes the not-retrieved constant in its place.
            Assert.Equal("ann@corp.example;eve@partner.example;" + OutlookHelper.Constants.NotRetrievedEmailAddress, Service.Record(subject)["To"].InnerText);
            Assert.Equal("sales@corp.example", Service.Record(subject)["CC"].InnerText);
        }
    }
}
