using System.Windows.Forms;
using NorteNor.Properties;

namespace NorteNor.Forms
{
	/// <summary>
	/// Says why an e-mail could not be added, with the upload's log below.
	/// </summary>
	public partial class frmMailSendError : Form
	{
		public frmMailSendError(string message, string log)
		{
			InitializeComponent();
			Text = Resources.ErrorTitle;
			txtMessage.Text = message;
			txtLog.Text = log;
			ActiveControl = btnOK;
		}
	}
}
