/*
 * Shows the given projects in sorted order and asks for a note. OK closes the dialog only when a
 * project is selected, after which the caller reads SelectedProject and Note.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NorteNor.Bo;
using NorteNor.Properties;

namespace NorteNor.Forms
{
	/// <summary>
	/// Picks the project the e-mails are added to, and a note for them.
	/// </summary>
	public partial class frmAddToTelretor : Form
	{
		public frmAddToTelretor(List<Project> projects, Guid lastSelectedProject)
		{
			InitializeComponent();
			// Sorts a copy, so the caller's list keeps its order.
			var sorted = new List<Project>(projects);
			sorted.Sort();
			lstProjects.Items.AddRange(sorted.ToArray());
			// Guid.Empty is excluded, so a last project that was never saved selects nothing.
			Project last = sorted.Find(p => p.Id == lastSelectedProject && p.Id != Guid.Empty);
			if (last != null)
			{
				lstProjects.SelectedItem = last;
			}
		}

		#region Properties

		/// <summary>
		/// The chosen project, or null.
		/// </summary>
		public Project SelectedProject
		{
			get { return lstProjects.SelectedItem as Project; }
		}

		public string Note
		{
			get { return txtNote.Text ?? string.Empty; }
		}

		#endregion

		private void btnOK_Click(object sender, EventArgs e)
		{
			if (SelectedProject == null)
			{
				MessageBox.Show("Please select a project.", Resources.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// Setting DialogResult ends the modal ShowDialog.
			DialogResult = DialogResult.OK;
		}
	}
}
