/*
 * Calls each ApiHelper request against the test service at the configured URL and reads the
 * replies through the Bo types. The calls cover credentials, the project list, adding, reading and
 * updating a mail, and uploads up to the per-mail file limit. They also cover the registry round
 * trip of the settings. Service errors and warnings come back as coded entries on ApiResult, while
 * network and file failures are carried in its Ex property instead of being thrown.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using NorteNor.Bo;
using NorteNor.TelretorApi;
using Xunit;

namespace NorteNor.Tests
{
    /// <summary>
    /// The Telretor client calls of ApiHelper against the stand-in service, and the settings they use.
    /// </summary>
    public class ApiHelperTests
    {
        private readonly ApiHelper _api = new ApiHelper();

        [Fact]
        public void CheckCredentials_PassesOnlyTheRightPassword_WithTheServicesOwnError()
        {
            Assert.False(_api.CheckCredentials(Service.Settings()).ReturnedError);

            // The service itself refuses the wrong password, so Ex stays null and exactly one
            // coded error comes back.
            ApiResult wrong = _api.CheckCredentials(Service.Settings("wrong"));
            Assert.True(wrong.ReturnedError);
            Assert.Null(wrong.Ex);
            Assert.Equal(1, wrong.Errors.Single().Code);
        }

        [Fact]
        public void GetProjectList_IsReadIntoProjects()
        {
            var projects = Project.GetFromApiResult(_api.GetProjectList(Service.Settings()));

            // Display names take the form of the name, then the number in brackets, in the
            // service's list order, and every project arrives with a real id.
            Assert.Equal(new[] { "Harbour Bridge [P-100]", "City Library [P-200]" }, projects.Select(p => p.GetDisplayName()));
            Assert.DoesNotContain(projects, p => p.Id == Guid.Empty);
        }

        [Fact]
        public void AddGetAndUpdateEmail_RoundTripThroughMailXml()
        {
            Guid projectId = Project.GetFromApiResult(_api.GetProjectList(Service.Settings()))[0].Id;
            var date = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            // An empty id and an empty number mark a new record, and the service assigns both when
            // the mail is added.
            var mail = new Mail(Guid.Empty, string.Empty, projectId, Mail.Constants.RecordStateDraft, date, "Round trip", "Body",
                "carl@acme.example", "bob@acme.example", "dan@acme.example", string.Empty, 0, 0);

            ApiResult added = _api.AddEmail(Service.Settings(), mail.ToXml());
            Assert.False(added.ReturnedError);
            Mail stored = Mail.FromXml(added.Response);
            Assert.NotEqual(Guid.Empty, stored.Id);
            Assert.StartsWith("E-", stored.Number);

            stored.RecordState = Mail.Constants.RecordStateActive;
            stored.Note = "A note";
            Assert.False(_api.UpdateEmail(Service.Settings(), stored.ToXml()).ReturnedError);

            Mail read = Mail.FromXml(_api.GetEmail(Service.Settings(), stored.Id).Response);
            // Pairing two arrays lets one assertion compare all ten fields, so the date must read
            // back equal after the XML round trip.
            Assert.Equal(new object[] { stored.Number, projectId, "Active", date, "Round trip", "Body", "carl@acme.example", "bob@acme.example", "dan@acme.example", "A note" },
                new object[] { read.Number, read.ProjectId, read.RecordState, read.EmailReceiveOrSendDate, read.Subject, read.Body, read.From, read.To, read.Cc, read.Note });
        }

        [Fact]
        public void UploadAttachment_CountsFiles_UntilTheLimitGivesError6()
        {
            // The draft expects exactly MaxFiles files, so adding it draws no warning and the
            // uploads alone reach the limit.
            Mail mail = AddMail(Service.MaxFiles);
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "attachment");

            for (int i = 0; i < Service.MaxFiles; i++)
            {
                // Names with spaces and an ampersand check that the file name reaches the service
                // unaltered, which the last assertion reads back.
                Assert.False(_api.UploadAttachment(Service.Settings(), "a b&c " + i + ".txt", file, mail.Id).ReturnedError);
            }
            ApiResult overLimit = _api.UploadAttachment(Service.Settings(), "one more.txt", file, mail.Id);

            // With MaxFiles at 3, uploads 0 to 2 succeed and the fourth is refused with
            // AttachmentCountExceeded, which leaves the mail's file count at 3.
            Assert.Equal(ApiHelper.Constants.ErrorCodes.AttachmentCountExceeded, overLimit.Errors.Single().Code);
            Assert.Equal(Service.MaxFiles, Mail.FromXml(_api.GetEmail(Service.Settings(), mail.Id).Response).ActualFileCount);
            Assert.Equal("a b&c 0.txt", Service.Files(Service.Record(mail.Subject))[0]);
        }

        [Fact]
        public void AddEmail_ExpectingMoreFilesThanTheLimit_WarnsWithCode3_AtTheLimitNot()
        {
            // Expecting 4 files against a limit of 3 still adds the mail without an error but with
            // one ExpectedFileCountExceeded warning, while expecting 3 draws none.
            ApiResult result = _api.AddEmail(Service.Settings(), Draft(Service.MaxFiles + 1));

            Assert.Empty(_api.AddEmail(Service.Settings(), Draft(Service.MaxFiles)).Warnings);
            Assert.False(result.ReturnedError);
            Assert.Equal(ApiHelper.Constants.WarningCodes.ExpectedFileCountExceeded, result.Warnings.Single().Code);
        }

        [Fact]
        public void UnreachableServiceOrMissingFile_GiveTheExceptionsMessage_AlsoWhenSendingAMail()
        {
            PluginSettings unreachable = Service.Settings();
            unreachable.BaseUrl = "localhost:1";

            ApiResult result = _api.CheckCredentials(unreachable);
            ApiResult adding = _api.AddEmail(unreachable, Draft(0));
            // A fresh GUID under the temp folder names a file that does not exist, and AddMail(1)
            // supplies a real mail, so only the file is missing.
            ApiResult missingFile = _api.UploadAttachment(Service.Settings(), "x.txt", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), AddMail(1).Id);

            Assert.True(result.ReturnedError);
            Assert.NotEmpty(result.Ex.Message);
            Assert.IsType<System.Net.WebException>(adding.Ex);
            Assert.IsType<FileNotFoundException>(missingFile.Ex);
        }

        [Fact]
        public void Settings_SavedToTheRegistry_LoadBackWithoutThePassword()
        {
            PluginSettings saved = Service.Settings();
            saved.LastSelectedProject = Guid.NewGuid();
            // Saving and loading each return null here, and the key is deleted afterwards so that
            // later tests do not start from these values.
            Assert.Null(saved.SaveToRegistry());

            var loaded = new PluginSettings();
            Assert.Null(loaded.LoadFromRegistry());

            // Everything except the password loads back, and the password returns as an empty
            // string.
            Assert.Equal(new object[] { Service.Url, Service.Company, Service.User, saved.LastSelectedProject, string.Empty },
                new object[] { loaded.BaseUrl, loaded.CompanyName, loaded.UserName, loaded.LastSelectedProject, loaded.Password });
            Registry.CurrentUser.DeleteSubKeyTree(PluginSettings.RegistryKey);
        }

        /// <summary>
        /// Builds a draft in the first listed project with a unique subject, so that Service.Record
        /// can find the stored copy by that subject.
        /// </summary>
        private System.Xml.XmlDocument Draft(int expectedFileCount)
        {
            Guid projectId = Project.GetFromApiResult(_api.GetProjectList(Service.Settings()))[0].Id;
            return new Mail(Guid.Empty, string.Empty, projectId, "Draft", DateTime.UtcNow, Eml.Unique("Api"), "", "", "", "", "", expectedFileCount, 0).ToXml();
        }

        private Mail AddMail(int expectedFileCount)
        {
            return Mail.FromXml(_api.AddEmail(Service.Settings(), Draft(expectedFileCount)).Response);
        }
    }
}
