/*
 * Gives Outlook the add-in's toolbars and buttons and takes them away again. Outlook calls
 * OnConnection first, which builds the helper and the controller; OnStartupComplete, which uses
 * them, then adds the explorer toolbar and subscribes to new inspectors. Each mail inspector gets
 * its own toolbar and one button, chosen by whether the mail was sent. A wrapper holds that button
 * and stays in a dictionary under its Id until the inspector's close event removes the wrapper and
 * deletes its toolbar. OnBeginShutdown unsubscribes and has the helper delete every button and bar
 * it created.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using NorteNor.Helpers;
using NorteNor.OutlookAPI;

namespace NorteNor
{
    /// <summary>
    /// The class Outlook starts: builds the helper and the controller, puts the add-in's tool bars
    /// and buttons on the explorer and on each mail inspector, and takes them away again.
    /// </summary>
    [ComVisible(true)]
    [Guid("5C8D2F4E-3B7A-4E19-9A61-2D0F7C4B8E13")]
    [ProgId("NorteNor.Connect")]
    public class Connect : IDTExtensibility2
    {
        protected static readonly ILog Log = LogHelper.GetLog();

        public static class Constants
        {
            public const string ToolBarName = "NorteNor";
            public const string AddToTelretor = "Add to Telretor";
            public const string SendAndAddToTelretor = "Send and Add to Telretor";
            public const string Settings = "Settings";
            public const string About = "About";
        }

        #region Fields

        private Application _application;
        private OutlookHelper _helper;
        private Controller _controller;
        /// <summary>
        /// Held so that OnBeginShutdown unsubscribes from the same collection object that
        /// NewInspector was attached to.
        /// </summary>
        private Inspectors _inspectors;

        // Kept so the buttons, and so their Click handlers, live as long as the add-in.
        private CommandBarButton _bAddToTelretor;
        private CommandBarButton _bSettings;
        private CommandBarButton _bAbout;

        /// <summary>
        /// Keyed by each wrapper's Id, the value InspectorClosed receives. An entry keeps that
        /// inspector's buttons, and so their Click handlers, referenced until the inspector closes.
        /// </summary>
        private readonly Dictionary<Guid, ControlsOnInspectorWrapper> _inspectorWrappers = new Dictionary<Guid, ControlsOnInspectorWrapper>();

        #endregion

        #region IDTExtensibility2

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            Log.Info("OnConnection");
            // Throws InvalidCastException if the host object is not an Outlook Application.
            _application = (Application)application;
            _helper = new OutlookHelper(_application);
            _controller = new Controller(_helper);
        }

        public void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
        {
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
            Log.Info("OnStartupComplete");
            // Without an active explorer no explorer toolbar is made and the three button fields
            // stay null. Inspector buttons are still set up below.
            if (!_helper.NoActiveExplorer)
            {
                // The buttons below name the same ToolBarName, so the bar is added before them.
                _helper.AddCommandBar(Constants.ToolBarName);

                _bAddToTelretor = _helper.AddButton<CommandBarButton>(Constants.ToolBarName, Constants.AddToTelretor);
                _bAddToTelretor.Click += AddSelectionToTelretor;

                _bSettings = _helper.AddButton<CommandBarButton>(Constants.ToolBarName, Constants.Settings);
                _bSettings.Click += (CommandBarButton ctrl, ref bool cancelDefault) => _controller.ShowSettings();

                _bAbout = _helper.AddButton<CommandBarButton>(Constants.ToolBarName, Constants.About);
                _bAbout.Click += (CommandBarButton ctrl, ref bool cancelDefault) => _controller.ShowAbout();
            }

            _inspectors = _application.Inspectors;
            _inspectors.NewInspector += NewInspector;
        }

        public void OnBeginShutdown(ref Array custom)
        {
            Log.Info("OnBeginShutdown");
            // _inspectors is set only in OnStartupComplete, so this guards a shutdown that comes
            // before it has run.
            if (_inspectors != null)
            {
                _inspectors.NewInspector -= NewInspector;
            }

            // Buttons are removed before the bars that hold them.
            _helper.DeleteAllCreatedButtons();
            _helper.DeleteAllCreatedCommandBars();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Does nothing when no mail is selected.
        /// </summary>
        private void AddSelectionToTelretor(CommandBarButton ctrl, ref bool cancelDefault)
        {
            // Selected items that are not MailItem, such as contacts or meetings, are skipped. A
            // selection of only such items leaves the list empty, and no workflow starts.
            var mailItems = new List<MailItem>();
            foreach (object item in _application.ActiveExplorer().Selection)
            {
                var mailItem = item as MailItem;
                if (mailItem != null)
                {
                    mailItems.Add(mailItem);
                }
            }

            if (mailItems.Count > 0)
            {
                _controller.StartAddToTelretorWorkflow(mailItems);
            }
        }

        /// <summary>
        /// A draft gets "Send and Add to Telretor", a sent or received mail "Add to Telretor".
        /// </summary>
        private void NewInspector(Inspector inspector)
        {
            // Inspectors that are not showing a mail get no toolbar and no wrapper.
            var mailItem = inspector.CurrentItem as MailItem;
            if (mailItem == null)
            {
                return;
            }

            var wrapper = new ControlsOnInspectorWrapper(inspector);
            wrapper.CbAutodeskInspectorPanel = _helper.AddCommandBar(inspector, Constants.ToolBarName);

            // A mail still being composed has Sent false and gets the send-and-add button. A sent
            // or received mail gets the plain add button.
            if (mailItem.Sent)
            {
                wrapper.BMailAddToTelretor = _helper.AddButton<CommandBarButton>(inspector, Constants.ToolBarName, Constants.AddToTelretor);
                // The lambda captures this inspector's mailItem, so the button always acts on the
                // mail the inspector opened with.
                wrapper.BMailAddToTelretor.Click += (CommandBarButton ctrl, ref bool cancelDefault) =>
                    _controller.StartAddToTelretorWorkflow(new List<MailItem> { mailItem });
            }
            else
            {
                wrapper.BMailSendAndAdd = _helper.AddButton<CommandBarButton>(inspector, Constants.ToolBarName, Constants.SendAndAddToTelretor);
                wrapper.BMailSendAndAdd.Click += (CommandBarButton ctrl, ref bool cancelDefault) =>
                    _controller.StartSendAndAddToTelretorWorkflow(mailItem);
            }

            wrapper.OnInspectorClose += InspectorClosed;
            // The indexer replaces an entry with the same Id where Add would throw.
            _inspectorWrappers[wrapper.Id] = wrapper;
        }

        private void InspectorClosed(Guid id)
        {
            ControlsOnInspectorWrapper wrapper;
            // An Id that is unknown or already removed is ignored, so a second close event does
            // nothing.
            if (_inspectorWrappers.TryGetValue(id, out wrapper))
            {
                _helper.DeleteCommandBar(wrapper.CbAutodeskInspectorPanel);
                _inspectorWrappers.Remove(id);
            }
        }

        #endregion
    }
}
