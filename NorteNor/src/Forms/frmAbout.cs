using System.Reflection;
using System.Windows.Forms;

namespace NorteNor.Forms
{
	/// <summary>
	/// Shows the add-in's name and the version of its assembly.
	/// </summary>
	public partial class frmAbout : Form
	{
		public frmAbout()
		{
			InitializeComponent();

			lblVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
		}
	}
}
