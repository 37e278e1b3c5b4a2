using System.Drawing;
using System.Windows.Forms;

namespace NorteNor.Forms
{
	partial class frmMailSendError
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
			this.txtMessage = new TextBox();
			this.txtLog = new TextBox();
			this.btnOK = new Button();
			this.SuspendLayout();
			this.txtMessage.BorderStyle = BorderStyle.None;
			this.txtMessage.Location = new Point(12, 12);
			this.txtMessage.Multiline = true;
			this.txtMessage.Name = "txtMessage";
			this.txtMessage.ReadOnly = true;
			this.txtMessage.Size = new Size(456, 72);
			this.txtLog.Location = new Point(12, 90);
			this.txtLog.Multiline = true;
			this.txtLog.Name = "txtLog";
			this.txtLog.ReadOnly = true;
			this.txtLog.ScrollBars = ScrollBars.Both;
			this.txtLog.Size = new Size(456, 190);
			this.txtLog.WordWrap = false;
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(393, 289);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnOK;
			this.ClientSize = new Size(480, 324);
			this.Controls.AddRange(new Control[] {
			this.txtMessage,
			this.txtLog,
			this.btnOK});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "frmMailSendError";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private TextBox txtMessage;
		private TextBox txtLog;
		private Button btnOK;
	}
}
