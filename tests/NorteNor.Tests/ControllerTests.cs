/*
 * Runs Controller's add workflow end to end against a test Outlook and the test service, with a
 * DialogDriver answering the login form, the project form and message boxes in the order they
 * open. The checks cover the stored records, the attachment-limit question, upload and service
 * errors that end a run, and login validation. They also cover project preselection and error
 * texts. StartAddToTelretorWorkflow returns true when a run completes and false when it is
 * cancelled or stopped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Office.Interop.Outlook;
using NorteNor.Bo;
using NorteNor.Forms;
using NorteNor.Helpers;
using NorteNor.OutlookAPI;
using NorteNor.Progress;
using NorteNor.TelretorApi;
using OutlookStandIn;
using Xunit;

namespace NorteNor.Tests
{
    /// <summary>
    /// "Add to Telretor" through Controller.StartAddToTelretorWorkflow, with the stand-in Outlook and
    /// service, answering the add-in's forms as a user would.
    /// </summary>
    public class ControllerTests
    {
        private readonly OutlookApplication _outlook;
        private readonly Controller _controller;

        public ControllerTests()
        {
            _outlook = new OutlookApplication("16.0.0.0", new[] { "Ann Lee=ann@acme.example" }, null, null);
            _controller = new Controller(new OutlookHelper(_outlook));
        }

        [Fact]
        public void AddToTelretor_SavesTwoMails_ActiveWithTheirFieldsAndAttachments()
        {
            string first = Eml.Unique("Offer"), second = Eml.Unique("Minutes");
            MailItem withFiles = _outlook.AddMail(Eml.Write(first, attachments: new[] { "a.txt", "b.txt" }));
            MailItem withCc = _outlook.AddMail(Eml.Write(second, cc: "Dan <dan@acme.example>"));

            // The driver logs in once and picks P-200 with a note for the whole run, so both mails
            // share one login and one project choice.
            using (var driver = new DialogDriver().LogIn().AddTo("P-200", "For the library"))
            {
                Assert.True(_controller.StartAddToTelretorWorkflow(new List<MailItem> { withFiles, withCc }));
                Assert.Equal(0, driver.Pending);
            }

            XmlElement one = Service.Record(first), two = Service.Record(second);
            // FileCount 2 counts the two attachments, Notes is the note typed in the project form,
            // and Date is the .eml's fixed date written in UTC.
            Assert.Equal(new[] { "Active", "2", "For the library", "carl@acme.example", "bob@acme.example", "Body of " + first, "2026-03-04T05:06:07Z" },
                new[] { one["RecordState"], one["FileCount"], one["Notes"], one["From"], one["To"], one["Message"], one["Date"] }.Select(e => e.InnerText));
            Assert.Equal(new[] { "a.txt", "b.txt" }, Service.Files(one));
            // Each stored file holds its own name, because Eml writes every attachment's name as
            // its content.
            Assert.Equal("b.txt", File.ReadAllText(Path.Combine(Service.Data, "files", one["Guid"].InnerText, "b.txt")));
            Assert.Equal(new[] { "Active", "0", "dan@acme.example" }, new[] { two["RecordState"], two["FileCount"], two["CC"] }.Select(e => e.InnerText));
            Assert.Equal(ProjectId("P-200"), two["ProjectGuid"].InnerText);
        }

        [Fact]
        public void MoreAttachmentsThanTheLimit_YesSavesUpToTheLimit_NoLeavesADraft()
        {
            string yes = Eml.Unique("Yes"), no = Eml.Unique("No");
            string[] files = { "1.txt", "2.txt", "3.txt", "4.txt" };

            // With four attachments against a limit of 3, the add-in asks whether to go on. Yes
            // saves the first three and returns true, and No leaves the record a Draft with no
            // files and returns false.
            using (var driver = new DialogDriver().LogIn().AddTo("P-100").Message("Yes").LogIn().AddTo("P-100").Message("No"))
            {
                Assert.True(_controller.StartAddToTelretorWorkflow(new List<MailItem> { _outlook.AddMail(Eml.Write(yes, attachments: files)) }));
                Assert.False(_controller.StartAddToTelretorWorkflow(new List<MailItem> { _outlook.AddMail(Eml.Write(no, attachments: files)) }));
                Assert.Equal(0, driver.Pending);
                Assert.Contains("4", driver.Messages[0]);
            }

            Assert.Equal(new[] { "Active", "3" }, new[] { Service.Record(yes)["RecordState"].InnerText, Service.Record(yes)["FileCount"].InnerText });
            Assert.Equal(new[] { "1.txt", "2.txt", "3.txt" }, Service.Files(Service.Record(yes)));
            Assert.Equal("Draft", Service.Record(no)["RecordState"].InnerText);
            Assert.Empty(Service.Files(Service.Record(no)));
        }

        [Fact]
        public void AnUploadError_StopsTheRunWithFalse()
        {
            string first = Eml.Unique("Refused"), second = Eml.Unique("Never");
            // An attachment named .. is refused on upload, which ends the run before the second
            // mail is added at all.
            var mails = new List<MailItem> { _outlook.AddMail(Eml.Write(first, attachments: "..")), _outlook.AddMail(Eml.Write(second)) };

            using (var driver = new DialogDriver().LogIn().AddTo("P-100").Message())
            {
                Assert.False(_controller.StartAddToTelretorWorkflow(mails));
                Assert.Equal(0, driver.Pending);
                Assert.Contains("..", driver.Messages[0]);
            }

            // The first record exists but stays a Draft, and no record exists for the second
            // subject.
            Assert.Equal("Draft", Service.Record(first)["RecordState"].InnerText);
            Assert.Null(Service.Record(second));
        }

        [Fact]
        public void AServiceErrorOnAdding_IsShownWithTheLog_AndEndsTheRun()
        {
            var mails = new List<MailItem> { _outlook.AddMail(Eml.Write(Eml.Unique("Unknown project"))), _outlook.AddMail(Eml.Write(Eml.Unique("Never"))) };
            var progress = new frmProgressSimple();
            var unknown = new Project(Guid.NewGuid(), "P-0", "Gone");
            // The worker is built directly with a project the service does not know, so adding the
            // first mail fails at the service.
            var worker = new MailSavingLogicWorker(Service.Settings(), new MailSavingLogicParameters(progress, mails, unknown, string.Empty));
            string message = null, log = null;

            using (new DialogDriver().On<frmMailSendError>(f =>
            {
                message = DialogDriver.Find(f, "txtMessage").Text;
                log = DialogDriver.Find(f, "txtLog").Text;
                DialogDriver.Click(f, "btnOK");
            }))
            {
                // ShowAndStartWorker blocks while the progress form is open, and the driver passes
                // over that form and answers the error form it raises.
                progress.ShowAndStartWorker(worker.DoWork, null);
            }

            Assert.False(worker.Result);
            // The expected text comes from repeating the same add for that project id, so the test
            // needs no copy of the service's wording.
            Assert.Contains(new ApiHelper().AddEmail(Service.Settings(), new Mail { ProjectId = unknown.Id }.ToXml()).Errors[0].Message, message);
            Assert.StartsWith("Adding e-mail 'Unknown project", log);
            // The log begins with the first mail's add and never mentions the second, so the run
            // ended at the first error.
            Assert.DoesNotContain("Never", log);
        }

        [Fact]
        public void LogIn_RefusesAnEmptyFieldAndAWrongPassword_ThenTheRightOnePasses()
        {
            bool rememberMeShown = false;
            // The first step only reads the remember-me box and leaves the form open, so the next
            // step fills the same form with an empty company. A wrong password follows, then the
            // right one, and then the project form is cancelled.
            var driver = new DialogDriver()
                .On<frmSettings>(f => rememberMeShown = DialogDriver.Find(f, "chkRememberMe").Visible)
                .LogIn(company: string.Empty).Message()
                .LogIn("wrong").Message()
                .LogIn()
                .On<frmAddToTelretor>(f => DialogDriver.Click(f, "btnCancel"));

            using (driver)
            {
                Assert.False(_controller.StartAddToTelretorWorkflow(new List<MailItem> { _outlook.AddMail(Eml.Write(Eml.Unique("Login"))) }));
                Assert.Equal(0, driver.Pending);
            }

            Assert.True(rememberMeShown);
            Assert.Contains("Company", driver.Messages[0]);
            // The wrong-password message box shows the service's own first error message, once
            // surrounding whitespace is trimmed.
            Assert.Equal(new ApiHelper().CheckCredentials(Service.Settings("wrong")).Errors[0].Message, driver.Messages[1].Trim());
        }

        [Fact]
        public void ProjectForm_PreselectsTheLastProject_AndRefusesOkWithoutOne()
        {
            // The last project is saved before a fresh Controller is built for this test.
            new PluginSettings { LastSelectedProject = new Guid(ProjectId("P-200")) }.SaveJustLastSelectedProject();
            var controller = new Controller(new OutlookHelper(_outlook));
            Project preselected = null;
            var driver = new DialogDriver().LogIn()
                .On<frmAddToTelretor>(f =>
                {
                    preselected = f.SelectedProject;
                    ((System.Windows.Forms.ListBox)DialogDriver.Find(f, "lstProjects")).ClearSelected();
                    DialogDriver.Click(f, "btnOK");
                })
                .Message()
                .On<frmAddToTelretor>(f => DialogDriver.Click(f, "btnCancel"));

            using (driver)
            {
                Assert.False(controller.StartAddToTelretorWorkflow(new List<MailItem> { _outlook.AddMail(Eml.Write(Eml.Unique("Project"))) }));
                Assert.Equal(0, driver.Pending);
            }

            Assert.Equal("P-200", preselected.Number);
            Assert.Contains("project", driver.Messages[0]);
        }

        [Fact]
        public void ErrorTexts_LoadFromTheResources()
        {
            using (var driver = new DialogDriver().Message())
            {
                ErrorHelper.SettingsLoadError(new InvalidOperationException("disk gone"));

                // The box text ends with a newline and the exception's message, and it holds more
                // text before that message.
                Assert.EndsWith(Environment.NewLine + "disk gone", driver.Messages.Single());
                Assert.NotEqual("disk gone", driver.Messages.Single().Trim());
            }
        }

        internal static string ProjectId(string number)
        {
            // Single throws unless exactly one project has this number, and ToString gives the
            // form that the stored ProjectGuid is compared in.
            return Project.GetFromApiResult(new ApiHelper().GetProjectList(Service.Settings())).Single(p => p.Number == number).Id.ToString();
        }
    }
}
