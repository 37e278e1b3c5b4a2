/*
 * Runs the add-in's user flows against a single PluginSettings instance that is loaded from the
 * registry at construction. ShowSettings edits and saves those settings.
 * StartAddToTelretorWorkflow checks the credentials and shows a login dialog if they fail, fetches
 * the project list, lets the user pick a project and a note, then hands the mails to a worker
 * behind a progress form. StartSendAndAddToTelretorWorkflow first fixes the sending account, which
 * differs for Outlook 2003 and newer versions. It saves the mail, runs the add workflow, and sends
 * the mail only if that workflow returns true. Credentials entered without "remember me" are
 * cleared from the shared settings when the add workflow ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NorteNor.Bo;
using NorteNor.TelretorApi;
using NorteNor.Forms;
using NorteNor.OutlookAPI;
using Microsoft.Office.Interop.Outlook;
using System.Threading;
using Extensibility;
using NorteNor.Progress;
using NorteNor.Helpers;

namespace NorteNor
{
    public class Controller
    {
        /// <summary>
        /// One logger shared by every Controller instance.
        /// </summary>
        protected static readonly ILog Log = LogHelper.GetLog();
        #region Variables

        /// <summary>
        /// Supplies the Outlook version check (IsNotOutlook2003) and the Application object used to
        /// reach session accounts and the current user.
        /// </summary>
        private OutlookHelper _helper;
        
        private readonly ApiHelper _apiHelper;
        
        /// <summary>
        /// The same object is handed to frmSettings and the saving worker, so SaveToRegistry after
        /// a dialog writes whatever that object holds at that moment.
        /// </summary>
        private PluginSettings _pluginSettings;

        /// <summary>
        /// Written by StartSendAndAddToTelretorWorkflow: emptied for newer Outlook, and set to the
        /// resolved sender address for Outlook 2003. It is public static, so it stays readable
        /// outside this instance after the method returns.
        /// </summary>
        public static string SenderEmailAddressOutlook2003 = string.Empty;

        #endregion

        #region Public

        /// <summary>
        /// Initializes Controller class.
        /// </summary>
        /// <param name="helper"></param>
        public Controller(OutlookHelper helper)
        {
            LogHelper.Configure();

            _helper = helper;

            _apiHelper = new ApiHelper();

            _pluginSettings = new PluginSettings();

            // LoadFromRegistry reports failure by returning the exception rather than throwing,
            // and null means success. On failure the error is shown and construction still
            // completes with whatever settings were loaded.
            System.Exception ex = _pluginSettings.LoadFromRegistry();

            if (ex != null)
            {
                ErrorHelper.SettingsLoadError(ex);
            }
        }

        public void ShowAbout()
        {
            var form = new frmAbout();

            form.ShowDialog();
        }

        public void ShowSettings()
        {
            var form = new frmSettings(_pluginSettings);

            form.ChangeMode(frmSettings.Mode.Settings);

            form.ShowDialog();

            // Only OK triggers the registry write; after a cancel nothing is written to the
            // registry.
            if (form.DialogResult == DialogResult.OK)
            {
                Log.Info("Saving credentials (except password) to registry.");

                System.Exception ex = _pluginSettings.SaveToRegistry();  // Save document library url, email and user domain to registry

                if (ex != null)
                {
                    Log.InfoFormat("Failed to save settings to registry{0}Exception Details:{0}{1}", Environment.NewLine, ex.ToString());

                    ErrorHelper.SettingsSaveError(ex);
                }
            }
        }
        
        /// <summary>
        /// Returns the worker's result. The early exits (cancelled login, API error, empty project
        /// list, cancelled project form) leave mailsSaved false, and errors are shown to the user
        /// here rather than thrown.
        /// </summary>
        public bool StartAddToTelretorWorkflow(List<MailItem> mailItems)
        {
            bool mailsSaved = false;
            
            // These two flags drive the finally block. If the stored credentials were already
            // valid, passedCredentialsCheck stays false and nothing is cleared afterwards.
            bool passedCredentialsCheck = false;

            bool rememberMeChecked = false;

            try
            {
                // AreUserCredentialsValid calls the API with the current settings; a failing check
                // leads to the login dialog instead of aborting.
                Log.InfoFormat("Starting Add To Telretor workflow for {0} mail items", mailItems.Count);

                /*
                 * Check if user is logged in by credentials check with 'dummy' method.
                 */
                if (!AreUserCredentialsValid(_pluginSettings))
                {
                    Log.Info("Credentials are invalid. Showing Settings form.");

                    /*
                     * If credentials are not set or invalid 
                     * show Settings dialog in Login mode.
                     */
                    var frm = new frmSettings(_pluginSettings);

                    frm.ChangeMode(frmSettings.Mode.Login);

                    // A cancelled login returns false through the finally block, where the flags
                    // are still false, so nothing is cleared.
                    DialogResult dlgRes = frm.ShowDialog();

                    if (dlgRes == DialogResult.OK)
                    {
                        Log.Info("User entered valid credentials.");

                        passedCredentialsCheck = true;

                        rememberMeChecked = frm.RememberMe;

                        if (frm.RememberMe)
                        {
                            Log.Info("Saving credentials (except password) to registry.");

                            // Credentials are written to the registry only when RememberMe is set.
                            // Otherwise they live only in _pluginSettings for this run and are
                            // wiped in the finally block.
                            System.Exception ex = _pluginSettings.SaveToRegistry();  // Save document library url, email and user domain to registry

                            if (ex != null)
                            {
                                Log.InfoFormat("Failed to save settings to registry{0}Exception Details:{0}{1}", Environment.NewLine, ex);

                                ErrorHelper.SettingsSaveError(ex);
                            }
                        }
                        // Dialogs shown with ShowDialog are not disposed on close, so each branch
                        // disposes the form explicitly.
                        frm.Dispose();
                    }
                    else
                    {
                        Log.Info("User cancelled Settings form. Aborting workflow.");
                        frm.Dispose();
                        // Abort 'Save To' workflow. 
                        return false;
                    }
                }

                ApiResult projectsApiResult;

                /*
                 * Retrieve project list.
                 */
                Cursor previousCursor = Cursor.Current;

                try
                {
                    // The previous cursor is restored in the finally block even if GetProjectList
                    // throws; the exception then reaches the outer catch.
                    Cursor.Current = Cursors.WaitCursor;

                    Log.Info("Getting project list.");

                    projectsApiResult = _apiHelper.GetProjectList(_pluginSettings);

                    Log.Info("Project list fetched successfully.");
                }
                finally
                {
                    Cursor.Current = previousCursor;
                }

                // API failures come back as a flag on the result, not as exceptions, and end the
                // workflow with false.
                if (projectsApiResult.ReturnedError)
                {
                    Log.Fatal("Failed to get project list. Showing error to user and aborting workflow.");
                    // Something went wrong, show error message to the user and return.
                    ErrorHelper.ShowStandardError(projectsApiResult);
                }
                else
                {
                    Log.Info("Deserializing project list xml into List<Project>.");
                    
                    // With zero projects the user sees NoFavoriteProjectsError and the method
                    // returns false without opening the project form.
                    List<Project> projects = Project.GetFromApiResult(projectsApiResult);
                    
                    if (projects.Count == 0)
                    {
                        Log.Info("Project count is 0. Displaying error to user and aborting workflow.");
                        ErrorHelper.NoFavoriteProjectsError();
                    }
                    else
                    {
                        Log.InfoFormat("Deserialization into List<Project> succeeded. Project count: {0}", projects.Count);

                        // Project list is received successfully, start 'Save To' form workflow.
                        Log.Info("Displaying Add To Telretor form.");

                        // LastSelectedProject preselects the project chosen in the previous run.
                        frmAddToTelretor frm = new frmAddToTelretor(projects, _pluginSettings.LastSelectedProject);

                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            Log.InfoFormat("User accpted form. Selected project guid: {0} name: {1}", frm.SelectedProject.Id, frm.SelectedProject.Name);

                            //'Save To' form is accepted, start 'Save To' logic:
                            //- Save last selected project
                            _pluginSettings.LastSelectedProject = frm.SelectedProject.Id;

                            Log.Info("Saving selected project id in registry.");

                            // Only the project id is persisted here. A login made without
                            // "remember me" therefore still does not reach the registry.
                            System.Exception ex = _pluginSettings.SaveJustLastSelectedProject();

                            if (ex != null)
                            {
                                Log.InfoFormat("Failed to save selected project to registry{0}Exception Details:{0}{1}", Environment.NewLine, ex);

                                ErrorHelper.SettingsSaveError_JustProject(ex);
                            }

                            //- Call 'Save To' logic method
                            Log.Info("Calling StartMailSavingLogic");

                            // frm.Note is passed straight through; StartMailSavingLogic throws if
                            // it is null, and that exception is caught below.
                            mailsSaved = StartMailSavingLogic(mailItems, frm.SelectedProject, frm.Note);
                        }
                        frm.Dispose();
                    }
                }
            }
            catch (System.Exception exc)
            {
                Log.Fatal("Unhandled exception occured.", exc);

                ErrorHelper.ShowStandardError(exc.ToString());
            }
            finally
            {
                // The finally block runs on every path, including the early return after a
                // cancelled login.
                if (_pluginSettings != null)
                {
                    // Clear credentials, if 'remember me' checkbox in the login 
                    // form was unchecked.
                    if (passedCredentialsCheck && !rememberMeChecked)
                    {
                        _pluginSettings.ClearCredentials();

                        // Reloading after clearing puts back the values previously saved to the
                        // registry. Example: credentials A are remembered, the user logs in as B
                        // without "remember me", and after the upload the settings hold A again.
                        _pluginSettings.LoadFromRegistry();
                    }
                }
            }

            return mailsSaved;
        }

        /// <summary>
        /// Any exception, including the null-argument check, is logged and shown to the user rather
        /// than rethrown.
        /// </summary>
        public void StartSendAndAddToTelretorWorkflow(MailItem currentMail)
        {
            try
            {
                if (currentMail == null)
                {
                    throw new ArgumentNullException("currentMail");
                }

                if (_helper.IsNotOutlook2003)
                {
                    // In case of newer Outlook, use mail default account.
                    SenderEmailAddressOutlook2003 = string.Empty;

                    // If the mail has no sending account, the first account in the session is
                    // assigned and the loop stops. An empty Accounts collection leaves the account
                    // unset.
                    Account defaultAccount = currentMail.SendUsingAccount;
                    
                    if (defaultAccount == null)
                    {
                        // Set first account in Outlook
                        foreach (Account acc in _helper.App.Session.Accounts)
                        {
                            currentMail.SendUsingAccount = acc;

                            break;
                        }                        
                    }
                }
                else
                {
                    // Outlook 2003
                    
                    SenderEmailAddressOutlook2003 = "UnableToRetrieveAddress@unable.com";

                    // For Outlook 2003 the returned display name is matched case-insensitively
                    // against FriendlyName in the registry accounts, and a match supplies the
                    // address. With no match the value preset above remains. An empty name falls
                    // back to the current user's address.
                    string accountDisplayName = OutlookHelper.SetOutlook2003NewEmailAccount(string.Empty, currentMail);
                    
                    if (!String.IsNullOrEmpty(accountDisplayName))
                    {
                        List<AccountEntity> outlook2003Accs = Outlook2003Accounts.GetAccountsFromRegistry();

                        AccountEntity sender = outlook2003Accs.FirstOrDefault(ac => string.Compare(ac.FriendlyName, accountDisplayName, true) == 0);

                        if (sender != null)
                        {
                            SenderEmailAddressOutlook2003 = sender.Email;
                        }
                    }
                    else
                    {
                        // Get sender recipient address
                        SenderEmailAddressOutlook2003 = OutlookHelper.GetRecipientAddress(_helper.App.Session.CurrentUser);
                    }
                }

                // Saving persists the mail, with the account chosen above, before it is passed to
                // the add workflow.
                currentMail.Save();

                Log.Info("Starting 'Send And Add To Telretor' workflow.");

                // The mail is sent only when the add workflow returns true; if that workflow is
                // cancelled or fails, the mail stays saved but unsent.
                if (StartAddToTelretorWorkflow(new List<MailItem>() { currentMail }))
                {
                    Log.Info("Sending mail.");

                    try
                    {
                        currentMail.Send();
                    }
                    catch (System.Exception ex)
                    {
                        // A send failure is reported with Outlook's message only and does not
                        // reach the outer catch.
                        ErrorHelper.ShowStandardError(string.Format("The following error was returned by Outlook when trying to send e-mail:{0}{1}", Environment.NewLine, ex.Message));
                    }
                }
            }
            catch (System.Exception exc)
            {
                Log.Fatal("Unhandled exception occured.", exc);
                
                ErrorHelper.ShowStandardError(exc.ToString());
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Validity is just the absence of ReturnedError on the CheckCredentials result. An
        /// exception from the call propagates to the caller's catch after the cursor is restored.
        /// </summary>
        private bool AreUserCredentialsValid(PluginSettings pluginSettings)
        {
            Cursor previousCursor = Cursor.Current;

            try
            {
                Cursor.Current = Cursors.WaitCursor;

                ApiResult checkCredentialsResult = _apiHelper.CheckCredentials(pluginSettings);

                return !checkCredentialsResult.ReturnedError;
            }
            finally
            {
                Cursor.Current = previousCursor;
            }
        }
        
        /// <summary>
        /// All three arguments must be non-null; an empty note is accepted.
        /// </summary>
        private bool StartMailSavingLogic(List<MailItem> mailItems, Project selectedProject, string notes)
        {
            // Check input arguments
            if (mailItems == null)
            {
                throw new ArgumentNullException("mailItems");
            }

            if (selectedProject == null)
            {
                throw new ArgumentNullException("selectedProject");
            }

            if (notes == null)
            {
                throw new ArgumentNullException("notes");
            }

            Log.InfoFormat("Preparing to start mail saving logic. Mail count: {0}, selected project guid {1}, notes '{2}'", mailItems.Count, selectedProject.Id, notes);

            /*
             * Create the proper form for progress representation.
             * By default it is a simple modal window.
             * */
            Log.Info("Creating progress presenter.");

            // The simple modal form serves as the progress representer; the worker reports its
            // progress through the IProgressRepresenter interface.
            IProgressRepresenter progressRepresenter = new frmProgressSimple();

            /*
             * Initialize data container, that will be shared 
             * between the worker and UI thread via ThreadStart pattern.
             * */

            Log.Info("Initializing MailSavingLogicParameters instance.");

            // The container reaches the worker through its constructor, which is why the thread
            // argument passed below is null.
            MailSavingLogicParameters datacontainer = new MailSavingLogicParameters(progressRepresenter, mailItems, selectedProject, notes);

            /*
             * Initialize object capable to handle the progress.
             * */

            Log.Info("Creating MailSavingLogicWorker.");

            MailSavingLogicWorker mailSavingLogicWorker = new MailSavingLogicWorker(_pluginSettings, datacontainer);

            /*
             * Starts the worker by progress representer object (simple form, status bar or splash screen),
             * and shows it to the user. The representer must behave consequently to worker progress messages by himself.
             * Data storage is object, in order to be able to make it null.
             * */

            Log.Info("Starting worker by progress presenter (progressRepresenter.ShowAndStartWorker).");

            // Result is read only after this call returns, relying on ShowAndStartWorker blocking
            // until the representer is closed.
            progressRepresenter.ShowAndStartWorker(mailSavingLogicWorker.DoWork, null);

            return mailSavingLogicWorker.Result;
        }

        #endregion
    }
}
