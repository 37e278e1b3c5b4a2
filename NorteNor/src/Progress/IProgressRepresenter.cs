using System.Threading;
using System.Windows.Forms;
using NorteNor.TelretorApi;

namespace NorteNor.Progress
{
    /// <summary>
    /// Interface must be implemented by all classes that represent progress to user.
    /// This can be a status bar, a simple status window or a splash screen.
    /// </summary>
    public interface IProgressRepresenter
    {
        /// <summary>
        /// Form as a Control part.
        /// </summary>
        Control Control { get; }

        /// <summary>
        /// Show the form to user and starts the worker thread inside.
        /// This is a blocking call, until form is called to ShowDialog.
        /// </summary>
        /// <param name="worker">Worker logic</param>
        /// <param name="obj">Shared object, which holds data, must behave like a data container.</param>
        void ShowAndStartWorker(ParameterizedThreadStart worker, object obj);

        /// <summary>
        /// Closes the form on worker request.
        /// </summary>
        void CloseByWorkerRequest();

        /// <summary>
        /// Shows the form to user.
        /// </summary>
        void ShowToUser();

        /// <summary>
        /// Reacts on new progress and updates the UI accordingly.
        /// </summary>
        /// <param name="progressStatus">Information about progress</param>
        void ReactOnProgress(ProgressStatus progressStatus);

        /// <summary>
        /// Hides the form from user.
        /// </summary>
        void HideFromUser();
    }
}
