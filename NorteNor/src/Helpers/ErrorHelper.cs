/*
 * Turns API results, exceptions and fixed conditions into user messages built from resource
 * strings, and shows them in a message box or in the mail send error form. The methods that take a
 * Control marshal the display to that control's thread with Invoke when it is needed; the others
 * show on the calling thread. GetErrorMessage assembles the text in three parts: an optional
 * prefix, then either the exception's message or every error message, then an optional suffix.
 */
using System.Text;
using System.Windows.Forms;
using NorteNor.TelretorApi;
using NorteNor.Forms;
using NorteNor.Properties;

namespace NorteNor.Helpers
{
    public class ErrorHelper
    {
        public static void NoFavoriteProjectsError()
        {
            ShowStandardError(Resources.Error_NoFavoriteProjects);
        }

        /// <summary>
        /// The subject is placed into the prefix resource, and both resources receive
        /// Environment.NewLine as their first argument. The assembled message and the log text are
        /// shown together in the modal error form.
        /// </summary>
        public static void MailSendError(Control invoker, ApiResult res, string mailSubject, string log)
        {
            string errMessage = GetErrorMessage(string.Format(Resources.Error_MailSendError_EmailCouldNotBeAdded, System.Environment.NewLine, mailSubject), res, string.Format(Resources.Error_MailSendError_ProcessWillBeAbortedSeeLog, System.Environment.NewLine));
            if (invoker != null && invoker.InvokeRequired)
            {
                // Invoke blocks the worker thread until the user closes the form.
                invoker.Invoke(new MethodInvoker(() => ShowMailSendErrorForm(errMessage, log)));
            }
            else
            {
                ShowMailSendErrorForm(errMessage, log);
            }
        }

        /// <summary>
        /// Lists every warning message one per line, then the resource question. It returns true
        /// only when the user answers Yes; closing the box any other way counts as No.
        /// </summary>
        public static bool AskUserToContinueIgnoringAttachmentsCount(ApiResult apiResult)
        {
            var sb = new StringBuilder();
            foreach (ApiResult.ErrorOrWarning x in apiResult.Warnings)
            {
                sb.AppendLine(x.Message);
            }
            sb.AppendFormat(Resources.Warning_AskUserToContinueIgnoringAttachmentsCount, System.Environment.NewLine);

            DialogResult result = MessageBox.Show(sb.ToString(), Resources.ErrorTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            return result == DialogResult.Yes;
        }

        public static void AttachmentNotFoundError(string emailName, string filePath)
        {
            ShowStandardError(string.Format(Resources.Error_AttachmentNotFoundError, System.Environment.NewLine, emailName, filePath));
        }

        public static void SettingsLoadError(System.Exception ex)
        {
            ShowStandardError(string.Format(Resources.Error_SettingsLoadError, System.Environment.NewLine, ex.Message));
        }

        public static void SettingsSaveError(System.Exception ex)
        {
            ShowStandardError(string.Format(Resources.Error_SettingsSaveError, System.Environment.NewLine, ex.Message));
        }

        public static void SettingsSaveError_JustProject(System.Exception ex)
        {
            ShowStandardError(string.Format(Resources.Error_SettingsSaveError_JustProject, System.Environment.NewLine, ex.Message));
        }

        public static void AttachmentSendError(ApiResult res, string fileName)
        {
            // Passes no suffix, so the message ends with the API error text.
            string errMessage = GetErrorMessage(string.Format(Resources.Error_AttachmentSendError, System.Environment.NewLine, fileName), res, null);
            MessageBox.Show(errMessage, Resources.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowStandardError(ApiResult res)
        {
            ShowStandardError(null, res);
        }

        public static void ShowStandardError(Control invoker, ApiResult res)
        {
            string errMessage = GetErrorMessage(null, res, null);
            ShowStandardError(invoker, errMessage);
        }

        public static void ShowStandardError(string errorMessage)
        {
            ShowStandardError((Control)null, errorMessage);    
        }

        /// <summary>
        /// invoker may be null, in which case the box shows on the calling thread. When Invoke is
        /// used, the calling thread waits until the user dismisses the box.
        /// </summary>
        public static void ShowStandardError(Control invoker, string errorMessage)
        {
            if (invoker != null && invoker.InvokeRequired)
            {
                invoker.Invoke(new MethodInvoker(delegate
                                                     {
                                                         MessageBox.Show(errorMessage, Resources.ErrorTitle,
                                                                         MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                     }));
            }
            else
            {
                MessageBox.Show(errorMessage, Resources.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void ShowMailSendErrorForm(string errorMessage, string errorLog)
        {
            var frm = new frmMailSendError(errorMessage, errorLog);
            frm.ShowDialog();
            // Dispose is called explicitly because a form shown with ShowDialog is not disposed
            // when it closes.
            frm.Dispose();
        }

        /// <summary>
        /// res must not be null. When res.Ex is set, its message replaces the Errors list and is
        /// appended without a line break, so any suffix follows it directly. For example, prefix
        /// "A", exception "B" and suffix "C" give "A", a newline, then "BC" and a newline.
        /// </summary>
        private static string GetErrorMessage(string preMessage, ApiResult res, string postMessage)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(preMessage))
            {
                sb.AppendLine(preMessage);
            }
            if (res.Ex != null)
            {
                sb.Append(res.Ex.Message);
            }
            else
            {
                foreach (ApiResult.ErrorOrWarning x in res.Errors)
                {
                    sb.AppendLine(x.Message);
                }
            }
            if (!string.IsNullOrEmpty(postMessage))
            {
                sb.AppendLine(postMessage);
            }
            return sb.ToString();
        }
    }
}
