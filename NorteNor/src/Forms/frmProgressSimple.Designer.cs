using System.Drawing;
using System.Windows.Forms;

namespace NorteNor.Forms
{
	partial class frmProgressSimple
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.lblStatus = new Label();
			this.progressBar = new ProgressBar();
			this.SuspendLayout();
			this.lblStatus.AutoEllipsis = true;
			this.lblStatus.Location = new Point(12, 12);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new Size(376, 18);
			this.lblStatus.Text = "Please wait...";
			this.progressBar.Location = new Point(12, 36);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new Size(376, 23);
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			// Text before ClientSize, or Mono sizes the window without its caption.
			this.ControlBox = false;
			this.Text = "Adding to Telretor";
			this.ClientSize = new Size(400, 72);
			this.Controls.AddRange(new Control[] {
			this.lblStatus,
			this.progressBar});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "frmProgressSimple";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}

		#endregion

		private Label lblStatus;
		private ProgressBar progressBar;
	}
}
