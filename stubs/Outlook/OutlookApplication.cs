// Stands in for Outlook: the application, its namespace and accounts, the explorer and the inspectors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace OutlookStandIn
{
    /// <summary>The stand-in Outlook: one session (its MAPI namespace), one explorer over the mails, their inspectors.</summary>
    public class OutlookApplication : Application, NameSpace
    {
        private readonly Dictionary<string, OutlookAddressEntry> _directory = new Dictionary<string, OutlookAddressEntry>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, OutlookAddressEntry> _entries = new Dictionary<string, OutlookAddressEntry>();
        private readonly OutlookExplorer _explorer = new OutlookExplorer();
        private readonly OutlookInspectors _inspectors = new OutlookInspectors();
        private ExplorerForm _explorerWindow;

        /// <summary>accounts: "NAME=ADDRESS", the first the default; directoryFile, outboxFolder: may be null.</summary>
        public OutlookApplication(string version, IEnumerable<string> accounts, string directoryFile, string outboxFolder)
        {
            Version = version;
            foreach (string[] account in accounts.Select(a => a.Split(new[] { '=' }, 2)))
            {
                Accounts.Add(new OutlookAccount(account[0].Trim(), account.Last().Trim()));
            }
            foreach (string[] line in (directoryFile == null ? new string[0] : File.ReadAllLines(directoryFile)).Select(l => l.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries)))
            {
                if (line.Length == 3 && (line[0] == "user" || line[0] == "remote" || line[0] == "list"))
                {
                    _directory[line[1]] = new OutlookAddressEntry(line[2], line[1], line[0]);
                }
            }
            OutboxFolder = Path.GetFullPath(outboxFolder ?? "outbox");
            if (IsOutlook2003)
            {
                WriteOutlook2003Accounts();
            }
        }

        public string Version { get; }
        public NameSpace Session => this;
        public Inspectors Inspectors => _inspectors;
        /// <summary>
        /// This returns the explorer even when its window was never shown, whereas Outlook returns
        /// null when no explorer is open.
        /// </summary>
        public Explorer ActiveExplorer() => _explorer;
        /// <summary>
        /// Type is ignored here, while Outlook supports only "MAPI" as the namespace type.
        /// </summary>
        public NameSpace GetNamespace(string Type) => this;

        Recipient NameSpace.CurrentUser => Accounts.Select(a => new OutlookRecipient(this, a.Name, a.SmtpAddress, OlMailRecipientType.olTo)).FirstOrDefault();
        Accounts NameSpace.Accounts => new OutlookList(Accounts);
        /// <summary>
        /// This does nothing, because the session is ready once constructed; Outlook's Logon opens
        /// the given profile and prompts when ShowDialog is true.
        /// </summary>
        void NameSpace.Logon(object Profile, object Password, object ShowDialog, object NewSession) { }

        AddressEntry NameSpace.GetAddressEntryFromID(string ID)
        {
            OutlookAddressEntry entry;
            return _entries.TryGetValue(ID ?? string.Empty, out entry) ? entry : throw new COMException("Unknown entry ID.", unchecked((int)0x8004010F));
        }

        /// <summary>The explorer window, made on first use.</summary>
        public System.Windows.Forms.Form ExplorerWindow => _explorerWindow ?? (_explorerWindow = new ExplorerForm(this, _explorer));

        /// <summary>Reads an .eml file into the explorer's list.</summary>
        public MailItem AddMail(string emlPath)
        {
            var mail = OutlookMail.Load(this, emlPath);
            Mails.Add(mail);
            MailChanged();
            return mail;
        }

        /// <summary>Sets Explorer.Selection and the list's.</summary>
        public void Select(params MailItem[] mails)
        {
            _explorer.SelectedMails = mails.ToList();
            _explorerWindow?.ShowSelection();
        }

        /// <summary>Raises NewInspector, then shows the inspector window.</summary>
        public Inspector OpenInspector(MailItem mail)
        {
            var outlookMail = (OutlookMail)mail;
            if (outlookMail.OpenInspector != null)
            {
                return outlookMail.OpenInspector;
            }
            var inspector = outlookMail.Inspector = new OutlookInspector(this, outlookMail);
            _inspectors.RaiseNewInspector(inspector);
            inspector.Show();
            return inspector;
        }

        /// <summary>Closes the inspector window, which raises Close.</summary>
        public void CloseInspector(Inspector inspector) => ((OutlookInspector)inspector).CloseWindow();

        internal bool IsOutlook2003 => Version?.StartsWith("11.") == true;
        internal string OutboxFolder { get; }
        internal List<OutlookAccount> Accounts { get; } = new List<OutlookAccount>();
        internal List<OutlookMail> Mails { get; } = new List<OutlookMail>();

        internal void MailChanged() => _explorerWindow?.ShowMails();

        /// <summary>The one entry of a name and address, the directory's when it lists the address.</summary>
        internal OutlookAddressEntry GetEntry(string name, string address)
        {
            OutlookAddressEntry entry, known;
            if (!_directory.TryGetValue(address, out entry))
            {
                entry = new OutlookAddressEntry(name, address);
            }
            return _entries.TryGetValue(entry.ID, out known) ? known : _entries[entry.ID] = entry;
        }

        /// <summary>Writes the accounts where Outlook 2003 keeps them, replacing older ones.</summary>
        private void WriteOutlook2003Accounts()
        {
            const string accountsKey = @"Outlook\9375CFF0413111d3B88A00104B2A6676";
            using (RegistryKey profiles = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles"))
            {
                profiles.SetValue("DefaultProfile", "Outlook");
                profiles.DeleteSubKeyTree(accountsKey, false);
                for (int i = 0; i < Accounts.Count; i++)
                {
                    using (RegistryKey key = profiles.CreateSubKey(accountsKey + "\\" + (i + 1).ToString("D8")))
                    {
                        key.SetValue("Account Name", Encoding.Unicode.GetBytes(Accounts[i].Name + "\0"));
                        key.SetValue("Email", Encoding.Unicode.GetBytes(Accounts[i].SmtpAddress + "\0"));
                    }
                }
            }
        }
    }

    /// <summary>A mail account.</summary>
    internal sealed class OutlookAccount : Account
    {
        public OutlookAccount(string name, string smtpAddress) { Name = name; SmtpAddress = smtpAddress; }

        public string Name { get; }
        public string SmtpAddress { get; }
    }

    /// <summary>A snapshot of the accounts or the selection.</summary>
    internal sealed class OutlookList : Accounts, Selection
    {
        private readonly List<object> _items;

        public OutlookList(IEnumerable items) { _items = items.Cast<object>().ToList(); }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>The one explorer, on the Inbox.</summary>
    internal sealed class OutlookExplorer : Explorer
    {
        public CommandBars CommandBars { get; } = new Bars(null);
        /// <summary>
        /// The caption is fixed here, while Outlook's caption names the folder the explorer shows.
        /// </summary>
        public string Caption => "Inbox - Outlook";
        public Selection Selection => new OutlookList(SelectedMails);
        internal List<MailItem> SelectedMails { get; set; } = new List<MailItem>();
    }

    /// <summary>Tells of each new inspector.</summary>
    internal sealed class OutlookInspectors : Inspectors
    {
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        internal void RaiseNewInspector(Inspector inspector) => NewInspector?.Invoke(inspector);
    }

    /// <summary>A mail's inspector; closing its window raises Close.</summary>
    internal sealed class OutlookInspector : Inspector
    {
        private readonly OutlookMail _mail;
        private InspectorForm _window;

        public OutlookInspector(OutlookApplication app, OutlookMail mail)
        {
            _mail = mail;
            CommandBars = new Bars(app.IsOutlook2003 ? mail : null);
        }

        public event InspectorEvents_10_CloseEventHandler Close;

        public CommandBars CommandBars { get; }
        public object CurrentItem => _mail;
        internal bool IsOpen => _window != null && !Closed;
        internal bool Closed { get; private set; }

        internal void Show()
        {
            _window = new InspectorForm((Bars)CommandBars, _mail);
            _window.FormClosed += (sender, e) =>
            {
                Closed = true;
                Close?.Invoke();
            };
            _window.Show();
        }

        internal void CloseWindow()
        {
            if (IsOpen)
            {
                _window.Close();
            }
        }
    }
}
