/*
 * Wraps one Outlook attachment COM object and performs two operations on it: saving it to a file
 * and releasing the COM reference. Both methods use the same dispatch. If a non-null control
 * reports InvokeRequired, the work runs through Control.Invoke on that control's thread; otherwise
 * it runs on the calling thread. ReleaseCom does not clear the field, so SaveAsFile belongs before
 * ReleaseCom. Once the runtime wrapper's count reaches zero, the underlying object can no longer
 * be used.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NorteNor.Helpers;

// ReSharper disable AccessToStaticMemberViaDerivedType

namespace NorteNor.Bo
{
    public class Attach
    {
        /// <summary>
        /// LogHelper.GetLog returns a LogStub whose methods are empty, so every Log call in this
        /// class currently writes nothing.
        /// </summary>
        protected static readonly ILog Log = LogHelper.GetLog();

        /// <summary>
        /// Holds the COM reference until ReleaseCom runs; the wrapper owns the release of this
        /// object.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Attachment _attachment;
        /// <summary>
        /// Copied once at construction, so callers can read the name without another COM call,
        /// including after release.
        /// </summary>
        public string FileName;

        public Attach(Microsoft.Office.Interop.Outlook.Attachment attachment)
        {
            _attachment = attachment;
            // Dereferences the argument, so passing null throws here, before any other member can
            // run.
            FileName = attachment.FileName;
        }

        /// <summary>
        /// invoker may be null, in which case the save always runs on the calling thread.
        /// </summary>
        public void SaveAsFile(Control invoker, string filePath)
        {
            Log.Info("Entering public void SaveAsFile(Control invoker, string filePath)");

            // Control.Invoke is synchronous, so this method returns only after the save has
            // finished on the control's thread.
            if (invoker != null && invoker.InvokeRequired)
            {
                invoker.Invoke(new MethodInvoker(delegate
                                                     {
                                                         // In the marshalled path a failed save is logged
                                                         // and rethrown; Invoke hands it to the caller, as
                                                         // the direct path below does.
                                                         try
                                                         {
                                                             Log.Info("_attachment.SaveAsFile(filePath); (in invoker)");
                                                             _attachment.SaveAsFile(filePath);
                                                             Log.Info("_attachment.SaveAsFile(filePath) (in invoker); Suceeded!");
                                                         }
                                                         catch (System.Exception ex)
                                                         {
                                                             Log.Info("_attachment.SaveAsFile(filePath); (in invoker) Failed!");
                                                             Log.Info(ex.ToString());
                                                             throw;
                                                         }
                                                     }));
            }
            else
            {
                Log.Info("_attachment.SaveAsFile(filePath);");
                // On the direct path an exception from the save propagates to the caller without
                // being logged.
                _attachment.SaveAsFile(filePath);
            }
        }

        /// <summary>
        /// Drops this wrapper's reference to the attachment so Outlook can free it; a null invoker
        /// again means the calling thread.
        /// </summary>
        public void ReleaseCom(Control invoker)
        {
            Log.Info("Entering public void ReleaseCom(Control invoker)");
            if (_attachment != null)
            {
                Log.Info("(_attachment != null");
                if (invoker != null && invoker.InvokeRequired)
                {
                    invoker.Invoke(new MethodInvoker(delegate
                                                         {
                                                             try
                                                             {
                                                                 Log.Info("Marshal.ReleaseComObject(_attachment); (in invoker)");
                                                                 Marshal.ReleaseComObject(_attachment);
                                                                 Log.Info("Marshal.ReleaseComObject(_attachment); (in invoker) SUCEEDED");
                                                             }
                                                             catch (System.Exception ex)
                                                             {
                                                                 Log.Info("Marshal.ReleaseComObject(_attachment); (in invoker) FAILED");
                                                                 // A failure here is logged and swallowed, so the
                                                                 // caller never sees it. On the direct path below, an
                                                                 // exception from ReleaseComObject propagates
                                                                 // instead.
                                                                 Log.Info(ex.ToString());
                                                             }
                                                         }));
                }
                else
                {
                    Log.Info(" Marshal.ReleaseComObject(_attachment);");
                    Marshal.ReleaseComObject(_attachment);
                }
            }
        }
    }
}
