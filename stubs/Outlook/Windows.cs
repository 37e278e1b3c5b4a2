// Stands in for Outlook: its explorer and inspector windows.
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    /// <summary>A window with a tool bar per visible command bar.</summary>
    internal class BarsForm : Form
    {
        private readonly Bars _bars;
        private bool _queued;

        protected BarsForm(Bars bars, Control content)
        {
            _bars = bars;
            Content = content;
            Content.Dock = DockStyle.Fill;
            Controls.Add(Content);
            ShowToolBars();
            _bars.Changed += OnBarsChanged;
            FormClosed += (sender, e) => _bars.Changed -= OnBarsChanged;
        }

        protected Control Content { get; }

        /// <summary>Once shown, rebuilds later, not inside a click on a tool bar.</summary>
        private void OnBarsChanged()
        {
            if (!IsHandleCreated)
            {
                ShowToolBars();
            }
            else if (!_queued)
            {
                _queued = true;
                BeginInvoke(new MethodInvoker(ShowToolBars));
            }
        }

        private void ShowToolBars()
        {
            _queued = false;
            SuspendLayout();
            Controls.OfType<ToolStrip>().ToList().ForEach(t => t.Dispose());
            foreach (Bar bar in _bars.Where(b => b.Visible).Reverse()) // the last docked takes the top
            {
                var toolStrip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, ShowItemToolTips = false };
                toolStrip.Items.Add(new ToolStripLabel(bar.Name + ":") { ForeColor = SystemColors.GrayText });
                toolStrip.Items.AddRange(bar.Controls.Select(c => MakeItem(c, false)).ToArray());
                Controls.Add(toolStrip);
            }
            Content.BringToFront();
            ResumeLayout();
        }

        private static ToolStripItem MakeItem(BarControl control, bool inMenu)
        {
            var item = inMenu ? new ToolStripMenuItem(control.Caption)
                : control is BarPopup ? new ToolStripDropDownButton(control.Caption) : (ToolStripItem)new ToolStripButton(control.Caption);
            item.Click += (s, e) => control.Execute();
            var popup = control as BarPopup;
            if (popup != null)
            {
                ((ToolStripDropDownItem)item).DropDownItems.AddRange(popup.Controls.Select(c => MakeItem(c, true)).ToArray());
            }
            return item;
        }
    }

    /// <summary>The explorer window: the mail list.</summary>
    internal sealed class ExplorerForm : BarsForm
    {
        private readonly OutlookApplication _app;
        private readonly OutlookExplorer _explorer;
        private readonly ListView _list;
        private bool _showing;

        public ExplorerForm(OutlookApplication app, OutlookExplorer explorer)
            : base((Bars)explorer.CommandBars, new ListView { View = View.Details, FullRowSelect = true, HideSelection = false })
        {
            _app = app;
            _explorer = explorer;
            _list = (ListView)Content;
            Text = explorer.Caption;
            Size = new Size(760, 420);
            _list.Columns.Add("Subject", 300);
            _list.Columns.Add("From / To", 260);
            _list.Columns.Add("Date", 150);
            _list.SelectedIndexChanged += (s, e) =>
            {
                if (!_showing)
                {
                    _explorer.SelectedMails = _list.SelectedItems.Cast<ListViewItem>().Select(i => (MailItem)i.Tag).ToList();
                }
            };
            _list.DoubleClick += (s, e) =>
            {
                if (_list.FocusedItem != null)
                {
                    _app.OpenInspector((MailItem)_list.FocusedItem.Tag);
                }
            };
            FormClosing += (s, e) => _app.Mails.ForEach(m => m.OpenInspector?.CloseWindow());
            ShowMails();
        }

        public void ShowMails()
        {
            _showing = true;
            _list.Items.Clear();
            _list.Items.AddRange(_app.Mails.Select(m => new ListViewItem(new[]
            {
                m.Subject, m.Sent ? m.From : "To: " + m.To, m.Sent ? m.SentOn.ToString("g") : "Draft"
            }) { Tag = m }).ToArray());
            _showing = false;
            ShowSelection();
        }

        public void ShowSelection()
        {
            _showing = true;
            foreach (ListViewItem item in _list.Items)
            {
                item.Selected = _explorer.SelectedMails.Contains((MailItem)item.Tag);
            }
            _showing = false;
        }
    }

    /// <summary>The inspector window: the mail's header fields, body and attachments.</summary>
    internal sealed class InspectorForm : BarsForm
    {
        public InspectorForm(Bars bars, OutlookMail mail) : base(bars, new Panel())
        {
            Text = mail.Subject + (mail.Sent ? " - Message" : " - Draft");
            Size = new Size(640, 460);
            string fields = string.Format("From: {0}\nTo: {1}\nCc: {2}\nSubject: {3}\nDate: {4}",
                mail.Sent ? mail.From : "(sending account)", mail.To, mail.CC, mail.Subject, mail.Sent ? mail.SentOn.ToString("g") : "Draft");
            // The body is read-only plain text even for a draft, which Outlook's inspector lets
            // the user edit.
            Content.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, TabStop = false, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = mail.Body.Replace("\r\n", "\n").Replace("\n", "\r\n") });
            Content.Controls.Add(new Label { Text = fields, Dock = DockStyle.Top, Height = 84, Padding = new Padding(4) });
            Content.Controls.Add(new Label { Text = "Attachments: " + string.Join(", ", mail.AttachmentNames), Dock = DockStyle.Bottom, Height = 24, Padding = new Padding(4) });
        }
    }
}
