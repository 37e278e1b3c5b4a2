using System.Drawing;
using System.Windows.Forms;

namespace NorteNor.Forms
{
	partial class frmAbout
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
			this.lblName = new Label();
			this.lblVersion = new Label();
			this.btnOK = new Button();
			this.SuspendLayout();
			this.lblName.AutoSize = true;
			this.lblName.Location = new Point(12, 15);
			this.lblName.Name = "lblName";
			this.lblName.Text = "NorteNor";
			this.lblVersion.AutoSize = true;
			this.lblVersion.Location = new Point(12, 40);
			this.lblVersion.Name = "lblVersion";
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(177, 75);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnOK;
			this.ClientSize = new Size(264, 110);
			this.Controls.AddRange(new Control[] {
			this.lblName,
			this.lblVersion,
			this.btnOK});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "frmAbout";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "About NorteNor";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private Label lblName;
		private Label lblVersion;
		private Button btnOK;
	}
}
