/*
 * Runs a job on a background thread behind a modal progress window. ShowAndStartWorker stores the
 * worker and its argument, then blocks in ShowDialog. OnShown starts the worker once the window is
 * up, and the worker reports through ReactOnProgress and ends the dialog with
 * CloseByWorkerRequest. The public members can be called from the worker thread and move onto the
 * UI thread: the show, hide and close members use a blocking Invoke, and progress uses
 * BeginInvoke.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using NorteNor.Progress;
using NorteNor.TelretorApi;

namespace NorteNor.Forms
{
	/// <summary>
	/// Modal window that runs the worker on a background thread once shown, shows its progress
	/// and closes when the worker asks. Hide() would end ShowDialog, so hiding makes the
	/// window transparent and moves it off screen instead.
	/// </summary>
	public partial class frmProgressSimple : Form, IProgressRepresenter
	{
		#region Fields

		private ParameterizedThreadStart _worker;
		private object _workerData;
		private Thread _workerThread;
		/// <summary>
		/// Stops a second HideFromUser from overwriting the saved location with the off-screen
		/// point.
		/// </summary>
		private bool _hidden;
		private Point _shownLocation;

		#endregion

		public frmProgressSimple()
		{
			InitializeComponent();
		}

		#region IProgressRepresenter

		public Control Control
		{
			get { return this; }
		}

		public void ShowAndStartWorker(ParameterizedThreadStart worker, object obj)
		{
			_worker = worker;
			_workerData = obj;
			ShowDialog();
		}

		public void CloseByWorkerRequest()
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(CloseByWorkerRequest));
				return;
			}
			Close();
		}

		public void ShowToUser()
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(ShowToUser));
			}
			else if (_hidden)
			{
				_hidden = false;
				Location = _shownLocation;
				Opacity = 1;
			}
		}

		public void HideFromUser()
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(HideFromUser));
			}
			else if (!_hidden)
			{
				_hidden = true;
				// Saved so that ShowToUser can put the window back where it was.
				_shownLocation = Location;
				Opacity = 0;
				Location = new Point(-32000, -32000);
			}
		}

		/// <summary>
		/// Any thread; the worker does not wait for the display.
		/// </summary>
		public void ReactOnProgress(ProgressStatus progressStatus)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(() => ReactOnProgress(progressStatus)));
				return;
			}

			int value;
			switch (progressStatus.Action)
			{
				case CurrentAction.AddingEmail:
					lblStatus.Text = string.Format("Adding e-mail {0} of {1}: {2}", progressStatus.MailNumber, progressStatus.MailCount, progressStatus.Subject);
					// For example, mail 3 of 4 gives (3-1)*100/4 = 50. Max(1, ...) avoids dividing
					// by zero when the count is 0.
					value = (progressStatus.MailNumber - 1) * 100 / Math.Max(1, progressStatus.MailCount);
					break;
				case CurrentAction.Finish:
					lblStatus.Text = "Done";
					value = 100;
					break;
				default:
					lblStatus.Text = string.Format("Uploading attachment {0} ({1}%)", progressStatus.AttachmentName, progressStatus.Percent);
					value = progressStatus.Percent;
					break;
			}
			// Clamped because ProgressBar.Value throws outside Minimum..Maximum, which default to
			// 0..100.
			progressBar.Value = Math.Max(0, Math.Min(100, value));
		}

		#endregion

		#region Methods

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// The null check on _workerThread starts the worker only on the first Shown.
			if (_worker != null && _workerThread == null)
			{
				// As a background thread, the worker does not keep the process alive on exit.
				_workerThread = new Thread(_worker) { IsBackground = true };
				_workerThread.Start(_workerData);
			}
		}

		#endregion
	}
}
