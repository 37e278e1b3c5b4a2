using System.Drawing;
using System.Windows.Forms;

namespace NorteNor.Forms
{
	partial class frmAddToTelretor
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
			this.lblProject = new Label();
			this.lstProjects = new ListBox();
			this.lblNote = new Label();
			this.txtNote = new TextBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			this.lblProject.AutoSize = true;
			this.lblProject.Location = new Point(12, 9);
			this.lblProject.Name = "lblProject";
			this.lblProject.Text = "Project:";
			this.lstProjects.IntegralHeight = false;
			this.lstProjects.Location = new Point(12, 26);
			this.lstProjects.Name = "lstProjects";
			this.lstProjects.Size = new Size(336, 140);
			this.lblNote.AutoSize = true;
			this.lblNote.Location = new Point(12, 175);
			this.lblNote.Name = "lblNote";
			this.lblNote.Text = "Note:";
			this.txtNote.AcceptsReturn = true;
			this.txtNote.Location = new Point(12, 192);
			this.txtNote.Multiline = true;
			this.txtNote.Name = "txtNote";
			this.txtNote.ScrollBars = ScrollBars.Vertical;
			this.txtNote.Size = new Size(336, 70);
			this.btnOK.Location = new Point(192, 272);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(273, 272);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(360, 307);
			this.Controls.AddRange(new Control[] {
			this.lblProject,
			this.lstProjects,
			this.lblNote,
			this.txtNote,
			this.btnOK,
			this.btnCancel});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "frmAddToTelretor";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Add to Telretor";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private Label lblProject;
		private ListBox lstProjects;
		private Label lblNote;
		private TextBox txtNote;
		private Button btnOK;
		private Button btnCancel;
	}
}
