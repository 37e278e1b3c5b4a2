// Stands in for Outlook: command bars, their buttons and popups.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace OutlookStandIn
{
    /// <summary>A window's command bars; under Outlook 2003 an inspector's have the accounts popup (Id 31224).</summary>
    internal sealed class Bars : List<Bar>, CommandBars
    {
        public Bars(OutlookMail accountsOf)
        {
            var standard = new Bar(this, "Standard") { Visible = true };
            Add(standard);
            if (accountsOf != null)
            {
                var popup = (BarPopup)standard.Controls.Add(MsoControlType.msoControlPopup, 31224, null, null, true);
                popup.Caption = "Accounts";
                int number = 0;
                foreach (OutlookAccount account in ((OutlookApplication)accountsOf.Application).Accounts)
                {
                    var button = (BarButton)popup.Controls.Add(MsoControlType.msoControlButton, null, null, null, true);
                    button.Caption = "&" + ++number + " " + account.Name; // numbered as in Outlook 2003: "&1 Name"
                    button.Click += (CommandBarButton ctrl, ref bool cancel) => accountsOf.PickedAccount = account;
                }
            }
        }

        /// <summary>Raised when a bar or control is added, removed or changed.</summary>
        public event Action Changed;

        CommandBar CommandBars.this[object Index] => Pick(this, Index, b => b.Name);

        /// <summary>
        /// Position, MenuBar and Temporary are ignored here, whereas Office docks the new bar
        /// according to Position and removes a temporary bar when the application closes.
        /// </summary>
        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            if (this.Any(b => b.Name == (string)Name))
            {
                throw new ArgumentException("There is a command bar " + Name + " already.");
            }
            var bar = new Bar(this, (string)Name);
            Add(bar);
            OnChanged();
            return bar;
        }

        /// <summary>The first control with the Id, in all bars and popups; else null.</summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible) =>
            this.SelectMany(b => b.Controls.All()).FirstOrDefault(c => Id is int && c.Id == (int)Id);

        public void OnChanged() => Changed?.Invoke();

        /// <summary>Index is 1-based or a name; a missing item throws.</summary>
        public static T Pick<T>(List<T> items, object index, Func<T, string> name) where T : class =>
            (index is int ? items.ElementAtOrDefault((int)index - 1) : items.FirstOrDefault(x => string.Equals(name(x), index as string, StringComparison.OrdinalIgnoreCase)))
            ?? throw new ArgumentException("No item " + index);
    }

    /// <summary>A command bar.</summary>
    internal sealed class Bar : CommandBar
    {
        private readonly Bars _bars;
        private bool _visible;

        public Bar(Bars bars, string name)
        {
            _bars = bars;
            Name = name;
            Controls = new BarControls(bars);
        }

        public string Name { get; }
        public BarControls Controls { get; }
        CommandBarControls CommandBar.Controls => Controls;

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; _bars.OnChanged(); }
        }

        public void Delete()
        {
            _bars.Remove(this);
            _bars.OnChanged();
        }
    }

    /// <summary>The controls of a bar or popup.</summary>
    internal sealed class BarControls : List<BarControl>, CommandBarControls
    {
        private readonly Bars _bars;

        public BarControls(Bars bars) { _bars = bars; }

        CommandBarControl CommandBarControls.this[object Index] => Bars.Pick(this, Index, c => c.Caption);

        /// <summary>A popup or a button; Id 1 unless given.</summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            // Every type but a popup becomes a button here, and Parameter, Before and Temporary
            // are ignored, so the new control always goes last; in Office, Before places it ahead
            // of the control at that index, and other types such as combo boxes are made as asked.
            BarControl control = Type is MsoControlType && (MsoControlType)Type == MsoControlType.msoControlPopup
                ? (BarControl)new BarPopup(_bars, this) : new BarButton(_bars, this);
            control.Id = Id is int ? (int)Id : 1;
            Add(control);
            _bars.OnChanged();
            return control;
        }

        public IEnumerable<BarControl> All() => this.SelectMany(c => new[] { c }.Concat((c as BarPopup)?.Controls.All() ?? new BarControl[0]));
    }

    /// <summary>What buttons and popups share.</summary>
    internal abstract class BarControl : CommandBarControl
    {
        private readonly Bars _bars;
        private readonly BarControls _parent;
        private string _caption = string.Empty;

        protected BarControl(Bars bars, BarControls parent)
        {
            _bars = bars;
            _parent = parent;
        }

        public int Id { get; set; }

        public string Caption
        {
            get { return _caption; }
            set { _caption = value ?? string.Empty; _bars.OnChanged(); }
        }

        public void Delete(object Temporary)
        {
            _parent.Remove(this);
            _bars.OnChanged();
        }

        public abstract void Execute();
    }

    /// <summary>A button, whose Execute raises Click.</summary>
    internal sealed class BarButton : BarControl, CommandBarButton
    {
        public BarButton(Bars bars, BarControls parent) : base(bars, parent) { }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public override void Execute()
        {
            bool cancel = false;
            Click?.Invoke(this, ref cancel);
        }
    }

    /// <summary>A popup of more controls.</summary>
    internal sealed class BarPopup : BarControl, CommandBarPopup
    {
        public BarPopup(Bars bars, BarControls parent) : base(bars, parent) { Controls = new BarControls(bars); }

        public BarControls Controls { get; }
        CommandBarControls CommandBarPopup.Controls => Controls;
        public override void Execute() { }
    }
}
