using System.Drawing;
using System.Windows.Forms;

namespace NorteNor.Forms
{
	partial class frmSettings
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
			this.lblBaseUrl = new Label();
			this.txtBaseUrl = new TextBox();
			this.lblCompanyName = new Label();
			this.txtCompanyName = new TextBox();
			this.lblUserName = new Label();
			this.txtUserName = new TextBox();
			this.lblPassword = new Label();
			this.txtPassword = new TextBox();
			this.chkRememberMe = new CheckBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			this.lblBaseUrl.AutoSize = true;
			this.lblBaseUrl.Location = new Point(12, 15);
			this.lblBaseUrl.Name = "lblBaseUrl";
			this.lblBaseUrl.Text = "Service address:";
			this.txtBaseUrl.Location = new Point(125, 12);
			this.txtBaseUrl.Name = "txtBaseUrl";
			this.txtBaseUrl.Size = new Size(207, 20);
			this.lblCompanyName.AutoSize = true;
			this.lblCompanyName.Location = new Point(12, 41);
			this.lblCompanyName.Name = "lblCompanyName";
			this.lblCompanyName.Text = "Company name:";
			this.txtCompanyName.Location = new Point(125, 38);
			this.txtCompanyName.Name = "txtCompanyName";
			this.txtCompanyName.Size = new Size(207, 20);
			this.lblUserName.AutoSize = true;
			this.lblUserName.Location = new Point(12, 67);
			this.lblUserName.Name = "lblUserName";
			this.lblUserName.Text = "User name (e-mail):";
			this.txtUserName.Location = new Point(125, 64);
			this.txtUserName.Name = "txtUserName";
			this.txtUserName.Size = new Size(207, 20);
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new Point(12, 93);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Text = "Password:";
			this.txtPassword.Location = new Point(125, 90);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new Size(207, 20);
			this.chkRememberMe.AutoSize = true;
			this.chkRememberMe.Location = new Point(125, 116);
			this.chkRememberMe.Name = "chkRememberMe";
			this.chkRememberMe.Text = "Remember me";
			this.btnOK.Location = new Point(176, 145);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(257, 145);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(344, 180);
			this.Controls.AddRange(new Control[] {
			this.lblBaseUrl,
			this.txtBaseUrl,
			this.lblCompanyName,
			this.txtCompanyName,
			this.lblUserName,
			this.txtUserName,
			this.lblPassword,
			this.txtPassword,
			this.chkRememberMe,
			this.btnOK,
			this.btnCancel});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "frmSettings";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Settings";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private Label lblBaseUrl;
		private TextBox txtBaseUrl;
		private Label lblCompanyName;
		private TextBox txtCompanyName;
		private Label lblUserName;
		private TextBox txtUserName;
		private Label lblPassword;
		private TextBox txtPassword;
		private CheckBox chkRememberMe;
		private Button btnOK;
		private Button btnCancel;
	}
}
