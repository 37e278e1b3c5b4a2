/*
 * Drives the add-in the way Outlook loads it: each test builds a test Outlook, calls Connect's
 * startup hooks and presses the buttons Connect placed on a command bar named NorteNor in the
 * explorer or an inspector. Dialogs opened by a press are answered by a DialogDriver whose steps
 * are queued beforehand. Results are read from the service's stored records, the outbox folder or
 * the registry.
 */
using System;
using System.IO;
using System.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using NorteNor.Bo;
using NorteNor.Forms;
using OutlookStandIn;
using Xunit;

namespace NorteNor.Tests
{
    /// <summary>
    /// The add-in as Outlook starts it, through Connect and the buttons it puts on the stand-in
    /// Outlook's explorer and inspectors.
    /// </summary>
    public class ConnectTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// outbox folder path for the mails the add-in sends.
        /// </summary>
        private readonly string _outbox = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Connect _connect = new Connect();
        private OutlookApplication _outlook;

        [Fact]
        public void StartAndShutdown_AddAndRemoveTheBarAndItsButtons()
        {
            CommandBars bars = Start().ActiveExplorer().CommandBars;

            Assert.Equal(new[] { "Add to Telretor", "Settings", "About" }, bars["NorteNor"].Controls.Cast<CommandBarControl>().Select(c => c.Caption));

            // OnBeginShutdown takes an empty custom array, and looking the bar up afterwards
            // throws, which shows the bar was removed.
            Array custom = new object[0];
            _connect.OnBeginShutdown(ref custom);
            Assert.ThrowsAny<Exception>(() => bars["NorteNor"]);
        }

        [Fact]
        public void ADraftsInspector_GetsSendAndAdd_AndLosesItsBarOnClose()
        {
            Inspector inspector = Start().OpenInspector(_outlook.AddMail(Eml.Write("Draft", draft: true)));
            CommandBars bars = inspector.CommandBars;

            // A draft's inspector gets only the send-and-add button, unlike the explorer, which
            // gets three.
            Assert.Equal("Send and Add to Telretor", bars["NorteNor"].Controls.Cast<CommandBarControl>().Single().Caption);

            _outlook.CloseInspector(inspector);
            Assert.ThrowsAny<Exception>(() => bars["NorteNor"]);
        }

        [Fact]
        public void AddToTelretor_FromTheExplorerSelection_AndFromAnInspector()
        {
            string selected = Eml.Unique("Selected"), opened = Eml.Unique("Opened");
            Start().Select(_outlook.AddMail(Eml.Write(selected)));
            Inspector inspector = _outlook.OpenInspector(_outlook.AddMail(Eml.Write(opened)));

            // Each press runs the workflow on its own and asks for a login again, so the driver
            // queues a login and a project for each press, and a Pending of zero shows that both
            // were used.
            using (var driver = new DialogDriver().LogIn().AddTo("P-100").LogIn().AddTo("P-200"))
            {
                Press(_outlook.ActiveExplorer().CommandBars, "Add to Telretor");
                Press(inspector.CommandBars, "Add to Telretor");
                Assert.Equal(0, driver.Pending);
            }
            _outlook.CloseInspector(inspector);

            Assert.Equal(ControllerTests.ProjectId("P-100"), Service.Record(selected)["ProjectGuid"].InnerText);
            Assert.Equal("Active", Service.Record(opened)["RecordState"].InnerText);
        }

        [Theory]
        [InlineData("16.0.0.0")]
        [InlineData("11.0.0.0")]
        public void SendAndAdd_SavesTheDraftFromItsAccount_ThenSendsIt(string version)
        {
            string subject = Eml.Unique("Send " + version);
            Inspector inspector = Start(version).OpenInspector(_outlook.AddMail(Eml.Write(subject, draft: true)));

            using (var driver = new DialogDriver().LogIn().AddTo("P-100"))
            {
                Press(inspector.CommandBars, "Send and Add to Telretor");
                Assert.Equal(0, driver.Pending);
            }

            // The saved From is the first account's address given to OutlookApplication, not the
            // sender written into the .eml.
            Assert.Equal("ann@acme.example", Service.Record(subject)["From"].InnerText);
            // Exactly one file in the outbox carries the subject, which shows the draft was also
            // sent.
            Assert.Contains("Subject: " + subject, File.ReadAllText(Directory.GetFiles(_outbox).Single()));
        }

        [Fact]
        public void Settings_SavesWhatWasTyped_ToTheRegistry_ButNotThePassword()
        {
            Start();
            var driver = new DialogDriver().On<frmSettings>(f =>
            {
                DialogDriver.Set(f, "txtBaseUrl", "telretor.example:444");
                DialogDriver.Set(f, "txtCompanyName", "Beta");
                DialogDriver.Set(f, "txtUserName", "bob@beta.example");
                DialogDriver.Set(f, "txtPassword", "typed");
                DialogDriver.Click(f, "btnOK");
            });

            using (driver)
            {
                Press(_outlook.ActiveExplorer().CommandBars, "Settings");
            }

            var saved = new PluginSettings();
            saved.LoadFromRegistry();
            // The key is deleted before asserting, so a failed assertion does not leave saved
            // settings behind for later tests.
            Registry.CurrentUser.DeleteSubKeyTree(PluginSettings.RegistryKey);
            // The typed password is not kept and loads back empty, while the other three fields
            // match what was typed.
            Assert.Equal(new[] { "telretor.example:444", "Beta", "bob@beta.example", string.Empty }, new[] { saved.BaseUrl, saved.CompanyName, saved.UserName, saved.Password });
        }

        [Fact]
        public void About_ShowsTheVersion()
        {
            Start();
            string version = null;

            using (new DialogDriver().On<frmAbout>(f =>
            {
                version = DialogDriver.Find(f, "lblVersion").Text;
                DialogDriver.Click(f, "btnOK");
            }))
            {
                Press(_outlook.ActiveExplorer().CommandBars, "About");
            }

            Assert.Contains(typeof(Connect).Assembly.GetName().Version.ToString(), version);
        }

        /// <summary>
        /// The Outlook version defaults to 16, the two accounts are name=address pairs, and no
        /// lookup file is given.
        /// </summary>
        private OutlookApplication Start(string version = "16.0.0.0")
        {
            _outlook = new OutlookApplication(version, new[] { "Ann Lee=ann@acme.example", "Sales Desk=sales@acme.example" }, null, _outbox);
            Array custom = new object[0];
            // Startup calls OnConnection and then OnStartupComplete, the order Outlook calls them
            // in, with an empty custom array.
            _connect.OnConnection(_outlook, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            _connect.OnStartupComplete(ref custom);
            return _outlook;
        }

        /// <summary>
        /// Execute runs the button's handler on this thread, so the driver's timer answers any
        /// dialog it opens before Press returns.
        /// </summary>
        private static void Press(CommandBars bars, string caption)
        {
            ((CommandBarButton)bars["NorteNor"].Controls[caption]).Execute();
        }
    }
}
