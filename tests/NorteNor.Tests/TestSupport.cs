using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using MimeKit;
using NorteNor.Bo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorteNor.Tests
{
    /// <summary>
    /// The stand-in Telretor service that test.sh starts (TELRETOR_URL, TELRETOR_DATA): account
    /// Acme\ann@acme.example:secret, projects P-100 Harbour Bridge and P-200 City Library, 3 files a mail.
    /// </summary>
    public static class Service
    {
        public const string Company = "Acme";
        public const string User = "ann@acme.example";
        public const string Password = "secret";
        public const int MaxFiles = 3;

        public static readonly string Url = Environment.GetEnvironmentVariable("TELRETOR_URL");
        public static readonly string Data = Environment.GetEnvironmentVariable("TELRETOR_DATA");

        public static PluginSettings Settings(string password = Password)
        {
            return new PluginSettings { BaseUrl = Url, CompanyName = Company, UserName = User, Password = password };
        }

        /// <summary>
        /// The stored record with this subject, or null.
        /// </summary>
        public static XmlElement Record(string subject)
        {
            foreach (string file in Directory.GetFiles(Path.Combine(Data, "emails"), "*.xml"))
            {
                var doc = new XmlDocument();
                doc.Load(file);
                if (doc.DocumentElement["Subject"].InnerText == subject)
                {
                    return doc.DocumentElement;
                }
            }
            return null;
        }

        public static string[] Files(XmlElement record)
        {
            string folder = Path.Combine(Data, "files", record["Guid"].InnerText);
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
        }
    }

    /// <summary>
    /// Writes .eml files for the stand-in Outlook.
    /// </summary>
    public static class Eml
    {
        private static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nortenor-tests", Guid.NewGuid().ToString("N"))).FullName;

        public static string Unique(string subject)
        {
            return subject + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// A received mail from carl@acme.example, or a draft; each attachment's content is its name.
        /// </summary>
        public static string Write(string subject, bool draft = false, string to = "Bob <bob@acme.example>", string cc = null, params string[] attachments)
        {
            var message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse("Carl <carl@acme.example>"));
            message.To.AddRange(InternetAddressList.Parse(to));
            if (cc != null)
            {
                message.Cc.AddRange(InternetAddressList.Parse(cc));
            }
            message.Subject = subject;
            message.Date = new DateTimeOffset(2026, 3, 4, 5, 6, 7, TimeSpan.Zero);
            if (draft)
            {
                message.Headers.Add("X-Unsent", "1");
            }
            var body = new BodyBuilder { TextBody = "Body of " + subject };
            foreach (string name in attachments)
            {
                body.Attachments.Add(name, System.Text.Encoding.UTF8.GetBytes(name));
            }
            message.Body = body.ToMessageBody();

            string path = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".eml");
            message.WriteTo(path);
            return path;
        }
    }

    /// <summary>
    /// Answers the dialogs that the add-in opens, one step a dialog in the given order, from a timer
    /// on the test's own thread (it ticks inside their modal loops). A step waits until its kind of
    /// form is the topmost one. The texts of the message boxes it answered are kept in Messages.
    /// </summary>
    public sealed class DialogDriver : IDisposable
    {
        private readonly Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> _steps = new Queue<KeyValuePair<Func<Form, bool>, Action<Form>>>();
        private readonly Timer _timer = new Timer { Interval = 100 };
        private DateTime _lastStep = DateTime.Now;

        public readonly List<string> Messages = new List<string>();

        public DialogDriver()
        {
            _timer.Tick += Tick;
            _timer.Start();
        }

        public int Pending
        {
            get { return _steps.Count; }
        }

        public DialogDriver On<T>(Action<T> action) where T : Form
        {
            _steps.Enqueue(new KeyValuePair<Func<Form, bool>, Action<Form>>(f => f is T, f => action((T)f)));
            return this;
        }

        /// <summary>
        /// A message box: keeps its text and presses the button with this text.
        /// </summary>
        public DialogDriver Message(string button = "OK")
        {
            _steps.Enqueue(new KeyValuePair<Func<Form, bool>, Action<Form>>(IsMessageBox, f =>
            {
                Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                f.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
            }));
            return this;
        }

        /// <summary>
        /// Fills the login (or settings) form and presses OK.
        /// </summary>
        public DialogDriver LogIn(string password = Service.Password, string company = Service.Company)
        {
            return On<Forms.frmSettings>(f =>
            {
                Set(f, "txtBaseUrl", Service.Url);
                Set(f, "txtCompanyName", company);
                Set(f, "txtUserName", Service.User);
                Set(f, "txtPassword", password);
                Click(f, "btnOK");
            });
        }

        /// <summary>
        /// Picks the project with this number, writes the note and presses OK.
        /// </summary>
        public DialogDriver AddTo(string projectNumber, string note = "")
        {
            return On<Forms.frmAddToTelretor>(f =>
            {
                var list = (ListBox)Find(f, "lstProjects");
                list.SelectedItem = list.Items.Cast<Project>().Single(p => p.Number == projectNumber);
                Set(f, "txtNote", note);
                Click(f, "btnOK");
            });
        }

        public static Control Find(Form form, string name)
        {
            return form.Controls.Find(name, true).Single();
        }

        public static void Set(Form form, string name, string text)
        {
            Find(form, name).Text = text;
        }

        public static void Click(Form form, string name)
        {
            ((Button)Find(form, name)).PerformClick();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }

        private static bool IsMessageBox(Form form)
        {
            return form.GetType().Name == "MessageBoxForm";
        }

        /// <summary>
        /// A dialog that no step takes is closed after a while, so a test fails instead of hanging.
        /// </summary>
        private void Tick(object sender, EventArgs e)
        {
            Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            if (top == null || top is Forms.frmProgressSimple)
            {
                _lastStep = DateTime.Now;
                return;
            }
            if (_steps.Count > 0 && _steps.Peek().Key(top))
            {
                Action<Form> step = _steps.Dequeue().Value;
                _lastStep = DateTime.Now;
                top.BeginInvoke(new MethodInvoker(() => step(top)));
            }
            else if (DateTime.Now - _lastStep > TimeSpan.FromSeconds(20))
            {
                Messages.Add("Unexpected dialog closed: " + top.Text);
                _lastStep = DateTime.Now;
                top.Close();
            }
        }
    }
}
