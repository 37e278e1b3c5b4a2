/*
 * Wraps an Outlook application object so the add-in can add and remove toolbars and buttons on
 * explorer and inspector windows, and can resolve SMTP addresses for recipients and the current
 * user. The constructor captures the active explorer and its command bars, registers the new
 * object as the static Instance, and parses the application version. The static address methods
 * read Instance.IsNotOutlook2003, so a helper must be constructed before they are called. Bars and
 * controls created on explorers are recorded in a private ButtonStorage keyed by name, so they can
 * be removed in bulk later. Address lookup tries PropertyAccessor, then Exchange user or list
 * objects or a MAPI raw helper, and finally falls back to a fixed placeholder address.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Core;
using NorteNor.Helpers;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.CSharp;


namespace NorteNor.OutlookAPI
{
    public class OutlookHelper
    {
        protected static readonly ILog Log = LogHelper.GetLog();
        /// <summary>
        /// Assigned by each constructor call, so it refers to the most recently built helper; it
        /// stays null until the first one exists.
        /// </summary>
        private static OutlookHelper _instance = null;
        #region Constants

        public class Constants
        {
            public const string MapiNamespaceName = "MAPI";
            /// <summary>
            /// Returned by GetRecipientAddress when every lookup path ends with a null or empty
            /// address, so callers never receive an empty string.
            /// </summary>
            public const string NotRetrievedEmailAddress = "UnableToRetrieveAddress@mail.example";

            /// <summary>
            /// Compared with AddressEntry.Type to decide whether the Exchange lookup branch is
            /// taken.
            /// </summary>
            public const string AddressEntryTypeExchange = "EX";

            public class ErrorCodes
            {
                public const int ExplorerClosedException = -1594753015;
            }
        }

        #endregion

        #region Private Fields

        readonly Microsoft.Office.Interop.Outlook.Application _app;
        /// <summary>
        /// Captured once in the constructor and never refreshed; null when ActiveExplorer returned
        /// nothing at that moment.
        /// </summary>
        readonly Microsoft.Office.Interop.Outlook.Explorer _activeExplorer;
        /// <summary>
        /// Set only when an explorer was present, and read only by the public DeleteButton
        /// overloads, which check NoActiveExplorer first.
        /// </summary>
        readonly Microsoft.Office.Core.CommandBars _activeExplorerCommandBars;

        /// <summary>
        /// Records what this helper created on explorers so the DeleteAll methods can undo it;
        /// controls added on inspectors are not recorded.
        /// </summary>
        readonly ButtonStorage _buttonStorage;

        /// <summary>
        /// Stays null when the version string is empty or cannot be parsed.
        /// </summary>
        private Version _outlookVersion;

        #endregion

        #region Public Fields

        public static OutlookHelper Instance
        {
            get { return _instance; }
        }

        public Microsoft.Office.Interop.Outlook.Application App
        {
            get
            {
                return _app;
            }
        }

        public Version OutlookVersion
        {
            get
            {
                return _outlookVersion;
            }
        }

        public bool IsNotOutlook2003
        {
            get
            {
                // A version string whose major part is 12 gives true and one starting with 11
                // gives false; an unknown (null) version also gives false, so callers then take
                // the older-version path.
                return _outlookVersion != null && _outlookVersion.Major > 11;
            }
        }

        public bool NoActiveExplorer
        {
            get
            {
                return _activeExplorer == null;
            }
        }

        #endregion

        #region Constructors

        public OutlookHelper(Microsoft.Office.Interop.Outlook.Application outlookApp)
        {
            Log.Info("public OutlookHelper(Microsoft.Office.Interop.Outlook.Application outlookApp)");

            _buttonStorage = new ButtonStorage();

            _app = outlookApp;
            // ActiveExplorer may return null, in which case the explorer-based overloads below
            // either throw or quietly do nothing.
            _activeExplorer = _app.ActiveExplorer();
            if (_activeExplorer != null)
            {
                _activeExplorerCommandBars = _activeExplorer.CommandBars;
            }


            // Set before the version is parsed, so Instance points at this object even when the
            // early return below is taken.
            _instance = this;

            string version = _app.Version;

            Log.InfoFormat("version = {0}", version);

            if (!string.IsNullOrEmpty(version))
            {
                Log.Info("Version.TryParse(version, out _outlookVersion);");
                // TryParse leaves the out value null on failure, which the following check relies
                // on.
                Version.TryParse(version, out _outlookVersion);

                if (_outlookVersion == null)
                {
                    Log.Info("_outlookVersion == null");
                    // Leaves _outlookVersion null, so IsNotOutlook2003 reports false.
                    return;
                }

                Log.InfoFormat("Version: Major {0} Minor {1} Build {2}", _outlookVersion.Major, _outlookVersion.Minor, _outlookVersion.Build);
            }
            else
            {
                _outlookVersion = null;
            }
        }

        #endregion

        #region Toolbars

        public CommandBar AddCommandBar(string toolBarName)
        {
            // With no active explorer the null argument ends up cast to Inspector, and the
            // resulting exception is caught, so the call returns null.
            return AddCommandBar(_activeExplorer, toolBarName);
        }

        public CommandBar AddCommandBar(Explorer explorer, string toolBarName)
        {
            return AddCommandBar((object)explorer, toolBarName);
        }

        public CommandBar AddCommandBar(Inspector inspector, string toolBarName)
        {
            return AddCommandBar((object)inspector, toolBarName);
        }

        /// <summary>
        /// Replaces any existing bar of the same name rather than adding a duplicate, adds the new
        /// bar at the top as a temporary bar (the final true), and makes it visible. Any exception
        /// along the way returns null instead of throwing.
        /// </summary>
        private CommandBar AddCommandBar(object explorerOrInspector, string toolBarName)
        {
            CommandBar commandBar = null;
            try
            {
                var commandBars = explorerOrInspector is Explorer
                    ? ((Explorer)explorerOrInspector).CommandBars
                    : ((Inspector)explorerOrInspector).CommandBars;
                
                // Deleting first keeps repeated calls from stacking up bars of the same name.
                DeleteCommandBar(commandBars, toolBarName);

                object optional = Missing.Value;
                commandBar = commandBars.Add(toolBarName, MsoBarPosition.msoBarTop, optional, true);

                commandBar.Visible = true;

                var explorer = explorerOrInspector as Explorer;
                if (explorer != null)
                {
                    // Only explorer bars are tracked, keyed by name, so adding a second bar with
                    // the same name replaces the stored reference.
                    _buttonStorage.AddedCommandBars[toolBarName] = commandBar;
                }

                return commandBar;

            }
            catch
            {
                return null;
            }
        }

        public void DeleteCommandBar(string toolBarName)
        {
            // Does nothing when no explorer was active at construction.
            if (_activeExplorer != null)
            {
                DeleteCommandBar(_activeExplorer.CommandBars, toolBarName);
            }
        }

        /// <summary>
        /// Looks the bar up by name and deletes it; every exception is swallowed, so callers get no
        /// sign of whether a bar was found.
        /// </summary>
        private void DeleteCommandBar(CommandBars commandBars, string toolBarName)
        {
            try
            {
                CommandBar commandBar = commandBars[toolBarName];
                commandBar.Delete();
            }
            catch
            {
            }
        }

        public void DeleteCommandBar(CommandBar commandBar)
        {
            if (commandBar != null)
            {
                try
                {
                    commandBar.Delete();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Entries are left in AddedCommandBars afterwards, so a second call attempts the same
        /// deletes again, with failures swallowed.
        /// </summary>
        public void DeleteAllCreatedCommandBars()
        {
            foreach (var button in _buttonStorage.AddedCommandBars)
            {
                DeleteCommandBar(button.Value);
            }
        }

        /// <summary>
        /// A T of CommandBarButton creates a plain button and every other T creates a popup, so T
        /// must match the control type or the cast fails. Errors are shown in a message box and
        /// null is returned; if the add succeeds but setting Caption fails, the uncaptioned control
        /// is returned. Controls added here are not recorded in ButtonStorage.
        /// </summary>
        public T AddButtonToPopup<T>(CommandBarPopup barPopup, string caption) where T : class, CommandBarControl
        {
            T commandBarButton = null;
            try
            {
                var type = typeof(T) == typeof(CommandBarButton) ? MsoControlType.msoControlButton : MsoControlType.msoControlPopup;

                commandBarButton = (T)barPopup.Controls.Add(type, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                commandBarButton.Caption = caption;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString(), string.Format("Unable to add '{0}' button", caption));
            }
            return commandBarButton;
        }

        public T AddButton<T>(string caption) where T : class, CommandBarControl
        {
            if (_activeExplorer == null)
            {
                throw new InvalidOperationException("This method could be only called when NoActiveExplorer is False");
            }

            // Falls back to the toolbar named "Standard" of the active explorer.
            return AddButton<T>(_activeExplorer, "Standard", caption);
        }

        public T AddButton<T>(string toolBar, string caption) where T : class, CommandBarControl
        {
            if (_activeExplorer == null)
            {
                throw new InvalidOperationException("This method could be only called when NoActiveExplorer is False");
            }

            return AddButton<T>(_activeExplorer, toolBar, caption);
        }

        public T AddButton<T>(Explorer explorer, string toolBar, string caption) where T : class, CommandBarControl
        {
            return AddButton<T>((object)explorer, toolBar, caption);
        }

        public T AddButton<T>(Inspector inspector, string toolBar, string caption) where T : class, CommandBarControl
        {
            return AddButton<T>((object)inspector, toolBar, caption);
        }

        /// <summary>
        /// Removes any control already on the toolbar with this caption, appends a new one, and for
        /// explorers records it so DeleteAllCreatedButtons can remove it. Example: adding "Send" to
        /// "Standard" on an explorer captioned "Inbox" stores it at
        /// Explorers["Inbox"].CommandBars["Standard"].Controls["Send"]. Failures are shown in a
        /// message box and yield null.
        /// </summary>
        private T AddButton<T>(object explorerOrInspector, string toolBar, string caption) where T : class, CommandBarControl
        {
            T commandBarButton = null;
            try
            {
                var commandBars = explorerOrInspector is Explorer
                    ? ((Explorer) explorerOrInspector).CommandBars
                    : ((Inspector) explorerOrInspector).CommandBars;

                // The exception returned by DeleteButton is ignored, so a missing old control does
                // not stop the add.
                DeleteButton(commandBars, toolBar, caption); // old button is deleted

                var type = typeof(T) == typeof(CommandBarButton) ? MsoControlType.msoControlButton : MsoControlType.msoControlPopup;

                // Looks the toolbar up by name; an unknown name makes this throw and the catch
                // below shows the message.
                commandBarButton = (T)commandBars[toolBar].Controls.Add(type, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                commandBarButton.Caption = caption;

                var explorer = explorerOrInspector as Explorer;
                if (explorer != null)
                {
                    // The explorer caption is read now, so a later change of caption puts the next
                    // control under a different key.
                    _buttonStorage.GetOrCreate(explorer.Caption).GetOrCreate(toolBar).Controls[caption] = commandBarButton;
                }

            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString(), string.Format("Unable to add '{0}' button", caption));
            }
            return commandBarButton;
        }

        public void DeleteButton(CommandBarButton but)
        {
            if (but != null)
            {
                try
                {
                    but.Delete(Missing.Value);
                }
                catch
                {
                }
            }
        }

        public void DeleteButton(string name)
        {
            DeleteButton("Standard", name);
        }

        /// <summary>
        /// Uses the command bars captured at construction rather than looking up the current active
        /// explorer again.
        /// </summary>
        public void DeleteButton(string toolbarName, string name)
        {
            if (!NoActiveExplorer)
            {
                DeleteButton(_activeExplorerCommandBars, toolbarName, name);
            }
        }

        /// <summary>
        /// Tries the named control first as a button and then as a popup, deleting whichever cast
        /// succeeds. It returns the exception from the popup attempt, or null when one of the two
        /// deletes worked.
        /// </summary>
        private Exception DeleteButton(CommandBars commandBars, string toolbarName, string name)
        {
            Exception exception = null;
            try
            {
                var cm = (CommandBarButton)commandBars[toolbarName].Controls[name];
                cm.Delete(Missing.Value);
            }
            catch
            {
                try
                {
                    var cmp = (CommandBarPopup)commandBars[toolbarName].Controls[name];
                    cmp.Delete(Missing.Value);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            }

            return exception;
        }



        /// <summary>
        /// Walks explorer, toolbar and control levels, deleting every recorded control and ignoring
        /// individual failures, then clears the storage so later calls have nothing to delete. Bars
        /// in AddedCommandBars are not touched.
        /// </summary>
        public void DeleteAllCreatedButtons()
        {
            foreach (var explorerButtons in _buttonStorage.Explorers)
            {
                foreach (var commandBarButtons in explorerButtons.Value.CommandBars)
                {
                    foreach (var control in commandBarButtons.Value.Controls)
                    {
                        try
                        {
                            control.Value.Delete(Missing.Value);
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }

            _buttonStorage.Explorers.Clear();
        }

        /// <summary>
        /// Two-level index of created controls (explorer caption, then toolbar name, then control
        /// caption) plus a flat map of created bars by name; the GetOrCreate methods add an empty
        /// level on first use.
        /// </summary>
        private class ButtonStorage
        {
            public ButtonStorageExplorer GetOrCreate(string explorerCaption)
            {
                ButtonStorageExplorer explorerInstance;
                if (!Explorers.TryGetValue(explorerCaption, out explorerInstance))
                {
                    explorerInstance = new ButtonStorageExplorer();
                    Explorers.Add(explorerCaption, explorerInstance);
                }

                return explorerInstance;
            }

            public readonly Dictionary<string, ButtonStorageExplorer> Explorers = new Dictionary<string, ButtonStorageExplorer>();
            public readonly Dictionary<string, CommandBar> AddedCommandBars = new Dictionary<string, CommandBar>();

            public class ButtonStorageExplorer
            {
                public ButtonStorageCommandBar GetOrCreate(string commandBarCaption)
                {
                    ButtonStorageCommandBar commandBarInstance;
                    if (!CommandBars.TryGetValue(commandBarCaption, out commandBarInstance))
                    {
                        commandBarInstance = new ButtonStorageCommandBar();
                        CommandBars.Add(commandBarCaption, commandBarInstance);
                    }

                    return commandBarInstance;
                }

                public readonly Dictionary<string, ButtonStorageCommandBar> CommandBars = new Dictionary<string, ButtonStorageCommandBar>();
            }

            public class ButtonStorageCommandBar
            {
                public readonly Dictionary<string, CommandBarControl> Controls = new Dictionary<string, CommandBarControl>();
            }
        }

        #endregion

        #region Sending Email definitely Outlook 2003

        // http://support.microsoft.com/kb/831878
        public static string SetOutlook2003NewEmailAccount(string accountName, MailItem mailItem)
        {
            // Selects the sending account by finding the popup control with ID 31224 on the mail
            // item's inspector and executing the first entry whose parsed name matches
            // accountName. It returns that name, or an empty string when there is no inspector, no
            // popup or no match.
            Log.Info("Entering public static string SetOutlook2003NewEmailAccount(string accountName, MailItem mailItem)");

            Log.Info("Inspector oli = mailItem.GetInspector;");
            Inspector oli = mailItem.GetInspector;
            if (oli != null)
            {
                Log.Info("oli != null");
                CommandBars commandBars = oli.CommandBars;
                CommandBarPopup cbp = (CommandBarPopup)commandBars.FindControl(Type.Missing, 31224, Missing.Value, Missing.Value);
                if (cbp != null)
                {
                    Log.Info("cbp != null");
                    foreach (CommandBarControl mc in cbp.Controls)
                    {
                        Log.InfoFormat("mc.Caption = {0}", mc.Caption);
                        // Captions are numbered ("&1 Account Name"): the text after the first space
                        // is the account name. Captions without a space are compared unchanged.
                        int intLoc = mc.Caption.IndexOf(" ");


                        string strAccountBtnName;
                        if (intLoc >= 0)
                        {
                            Log.Info("intLoc >= 0");
                            strAccountBtnName = mc.Caption.Substring(intLoc + 1);

                            Log.InfoFormat("strAccountBtnName = {0}", strAccountBtnName);
                        }
                        else
                        {
                            Log.Info("intLoc < 0");
                            strAccountBtnName = mc.Caption;
                        }

                        Log.InfoFormat("accountName = {0}", accountName);

                        // A null or empty accountName matches the first entry, so the first listed
                        // account is executed.
                        if (string.IsNullOrEmpty(accountName) || strAccountBtnName == accountName)
                        {
                            Log.Info("mc.Execute();");
                            mc.Execute();
                            return strAccountBtnName;
                        }
                    }
                }
                else
                {
                    Log.Info("cbp == null");
                }
            }
            else
            {
                Log.Info("oli == null");
            }

            return String.Empty;
        }

        private static string GetSMTPAddress(Recipient recip)
        {
            // Throws ArgumentNullException for a null recipient and returns null for an unresolved
            // one. Otherwise it reads the SMTP address through the recipient's PropertyAccessor,
            // and any exception from that read also gives null.
            Log.Info("Entering private static string GetSMTPAddress(Recipient recip)");
            if (recip == null)
            {
                Log.Info("recip == null");
                Log.Info("throw new ArgumentNullException();");
                throw new ArgumentNullException();
            }
            Log.Info("recip != null");

            if (!recip.Resolved)
            {
                Log.Info("!recip.Resolved");
                return null;
            }
            Log.Info("recip.Resolved");

            const string PR_SMTP_ADDRESS =
                "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
            PropertyAccessor pa = recip.PropertyAccessor;

            try
            {
                Log.Info("string smtpAddress = pa.GetProperty(PR_SMTP_ADDRESS).ToString();");
                string smtpAddress = pa.GetProperty(PR_SMTP_ADDRESS).ToString();
                Log.InfoFormat("smtpAddress = {0}", smtpAddress);
                return smtpAddress;
            }
            catch
            {
                Log.Info("catch return null");
                return null;
            }
        }

        /// <summary>
        /// Resolves the recipient first, because an unresolved recipient yields no address. It then
        /// tries PropertyAccessor on newer versions, then the Exchange user, list or MAPI raw route
        /// for Exchange entries, or Recipient.Address for other entries, and substitutes the
        /// placeholder when the result is still empty. It reads OutlookHelper.Instance, so a helper
        /// must already be constructed.
        /// </summary>
        public static string GetRecipientAddress(Recipient recipient)
        {
            Log.Info("Entering public static string GetRecipientAddress(Recipient recipient)");

            string address = string.Empty;
 
            Log.Info("if (!recipient.Resolved)");
            // if the recipient is not resolved, reolve him because you can not retrieve eMail address of an unresolved User
            if (!recipient.Resolved)
            {
                Log.Info("recipient.Resolve();");
                // The return value of Resolve is not checked; a recipient that stays unresolved
                // simply gets no address from GetSMTPAddress.
                recipient.Resolve();
            }

            if (OutlookHelper.Instance.IsNotOutlook2003)
            {
                Log.Info("OutlookHelper.Instance.IsNotOutlook2003");

                address = GetSMTPAddress(recipient);
            }

            // A null from GetSMTPAddress also counts as empty, so Outlook 2003 and failed property
            // reads both fall through to the address entry.
            if (string.IsNullOrEmpty(address))
            {
                Log.Info("string.IsNullOrEmpty(address)");

                // Check to see if this recipient is an Exchange User
                Log.Info("ddressEntry addressEntry = recipient.AddressEntry;");
                AddressEntry addressEntry = recipient.AddressEntry;
                if (addressEntry.Type == Constants.AddressEntryTypeExchange)
                {
                    Log.Info("addressEntry.Type == Constants.AddressEntryTypeExchange");

                    // Log Exchange Email Address.
                    try
                    {
                        Log.InfoFormat("addressEntry.Address = {0}", addressEntry.Address ?? string.Empty);
                        Log.InfoFormat("addressEntry.Name = {0}", addressEntry.Name ?? string.Empty);
                        Log.InfoFormat("addressEntry.DisplayType = {0}", addressEntry.DisplayType);
                        Log.InfoFormat("addressEntry.Class = {0}", addressEntry.Class);
                        Log.InfoFormat("addressEntry.ID = {0}", addressEntry.ID);
                    }
                    catch (Exception exception)
                    {
                        Log.Info("retrieving of addressEntry.Address or addressEntry.Name failed");
                        Log.Info(exception.ToString());
                    }

                    if (OutlookHelper.Instance.IsNotOutlook2003)
                    {
                        Log.InfoFormat("addressEntry.AddressEntryUserType = {0}", addressEntry.AddressEntryUserType);
                        // Local and remote Exchange users both take their primary SMTP address
                        // from the ExchangeUser object.
                        if (addressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry || addressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                        {
                            Log.Info("if (addressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry)");
                            address = addressEntry.GetExchangeUser().PrimarySmtpAddress;
                        }
                        // AddressEntryUserType is DistributionList (possible SMTP addreses)
                        else
                        {
                            Log.Info("else");
                            Log.InfoFormat("addressEntry.AddressEntryUserType (int) = {0}", (int)addressEntry.AddressEntryUserType);
                            Log.Info("ExchangeDistributionList distributionList = addressEntry.GetExchangeDistributionList();");
                            // A null list leaves address as it was, so the placeholder is
                            // substituted at the end.
                            ExchangeDistributionList distributionList = addressEntry.GetExchangeDistributionList();

                            // Try to retrieve the Email address.
                            if (distributionList != null)
                            {
                                Log.Info("address = distributionList.PrimarySmtpAddress;");
                                address = distributionList.PrimarySmtpAddress;
                            }
                        }
                    }
                    // Outlook 2003 and earlier
                    else
                    {
                        // Taken whenever IsNotOutlook2003 is false, which includes the case where
                        // the version could not be parsed.
                        address = GetExchangeSmtpAddressForOutlook2003UsingMapiRaw(addressEntry);
                    }
                }
                else
                {
                    Log.Info("addressEntry.Type != Constants.AddressEntryTypeExchange");

                    address = recipient.Address;
                }
            }


            Log.Info("Almose Leaving public static string GetRecipientAddress(Recipient recipient)");
            Log.InfoFormat("address = {0} Constants.NotRetrievedEmailAddress = {1}", address, Constants.NotRetrievedEmailAddress);

            // Converts null or empty into NotRetrievedEmailAddress.
            address = !string.IsNullOrEmpty(address) ? address : Constants.NotRetrievedEmailAddress;

            return address;
        }

        /// <summary>
        /// Passes the raw MAPI object to the MAPIRaw helper, choosing the distribution-list call
        /// for public and private lists and the recipient call for every other display type. It
        /// returns an empty string when MAPIOBJECT is null or the helper throws.
        /// </summary>
        private static string GetExchangeSmtpAddressForOutlook2003UsingMapiRaw(AddressEntry addressEntry)
        {
            string address = string.Empty;

            Log.Info("object obj = addressEntry.MAPIOBJECT;");
            Object obj = addressEntry.MAPIOBJECT;
            if (obj != null)
            {
                Log.Info("obj != null");

                try
                {
                    Log.Info("MAPIRaw.CMapiRaw raw = new MAPIRaw.CMapiRaw();");
                    MAPIRaw.CMapiRaw raw = new MAPIRaw.CMapiRaw();

                    if (addressEntry.DisplayType == OlDisplayType.olDistList || addressEntry.DisplayType == OlDisplayType.olPrivateDistList)
                    {
                        Log.Info("address = raw.GetDistributionListSMTPAddress(obj);");
                        address = raw.GetDistributionListSMTPAddress(obj);
                    }
                    else
                    {
                        Log.Info("address = raw.GetRecipientSMTPAddress(obj);");
                        address = raw.GetRecipientSMTPAddress(obj);
                    }

                    Log.InfoFormat("address = {0}", address);
                }
                catch (Exception exception)
                {
                    Log.Info(exception.ToString());
                }

            }

            return address;
        }

        /// <summary>
        /// Reads the current user's entry ID, logs on to the MAPI namespace and converts that ID
        /// back to an address entry to get its Exchange user. It returns an empty string when there
        /// is no current user or the entry is not an Exchange user.
        /// </summary>
        public string GetCurrentUserSmtpAddress()
        {
            Log.Info("Entering public string GetCurrentUserSmtpAddress()");

            string result = string.Empty;

            Log.Info("Recipient recipient = _app.GetNamespace(Constants.MapiNamespaceName).CurrentUser;");
            Recipient recipient = _app.GetNamespace(Constants.MapiNamespaceName).CurrentUser;
            if (recipient != null)
            {
                Log.Info("recipient != null");

                string entryId = recipient.EntryID;

                Log.InfoFormat("entryId = {0}", entryId);

                NameSpace nameSpace = _app.GetNamespace(Constants.MapiNamespaceName);
                Log.Info("nameSpace.Logon(string.Empty, string.Empty, false, false);");
                // Uses an empty profile and password, shows no logon dialog and asks for no new
                // session.
                nameSpace.Logon(string.Empty, string.Empty, false, false);

                Log.Info("result = nameSpace.GetAddressEntryFromID(entryId).GetExchangeUser().PrimarySmtpAddress;");
                // The result is read through GetExchangeUser, so it is meaningful only for an
                // Exchange account; for any other account it stays empty.
                ExchangeUser exchangeUser = nameSpace.GetAddressEntryFromID(entryId).GetExchangeUser();
                if (exchangeUser != null)
                {
                    result = exchangeUser.PrimarySmtpAddress;
                }

            }
            else
            {
                Log.Info("recipient == null");
            }

            Log.InfoFormat("result = {0}", result);
            Log.Info("Leaving public string GetCurrentUserSmtpAddress()");

            return result;
        }

        

        #endregion
    }
}
