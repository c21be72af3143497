using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using RemoteCommandHelper;
using RemotingTypes;

namespace ViperClient
{
	/// <summary>
	/// The main window: logs in, and scans the documents the user picks in the pane it hosts.
	/// </summary>
	public class MainForm : Form, IEndPoint
	{
		private PaneMainView m_Pane;
		private ToolStripMenuItem m_LoginItem;
		private ToolStripMenuItem m_ScanItem;
		private bool m_bSubscriptionInvalid;

		public MainForm()
		{
			Text = "Viper";
			MenuStrip Menu = new MenuStrip();
			ToolStripMenuItem File = new ToolStripMenuItem("&File");
			m_LoginItem = new ToolStripMenuItem("&Log in...", null, (s, e) => Login());
			m_ScanItem = new ToolStripMenuItem("&Scan documents...", null, (s, e) => ScanDocuments());
			File.DropDownItems.AddRange(new ToolStripItem[] { m_LoginItem, m_ScanItem, new ToolStripMenuItem("E&xit", null, (s, e) => Close()) });
			Menu.Items.Add(File);
			m_Pane = new PaneMainView(this);
			m_Pane.TopLevel = false;
			Controls.Add(m_Pane);
			Controls.Add(Menu);
			MainMenuStrip = Menu;
			Load += (s, e) =>
			{
				// The pane's layout scales with the font when it loads; the window takes its size.
				m_Pane.Show();
				ClientSize = new System.Drawing.Size(m_Pane.Width, m_Pane.Height + Menu.Height);
				m_Pane.Dock = DockStyle.Fill;
				m_Pane.Hide();
			};
			Shown += (s, e) => { if (!Login()) Close(); };
		}

		/// <summary>
		/// Called by the pane when all searches are finished.
		/// </summary>
		public void OnSearchFinish()
		{
			m_ScanItem.Enabled = Globals.RemotingConnection != null && !m_bSubscriptionInvalid;
		}

		/// <summary>
		/// Shows the login (connecting at once with remembered credentials); after it the restored
		/// documents are scanned, unless the subscription is invalid. False when it was cancelled.
		/// </summary>
		private bool Login()
		{
			using (LoginForm Form = new LoginForm(Settings.Connection.RememberCredentials))
			{
				if (Form.ShowDialog(this) != DialogResult.OK)
					return false;
				m_bSubscriptionInvalid = Form._IsSubscriptionInvalid;
			}
			CInvokeManager.AddReceiver(Globals.RemotingConnection, this);
			m_LoginItem.Enabled = false;
			m_ScanItem.Enabled = !m_bSubscriptionInvalid;
			if (m_bSubscriptionInvalid)
				MessageBox.Show(this, "Your Viper subscription is not valid. Please renew it on the Viper web site to scan documents.", "Subscription", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			else if (Settings.Search.RestoreSession)
			{
				Settings.Search.RestoreSession = false;
				StartScan();
			}
			return true;
		}

		/// <summary>
		/// Picks the files to scan and a category for each; a closed category dialog skips its file.
		/// </summary>
		private void ScanDocuments()
		{
			ArrayList Documents = new ArrayList();
			using (OpenFileDialog Dialog = new OpenFileDialog { Multiselect = true, Filter = "Text files|*.txt|All files|*.*" })
			{
				if (Dialog.ShowDialog(this) != DialogResult.OK)
					return;
				foreach (string FileName in Dialog.FileNames)
					using (NewMasterDocumentForm Form = new NewMasterDocumentForm(FileName))
					{
						if (Form.ShowDialog(this) != DialogResult.OK)
							continue;
						MasterDocument Document = new MasterDocument();
						Document.Guid = Guid.NewGuid().ToString();
						Document.Name = Path.GetFileName(FileName);
						Document.Path = FileName;
						Document.Text = File.ReadAllText(FileName);
						Document.Category = Form.Category;
						Documents.Add(Document);
					}
			}
			if (Documents.Count == 0)
				return;
			Settings.Search.MasterDocuments = (MasterDocument[])Documents.ToArray(typeof(MasterDocument));
			Globals._FilePathAndName = ((MasterDocument)Documents[0]).Path;
			StartScan();
		}

		private void StartScan()
		{
			m_ScanItem.Enabled = false;
			m_Pane.Cleanup();
			m_Pane.Show();
			m_Pane.Start();
		}

		public void Disconnected(object Connection, bool bGraceful)
		{
			BeginInvoke(new MethodInvoker(delegate
			{
				Globals.RemotingConnection = null;
				m_Pane.ConnectionDropped();
				m_LoginItem.Enabled = true;
				m_ScanItem.Enabled = false;
			}));
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			m_Pane.OnClosing();
			base.OnFormClosing(e);
		}
	}
}
