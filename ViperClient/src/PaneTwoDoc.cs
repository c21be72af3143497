using System.Windows.Forms;

namespace ViperClient
{
	/// <summary>
	/// Child form of PaneMainView's view, kept for the two-document comparison.
	/// </summary>
	public class PaneTwoDoc : Form
	{
		public PaneTwoDoc()
		{
			FormBorderStyle = FormBorderStyle.None;
		}
	}
}
