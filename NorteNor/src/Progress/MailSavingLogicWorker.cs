/*
 * Uploads the selected Outlook mails to the service one at a time and reports each stage to the
 * progress representer. DoWork works through the list and stops at the first mail that SaveMail
 * does not get through. SaveMail adds each mail as a draft and uploads its attachments from
 * temporary files against the Id the service returned. It then reads the mail back to get the file
 * count the service holds and updates the record to active. Attachment COM references are tracked
 * in a list, so whatever an early stop leaves is released when DoWork ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NorteNor.Bo;
using NorteNor.Helpers;
using NorteNor.TelretorApi;

namespace NorteNor.Progress
{
    /// <summary>
    /// Saves the mails with their attachments on the service, one after the other, on the worker
    /// thread that the progress representer starts. Outlook's objects are touched on the UI thread
    /// only, through the representer's Control.
    /// </summary>
    public class MailSavingLogicWorker
    {
        protected static readonly ILog Log = LogHelper.GetLog();

        private readonly PluginSettings _pluginSettings;
        private readonly MailSavingLogicParameters _parameters;
        private readonly ApiHelper _apiHelper = new ApiHelper();

        /// <summary>
        /// The steps taken so far, shown to the user when a mail can't be saved.
        /// </summary>
        private readonly StringBuilder _log = new StringBuilder();

        /// <summary>
        /// Attachments whose COM reference is not released yet.
        /// </summary>
        private readonly List<Attach> _unreleased = new List<Attach>();

        public MailSavingLogicWorker(PluginSettings pluginSettings, MailSavingLogicParameters parameters)
        {
            _pluginSettings = pluginSettings;
            _parameters = parameters;
        }

        /// <summary>
        /// True only when every mail got through.
        /// </summary>
        public bool Result { get; private set; }

        private IProgressRepresenter Representer
        {
            get { return _parameters.ProgressRepresenter; }
        }

        private Control Invoker
        {
            get { return Representer.Control; }
        }

        /// <summary>
        /// The worker's entry point; the argument is not used, the data came with the constructor.
        /// </summary>
        public void DoWork(object obj)
        {
            try
            {
                int count = _parameters.MailItems.Count;
                bool allSaved = true;
                // The loop stops after the first mail that fails: with three mails and the second
                // failing, the third is never tried and no Finish status is sent.
                for (int i = 0; i < count && allSaved; i++)
                {
                    allSaved = SaveMail(i, count);
                }

                if (allSaved)
                {
                    Representer.ReactOnProgress(new ProgressStatus(CurrentAction.Finish, count, count, string.Empty, string.Empty, 100));
                    Result = true;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Saving mails failed.", ex);
                ErrorHelper.ShowStandardError(Invoker, ex.ToString());
            }
            finally
            {
                // Attachments still listed here were not uploaded, because a mail failed, an
                // attachment could not be saved, the service refused more attachments or an
                // exception was thrown; they are released whatever the outcome.
                foreach (Attach attach in _unreleased)
                {
                    attach.ReleaseCom(Invoker);
                }
                _unreleased.Clear();

                // The representer hears that the worker has ended in every outcome: success,
                // failure or exception.
                Representer.CloseByWorkerRequest();
            }
        }

        #region Methods

        private bool SaveMail(int index, int count)
        {
            Mail mail = null;
            // Invoke waits for the UI thread, so mail is set before the next line reads its
            // attachments.
            OnUiThread(() => mail = Mail.FromMailItem(_parameters.MailItems[index]));
            // Every attachment is tracked from the start; UploadAttachment removes each one it
            // releases.
            _unreleased.AddRange(mail.Attachments);

            AppendToLog("Adding e-mail '{0}' ({1} of {2}).", mail.Subject, index + 1, count);
            Representer.ReactOnProgress(new ProgressStatus(CurrentAction.AddingEmail, index + 1, count, mail.Subject, string.Empty, 0));

            mail.ProjectId = _parameters.SelectedProject.Id;
            mail.Note = _parameters.Notes;
            // The record starts as a draft and becomes active only after its attachments are
            // uploaded and counted, at the end of this method.
            mail.RecordState = Mail.Constants.RecordStateDraft;

            ApiResult addResult = _apiHelper.AddEmail(_pluginSettings, mail.ToXml());
            if (ShowIfFailed(addResult, mail, "Adding the e-mail failed."))
            {
                return false;
            }

            // The warning comes with a successful add, so the record already exists; if the user
            // declines, the method returns false and the record stays a draft.
            if (addResult.Warnings.Any(w => w.Code == ApiHelper.Constants.WarningCodes.ExpectedFileCountExceeded))
            {
                AppendToLog("The service warned that the e-mail has more attachments than it takes.");
                bool goOn = false;
                OnUiThread(() =>
                {
                    Representer.HideFromUser();
                    goOn = ErrorHelper.AskUserToContinueIgnoringAttachmentsCount(addResult);
                    Representer.ShowToUser();
                });
                if (!goOn)
                {
                    AppendToLog("The user stopped.");
                    return false;
                }
            }

            Mail added = Mail.FromXml(addResult.Response);
            mail.Id = added.Id;
            mail.Number = added.Number;
            AppendToLog("Added as {0}.", mail.Number);

            foreach (Attach attach in mail.Attachments)
            {
                ApiResult result = UploadAttachment(mail, attach, index, count);
                if (result == null)
                {
                    return false;
                }
                // This is checked before ReturnedError because the error ends only the attachment
                // loop, not the mail. The mail is still read back and activated with the files
                // already uploaded, and the leftover attachments stay in _unreleased until DoWork
                // ends.
                if (result.Errors.Any(e => e.Code == ApiHelper.Constants.ErrorCodes.AttachmentCountExceeded))
                {
                    AppendToLog("The service takes no more attachments for this e-mail: {0}", result.Errors[0].Message);
                    break;
                }
                if (result.ReturnedError)
                {
                    AppendToLog("Uploading the attachment failed.");
                    OnUiThread(() => ErrorHelper.AttachmentSendError(result, attach.FileName));
                    return false;
                }
            }

            // The service's own file count is read back, since it can be lower than the mail's
            // attachment count once the loop above breaks.
            ApiResult getResult = _apiHelper.GetEmail(_pluginSettings, mail.Id);
            if (ShowIfFailed(getResult, mail, "Reading the e-mail back failed."))
            {
                return false;
            }

            mail.ActualFileCount = Mail.FromXml(getResult.Response).ActualFileCount;
            mail.RecordState = Mail.Constants.RecordStateActive;

            ApiResult updateResult = _apiHelper.UpdateEmail(_pluginSettings, mail.ToXml());
            if (ShowIfFailed(updateResult, mail, "Updating the e-mail failed."))
            {
                return false;
            }

            AppendToLog("Saved with {0} file(s).", mail.ActualFileCount);
            return true;
        }

        /// <summary>
        /// Saves the attachment to a temporary file, uploads it and releases it. Null when it could
        /// not be saved, which has been shown to the user.
        /// </summary>
        private ApiResult UploadAttachment(Mail mail, Attach attach, int index, int count)
        {
            AppendToLog("Uploading attachment '{0}'.", attach.FileName);
            Representer.ReactOnProgress(new ProgressStatus(CurrentAction.StartUploadingAttachment, index + 1, count, mail.Subject, attach.FileName, 0));

            // A GUID in N form gives a 32-character hex name with no extension, so two attachments
            // with the same FileName never share a temporary file; the real name is sent
            // separately.
            string filePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            attach.SaveAsFile(Invoker, filePath);
            // Whether SaveAsFile produced a file is judged by its presence; on this path the
            // attachment stays in _unreleased for DoWork's finally block.
            if (!File.Exists(filePath))
            {
                AppendToLog("The attachment could not be saved to '{0}'.", filePath);
                OnUiThread(() => ErrorHelper.AttachmentNotFoundError(mail.Subject, filePath));
                return null;
            }

            UploadProgressDelegate onProgress = percent => Representer.ReactOnProgress(
                new ProgressStatus(CurrentAction.UploadingAttachmentProgress, index + 1, count, mail.Subject, attach.FileName, percent));
            _apiHelper.FileUploader.UploadProgress += onProgress;
            try
            {
                return _apiHelper.UploadAttachment(_pluginSettings, attach.FileName, filePath, mail.Id);
            }
            finally
            {
                // The handler must come off the shared uploader, or the next attachment's chunks
                // would also be reported under this attachment's name.
                _apiHelper.FileUploader.UploadProgress -= onProgress;
                // The temporary file, the COM reference and the tracking entry are cleaned up
                // whether the upload returned an error or threw.
                File.Delete(filePath);
                attach.ReleaseCom(Invoker);
                _unreleased.Remove(attach);
            }
        }

        /// <summary>
        /// An error of a call about the mail ends the run: it is shown with the log of the steps so far.
        /// </summary>
        private bool ShowIfFailed(ApiResult result, Mail mail, string step)
        {
            if (result.ReturnedError)
            {
                AppendToLog(step);
                // This runs on the worker thread and hands ErrorHelper the Invoker along with the
                // steps logged so far, up to and including the failed one.
                ErrorHelper.MailSendError(Invoker, result, mail.Subject, _log.ToString());
            }
            return result.ReturnedError;
        }

        private void OnUiThread(MethodInvoker action)
        {
            // A null Invoker, or a call already on the UI thread, runs the action inline;
            // otherwise Invoke blocks until the UI thread has run it.
            if (Invoker != null && Invoker.InvokeRequired)
            {
                Invoker.Invoke(action);
            }
            else
            {
                action();
            }
        }

        private void AppendToLog(string format, params object[] args)
        {
            string line = string.Format(format, args);
            Log.Info(line);
            _log.AppendLine(line);
        }

        #endregion
    }
}
