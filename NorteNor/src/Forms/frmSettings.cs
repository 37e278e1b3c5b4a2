/*
 * Edits the service address, company name, user name and password. Values are copied into the
 * given PluginSettings only when OK passes every check. OK first requires all four boxes to be
 * non-blank, then builds trimmed values in a separate object. In Login mode it checks those values
 * with the service synchronously under a wait cursor; on an error it shows the error and the
 * dialog stays open. The form writes nothing to the registry itself.
 */
using System;
using System.Windows.Forms;
using NorteNor.Bo;
using NorteNor.Helpers;
using NorteNor.Properties;
using NorteNor.TelretorApi;

namespace NorteNor.Forms
{
	/// <summary>
	/// Edits the service address and credentials. The given settings change only on OK, and in
	/// Login mode only once the service accepted the typed credentials.
	/// </summary>
	public partial class frmSettings : Form
	{
		public enum Mode
		{
			Settings,
			Login
		}

		#region Fields

		private readonly PluginSettings _settings;
		private Mode _mode;

		#endregion

		public frmSettings(PluginSettings settings)
		{
			InitializeComponent();
			_settings = settings;
			txtBaseUrl.Text = settings.BaseUrl;
			txtCompanyName.Text = settings.CompanyName;
			txtUserName.Text = settings.UserName;
			txtPassword.Text = settings.Password;
			ChangeMode(Mode.Settings);
		}

		#region Public

		/// <summary>
		/// "Remember me" was checked; always false in Settings mode.
		/// </summary>
		public bool RememberMe
		{
			// Reads false in Settings mode even if the hidden box is checked.
			get { return _mode == Mode.Login && chkRememberMe.Checked; }
		}

		public void ChangeMode(Mode mode)
		{
			_mode = mode;
			chkRememberMe.Visible = mode == Mode.Login;
			Text = mode == Mode.Login ? "Log in to Telretor" : "Settings";
		}

		#endregion

		#region Methods

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Each blank box adds a new line and its name. For example, if only the password is
			// blank, the message is "Please fill in:" followed by a line "Password".
			string missing = Missing(txtBaseUrl, "Service address") + Missing(txtCompanyName, "Company name")
				+ Missing(txtUserName, "User name (e-mail)") + Missing(txtPassword, "Password");
			if (missing.Length > 0)
			{
				MessageBox.Show("Please fill in:" + missing, Resources.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			// Only the password is not trimmed, so leading or trailing spaces in it are kept.
			var typed = new PluginSettings
			{
				BaseUrl = txtBaseUrl.Text.Trim(),
				CompanyName = txtCompanyName.Text.Trim(),
				UserName = txtUserName.Text.Trim(),
				Password = txtPassword.Text
			};

			if (_mode == Mode.Login)
			{
				ApiResult result;
				Cursor previousCursor = Cursor.Current;
				try
				{
					Cursor.Current = Cursors.WaitCursor;
					result = new ApiHelper().CheckCredentials(typed);
				}
				finally
				{
					// The finally block restores the cursor even if CheckCredentials throws.
					Cursor.Current = previousCursor;
				}

				if (result.ReturnedError)
				{
					ErrorHelper.ShowStandardError(result);
					return;
				}
			}

			// Copied field by field into the same object, so anything else holding these settings
			// sees the new values.
			_settings.BaseUrl = typed.BaseUrl;
			_settings.CompanyName = typed.CompanyName;
			_settings.UserName = typed.UserName;
			_settings.Password = typed.Password;
			DialogResult = DialogResult.OK;
		}

		private static string Missing(TextBox box, string name)
		{
			return box.Text.Trim().Length == 0 ? Environment.NewLine + name : string.Empty;
		}

		#endregion
	}
}
