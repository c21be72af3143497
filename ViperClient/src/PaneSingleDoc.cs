using System.Windows.Forms;

namespace ViperClient
{
	/// <summary>
	/// Child form of PaneMainView's single-document view.
	/// </summary>
	public class PaneSingleDoc : Form
	{
		public PaneSingleDoc()
		{
			FormBorderStyle = FormBorderStyle.None;
		}
	}
}
