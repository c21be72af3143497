/*
 * Drives the search-results pane: the constructor hands a SearchManager seven callbacks, and Start
 * builds one task-pane tab per master document, keyed by its Guid in the tab's Tag, before
 * starting all searches. As results arrive, the callbacks add rows to the found-documents table,
 * update each tab's ratio and counts, and refresh the overall progress bar and the main form's
 * title. Choosing a tab reloads the master text and rebuilds the table from that search's stored
 * documents. Checking rows colours their shared fragments in the master viewer, and a row's button
 * opens a side-by-side view. Any later click in the table closes that view. Reports are written as
 * UTF-8 HTML through a save dialog, either one search at a time or one dialog per search.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using TTRider.UI;
using Framework.Controls;
using System.Configuration;
using System.Runtime.InteropServices;
using XPExplorerBar;
using XPTable.Models;

namespace ViperClient
{
	/// <summary>
	/// Main form Search results pane.
	/// </summary>
	public class PaneMainView : System.Windows.Forms.Form
	{
		// The C# structure equivalent to the FLASHWINFO structure.
		public struct FLASHWINFO {
			/// <summary>
			/// Byte size of this structure, which FlashWindow fills in with Marshal.SizeOf before
			/// the call.
			/// </summary>
			public uint cbSize;
			public IntPtr hwnd;
			public uint dwFlags;
			/// <summary>
			/// Number of flashes; with FLASHW_TIMERNOFG the flashing ends when the window reaches
			/// the foreground instead.
			/// </summary>
			public uint uCount;
			/// <summary>
			/// Milliseconds between flashes, where zero lets the system use its default rate.
			/// </summary>
			public uint dwTimeout;
		}
		// Stop flashing. The system restores the window to its original state.
		public const uint FLASHW_STOP       = 0;
		// Flash the window caption. 
		public const uint FLASHW_CAPTION    = 1;
		// Flash the taskbar button.
		public const uint FLASHW_TRAY       = 2;
		// Flash both the window caption and taskbar button.
		public const uint FLASHW_ALL        = 3;
		// Flash continuously, until the FLASHW_STOP flag is set.
		public const uint FLASHW_TIMER      = 4;
		// Flash continuously until the window comes to the foreground.
		public const uint FLASHW_TIMERNOFG  = 12;
		/// <summary>
		/// Plays a system sound before the captcha dialog opens.
		/// </summary>
		[DllImport("user32.dll")]
		static extern bool MessageBeep(int uType);
		
		/// <summary>
		/// Takes the structure by ref because the native function reads it through a pointer.
		/// </summary>
		[DllImport("user32.dll")]
		static extern int FlashWindowEx(ref FLASHWINFO pwfi);

		/// <summary>
		/// Flashes both the caption and the taskbar button (3 | 12 = 15) until the window is
		/// brought to the foreground; uCount is set to the maximum so the count never ends it
		/// first.
		/// </summary>
		public static void FlashWindow(IntPtr Handle)
		{
			FLASHWINFO fInfo = new FLASHWINFO();
			fInfo.cbSize = Convert.ToUInt32(Marshal.SizeOf(fInfo));
			fInfo.hwnd = Handle;
			fInfo.dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG;
			fInfo.uCount = UInt32.MaxValue;
			fInfo.dwTimeout = 0;
			FlashWindowEx(ref fInfo);
		}

		/// <summary>
		/// Handlers are kept in fields so the same pair is attached in
		/// FoundDocsTable_CellButtonClicked and detached in FoundDocsTable_CellClick.
		/// </summary>
		private ResultViewer.SelectionChangedHandler SplitResultViewerMasterEH;
		private ResultViewer.SelectionChangedHandler SplitResultViewerFoundEH;

		#region Members

		// Linked label: Clicked when user wants to stop all searches.
		private LinkLabel linkLabelStop;
		/// <summary>
		/// Stops only the selected tab's search; it is shown in place of linkLabelSaveReportThis
		/// until that search finishes.
		/// </summary>
		private LinkLabel linkLabelStopThis;

		// Label: Status of current search.
		private Label labelStatus;

		/// <summary>
		/// Shows the selected master document's path.
		/// </summary>
		private Label labelPath;
		private LinkLabel linkLabelDownload;

		/// <summary>
		/// The column model adds these in this order, so cell index 0 is the check box, 1 the URL,
		/// 2 and 3 the two ratios and 4 the button; CheckedRows and the URL click checks depend on
		/// it.
		/// </summary>
		private CheckBoxColumn checkedBoxColumn;
		private TextColumn urlTextColumn;
		private ProgressBarColumn FullPRColumn;
		private ProgressBarColumn AdjustedPRColumn;
		private ButtonColumn actionButtonColumn;
		/// <summary>
		/// Each row's Tag holds the FoundDocumentInformation that AddFoundRow built the row from.
		/// </summary>
		private TableModel FoundDocsTableModel;



		private Panel xpExplorerPanel;
		private LinkLabel linkLabelSaveReport;

		private System.ComponentModel.IContainer components;

		private LinkLabel linkLabelSaveReportThis;
		private XPTable.Models.Table FoundDocsTable;
		private Splitter splitterH1;
		private Splitter splitterV0;
		private XpProgressBar progressBarTotal;
		private Splitter splitterV2;
		/// <summary>
		/// Hidden browser whose Url is switched between local pages and a configured online page
		/// carrying the search's figures in its query string.
		/// </summary>
		private WebBrowser wbSecondary;
		private Splitter splitterV1;
		/// <summary>
		/// Holds the searches, indexed by master document Guid, and raises every On... callback
		/// below.
		/// </summary>
		private ViperClient.SearchManagement.SearchManager m_SearchManager;
		/// <summary>
		/// Non-null only while the captcha dialog is open; it is read and written under lock(this),
		/// so OnAllSearchesFinished can dismiss it.
		/// </summary>
		private Captcha m_Captcha;

		/// <summary>
		/// Both sub-panes are created and parented in PaneMainView_Load, not in
		/// InitializeComponent.
		/// </summary>
		private PaneSingleDoc panelSingleDoc;
		private PaneTwoDoc panelTwoDoc;
		private Splitter splitterV3;
		/// <summary>
		/// Set while the side-by-side view is shown; the two split-view selection handlers read its
		/// common areas, and FoundDocsTable_CellClick resets it to null.
		/// </summary>
		private RemotingTypes.FoundDocumentInformation CurrentDocumentInfo = null;

		private System.Windows.Forms.Panel panelGlobalInfo;
		private System.Windows.Forms.Panel panelGlobalProgress;
		private System.Windows.Forms.Panel panelTasks;
		/// <summary>
		/// Holds one expando per master document; each expando's Tag is the Guid string used to
		/// index m_SearchManager.Searches.
		/// </summary>
		private XPExplorerBar.ViperTaskPane MasterTasks;
		private System.Windows.Forms.Panel panelLinkStopSaveAll;
		private XPTable.Models.ColumnModel FoundDocsColumnModel;

		private System.Windows.Forms.Panel panelCurrentDocumentStats;
		private System.Windows.Forms.Panel panelStatusAndLink;
		private System.Windows.Forms.Panel panelStatus;
		private System.Windows.Forms.Panel panelLinkStopSave;
		private Panel panelPath;
		/// <summary>
		/// Occupies the same bounds as panelSingleDocumentView, and the handlers below keep only
		/// one of the two visible.
		/// </summary>
		private System.Windows.Forms.Panel panelSplitDocumentView;
		private ResultViewer SplitResultViewerFound;
		private ResultViewer SplitResultViewerMaster;
		private System.Windows.Forms.Panel panelSingleDocumentView;
		private ResultViewer MasterDocumentResultViewer;
		/// <summary>
		/// One dialog is shared by all saves, so the HTML filter and extension apply to every
		/// report.
		/// </summary>
		private SaveFileDialog SaveFileDialog;
		/// <summary>
		/// The pane updates this form's title and calls its OnSearchFinish when all searches end.
		/// </summary>
		private MainForm m_MainForm;
		#endregion

		#region Constructor & Destructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="Main">Main form, created this pane</param>
		public PaneMainView(MainForm Main)
		{
			// Wires the UI to the SearchManager. Its callbacks touch controls that exist only
			// after InitializeComponent at the end of this constructor.
			SplitResultViewerMasterEH = new ResultViewer.SelectionChangedHandler(SplitResultViewerMaster_SelectionChanged);
			SplitResultViewerFoundEH = new ResultViewer.SelectionChangedHandler(SplitResultViewerFound_SelectionChanged);

			m_MainForm = Main;

			m_SearchManager = new ViperClient.SearchManagement.SearchManager(
				this,
				new ViperClient.SearchManagement.SearchManager.CaptchaRequest(OnCaptchaRequest),
				new ViperClient.SearchManagement.SearchManager.ConnectionLostCallback(OnConnectionLost),
				new ViperClient.SearchManagement.SearchManager.DocumentFoundCallback(OnDocumentFound),
				new ViperClient.SearchManagement.SearchManager.StatisticsCallback(OnStatistics),
				new ViperClient.SearchManagement.SearchManager.SearchStageCallback(OnSearchStage),
				new ViperClient.SearchManagement.SearchManager.SearchFinishedCallback(OnSearchFinished),
				new ViperClient.SearchManagement.SearchManager.AllSearchesFinishedCallback(OnAllSearchesFinished)
				);
			
			InitializeComponent();
		}

		/// <summary>
		/// Stops every search before telling the manager the pane is closing.
		/// </summary>
		public void OnClosing()
		{
			m_SearchManager.StopAll();
			m_SearchManager.OnClosing();
		}

		/// <summary>
		/// Ends all searches with a reason that marks the server as having dropped the connection.
		/// </summary>
		public void ConnectionDropped()
		{
			m_SearchManager.StopAll(ViperClient.SearchManagement.FinishReason.ServerDropped);
		}

		/// <summary>
		/// Collects rows whose first cell (the check box column) is checked, in the model's current
		/// row order; the result is empty when nothing is checked.
		/// </summary>
		System.Collections.ArrayList CheckedRows()
		{
			System.Collections.ArrayList Result = new System.Collections.ArrayList();
			foreach (XPTable.Models.Row Row in FoundDocsTableModel.Rows)
			{
				if (Row.Cells[0].Checked)
					Result.Add(Row);
			}
			return Result;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Searches are stopped whether or not managed resources are being disposed.
			m_SearchManager.StopAll();
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Spagetthi code of the Pane UI definition (Windows Forms Designer generated code)
		/// <summary>
		/// Docked controls are laid out according to their order in Controls, so reordering the Add
		/// calls near the end of this method changes which panel takes which edge.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelTasks = new System.Windows.Forms.Panel();
			this.xpExplorerPanel = new System.Windows.Forms.Panel();
			this.MasterTasks = new XPExplorerBar.ViperTaskPane();
			this.linkLabelSaveReport = new System.Windows.Forms.LinkLabel();
			this.linkLabelStop = new System.Windows.Forms.LinkLabel();
			this.panelGlobalInfo = new System.Windows.Forms.Panel();
			this.panelGlobalProgress = new System.Windows.Forms.Panel();
			this.progressBarTotal = new Framework.Controls.XpProgressBar();
			this.panelLinkStopSaveAll = new System.Windows.Forms.Panel();
			this.panelCurrentDocumentStats = new System.Windows.Forms.Panel();
			this.panelStatusAndLink = new System.Windows.Forms.Panel();
			this.panelStatus = new System.Windows.Forms.Panel();
			this.labelStatus = new System.Windows.Forms.Label();
			this.panelLinkStopSave = new System.Windows.Forms.Panel();
			this.linkLabelSaveReportThis = new System.Windows.Forms.LinkLabel();
			this.linkLabelStopThis = new System.Windows.Forms.LinkLabel();
			this.panelPath = new System.Windows.Forms.Panel();
			this.labelPath = new System.Windows.Forms.Label();
			this.linkLabelDownload = new System.Windows.Forms.LinkLabel();
			this.panelSplitDocumentView = new System.Windows.Forms.Panel();
			this.SplitResultViewerFound = new global::ViperClient.ResultViewer();
			this.SplitResultViewerMaster = new global::ViperClient.ResultViewer();
			this.panelSingleDocumentView = new System.Windows.Forms.Panel();
			this.MasterDocumentResultViewer = new global::ViperClient.ResultViewer();
			this.SaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.splitterH1 = new System.Windows.Forms.Splitter();
			this.splitterV2 = new System.Windows.Forms.Splitter();
			this.splitterV3 = new System.Windows.Forms.Splitter();
			this.splitterV0 = new System.Windows.Forms.Splitter();
			this.splitterV1 = new System.Windows.Forms.Splitter();
			this.wbSecondary = new System.Windows.Forms.WebBrowser();
			this.FoundDocsTable = new XPTable.Models.Table();
			this.FoundDocsColumnModel = new XPTable.Models.ColumnModel();
			this.checkedBoxColumn = new XPTable.Models.CheckBoxColumn();
			this.urlTextColumn = new XPTable.Models.TextColumn();
			this.FullPRColumn = new XPTable.Models.ProgressBarColumn();
			this.AdjustedPRColumn = new XPTable.Models.ProgressBarColumn();
			this.actionButtonColumn = new XPTable.Models.ButtonColumn();
			this.FoundDocsTableModel = new XPTable.Models.TableModel();
			this.panelTasks.SuspendLayout();
			this.xpExplorerPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.MasterTasks)).BeginInit();
			this.panelGlobalInfo.SuspendLayout();
			this.panelGlobalProgress.SuspendLayout();
			this.panelLinkStopSaveAll.SuspendLayout();
			this.panelCurrentDocumentStats.SuspendLayout();
			this.panelStatusAndLink.SuspendLayout();
			this.panelStatus.SuspendLayout();
			this.panelLinkStopSave.SuspendLayout();
			this.panelPath.SuspendLayout();
			this.panelSplitDocumentView.SuspendLayout();
			this.panelSingleDocumentView.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.FoundDocsTable)).BeginInit();
			this.SuspendLayout();
			// 
			// panelTasks
			// 
			this.panelTasks.Controls.Add(this.xpExplorerPanel);
			this.panelTasks.Location = new System.Drawing.Point(4, 78);
			this.panelTasks.Name = "panelTasks";
			this.panelTasks.Size = new System.Drawing.Size(200, 423);
			this.panelTasks.TabIndex = 0;
			// 
			// xpExplorerPanel
			// 
			this.xpExplorerPanel.AutoScroll = true;
			this.xpExplorerPanel.BackColor = System.Drawing.Color.White;
			this.xpExplorerPanel.Controls.Add(this.MasterTasks);
			this.xpExplorerPanel.Location = new System.Drawing.Point(0, 0);
			this.xpExplorerPanel.Name = "xpExplorerPanel";
			this.xpExplorerPanel.Size = new System.Drawing.Size(200, 423);
			this.xpExplorerPanel.TabIndex = 5;
			// 
			// MasterTasks
			// 
			this.MasterTasks.AutoScroll = true;
			this.MasterTasks.AutoScrollMargin = new System.Drawing.Size(12, 12);
			this.MasterTasks.CustomSettings.GradientEndColor = System.Drawing.SystemColors.Control;
			this.MasterTasks.CustomSettings.GradientStartColor = System.Drawing.Color.LightSlateGray;
			this.MasterTasks.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.MasterTasks.Location = new System.Drawing.Point(0, -6);
			this.MasterTasks.Name = "MasterTasks";
			this.MasterTasks.Size = new System.Drawing.Size(200, 429);
			this.MasterTasks.TabIndex = 4;
			this.MasterTasks.SelectedExpandoChanged += new System.EventHandler(this.MasterTasks_SelectedExpandoChanged);
			// 
			// linkLabelSaveReport
			// 
			this.linkLabelSaveReport.Dock = System.Windows.Forms.DockStyle.Fill;
			this.linkLabelSaveReport.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.linkLabelSaveReport.LinkArea = new System.Windows.Forms.LinkArea(0, 16);
			this.linkLabelSaveReport.Location = new System.Drawing.Point(0, 0);
			this.linkLabelSaveReport.Name = "linkLabelSaveReport";
			this.linkLabelSaveReport.Size = new System.Drawing.Size(200, 30);
			this.linkLabelSaveReport.TabIndex = 6;
			this.linkLabelSaveReport.TabStop = true;
			this.linkLabelSaveReport.Text = "Save All Reports";
			this.linkLabelSaveReport.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.linkLabelSaveReport.Visible = false;
			this.linkLabelSaveReport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelSaveReport_LinkClicked);
			// 
			// linkLabelStop
			// 
			this.linkLabelStop.Dock = System.Windows.Forms.DockStyle.Fill;
			this.linkLabelStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.linkLabelStop.LinkArea = new System.Windows.Forms.LinkArea(0, 8);
			this.linkLabelStop.Location = new System.Drawing.Point(0, 0);
			this.linkLabelStop.Name = "linkLabelStop";
			this.linkLabelStop.Size = new System.Drawing.Size(200, 30);
			this.linkLabelStop.TabIndex = 2;
			this.linkLabelStop.TabStop = true;
			this.linkLabelStop.Text = "Stop All";
			this.linkLabelStop.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.linkLabelStop.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelStop_LinkClicked);
			// 
			// panelGlobalInfo
			// 
			this.panelGlobalInfo.BackColor = System.Drawing.Color.White;
			this.panelGlobalInfo.Controls.Add(this.panelGlobalProgress);
			this.panelGlobalInfo.Controls.Add(this.panelLinkStopSaveAll);
			this.panelGlobalInfo.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelGlobalInfo.Location = new System.Drawing.Point(0, 3);
			this.panelGlobalInfo.Name = "panelGlobalInfo";
			this.panelGlobalInfo.Size = new System.Drawing.Size(810, 30);
			this.panelGlobalInfo.TabIndex = 1;
			// 
			// panelGlobalProgress
			// 
			this.panelGlobalProgress.Controls.Add(this.progressBarTotal);
			this.panelGlobalProgress.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelGlobalProgress.Location = new System.Drawing.Point(200, 0);
			this.panelGlobalProgress.Name = "panelGlobalProgress";
			this.panelGlobalProgress.Padding = new System.Windows.Forms.Padding(3);
			this.panelGlobalProgress.Size = new System.Drawing.Size(610, 30);
			this.panelGlobalProgress.TabIndex = 9;
			// 
			// progressBarTotal
			// 
			this.progressBarTotal.ColorBackGround = System.Drawing.Color.White;
			this.progressBarTotal.ColorBarBorder = System.Drawing.SystemColors.Highlight;
			this.progressBarTotal.ColorBarCenter = System.Drawing.SystemColors.Highlight;
			this.progressBarTotal.ColorText = System.Drawing.SystemColors.Control;
			this.progressBarTotal.Dock = System.Windows.Forms.DockStyle.Fill;
			this.progressBarTotal.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.progressBarTotal.Location = new System.Drawing.Point(3, 3);
			this.progressBarTotal.Name = "progressBarTotal";
			this.progressBarTotal.Position = 0;
			this.progressBarTotal.PositionMax = 100;
			this.progressBarTotal.PositionMin = 0;
			this.progressBarTotal.Size = new System.Drawing.Size(604, 24);
			this.progressBarTotal.SteepDistance = ((byte)(0));
			this.progressBarTotal.TabIndex = 8;
			this.progressBarTotal.Text = "Searching...";
			this.progressBarTotal.TextShadowAlpha = ((byte)(0));
			// 
			// panelLinkStopSaveAll
			// 
			this.panelLinkStopSaveAll.Controls.Add(this.linkLabelSaveReport);
			this.panelLinkStopSaveAll.Controls.Add(this.linkLabelStop);
			this.panelLinkStopSaveAll.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelLinkStopSaveAll.Location = new System.Drawing.Point(0, 0);
			this.panelLinkStopSaveAll.Name = "panelLinkStopSaveAll";
			this.panelLinkStopSaveAll.Size = new System.Drawing.Size(200, 30);
			this.panelLinkStopSaveAll.TabIndex = 8;
			// 
			// panelCurrentDocumentStats
			// 
			this.panelCurrentDocumentStats.BackColor = System.Drawing.Color.White;
			this.panelCurrentDocumentStats.Controls.Add(this.panelStatusAndLink);
			this.panelCurrentDocumentStats.Controls.Add(this.panelPath);
			this.panelCurrentDocumentStats.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelCurrentDocumentStats.Location = new System.Drawing.Point(4, 36);
			this.panelCurrentDocumentStats.Name = "panelCurrentDocumentStats";
			this.panelCurrentDocumentStats.Size = new System.Drawing.Size(806, 36);
			this.panelCurrentDocumentStats.TabIndex = 6;
			// 
			// panelStatusAndLink
			// 
			this.panelStatusAndLink.Controls.Add(this.panelStatus);
			this.panelStatusAndLink.Controls.Add(this.panelLinkStopSave);
			this.panelStatusAndLink.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelStatusAndLink.Location = new System.Drawing.Point(0, 17);
			this.panelStatusAndLink.Name = "panelStatusAndLink";
			this.panelStatusAndLink.Size = new System.Drawing.Size(806, 19);
			this.panelStatusAndLink.TabIndex = 34;
			// 
			// panelStatus
			// 
			this.panelStatus.Controls.Add(this.labelStatus);
			this.panelStatus.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelStatus.Location = new System.Drawing.Point(0, 0);
			this.panelStatus.Name = "panelStatus";
			this.panelStatus.Size = new System.Drawing.Size(734, 19);
			this.panelStatus.TabIndex = 37;
			// 
			// labelStatus
			// 
			this.labelStatus.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelStatus.Location = new System.Drawing.Point(0, 0);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(734, 19);
			this.labelStatus.TabIndex = 35;
			this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panelLinkStopSave
			// 
			this.panelLinkStopSave.Controls.Add(this.linkLabelSaveReportThis);
			this.panelLinkStopSave.Controls.Add(this.linkLabelStopThis);
			this.panelLinkStopSave.Dock = System.Windows.Forms.DockStyle.Right;
			this.panelLinkStopSave.Location = new System.Drawing.Point(734, 0);
			this.panelLinkStopSave.Name = "panelLinkStopSave";
			this.panelLinkStopSave.Size = new System.Drawing.Size(72, 19);
			this.panelLinkStopSave.TabIndex = 39;
			// 
			// linkLabelSaveReportThis
			// 
			this.linkLabelSaveReportThis.Dock = System.Windows.Forms.DockStyle.Fill;
			this.linkLabelSaveReportThis.Location = new System.Drawing.Point(0, 0);
			this.linkLabelSaveReportThis.Name = "linkLabelSaveReportThis";
			this.linkLabelSaveReportThis.Size = new System.Drawing.Size(72, 19);
			this.linkLabelSaveReportThis.TabIndex = 36;
			this.linkLabelSaveReportThis.TabStop = true;
			this.linkLabelSaveReportThis.Text = "Save Report";
			this.linkLabelSaveReportThis.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.linkLabelSaveReportThis.Visible = false;
			this.linkLabelSaveReportThis.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelSaveReportThis_LinkClicked);
			// 
			// linkLabelStopThis
			// 
			this.linkLabelStopThis.Dock = System.Windows.Forms.DockStyle.Fill;
			this.linkLabelStopThis.Location = new System.Drawing.Point(0, 0);
			this.linkLabelStopThis.Name = "linkLabelStopThis";
			this.linkLabelStopThis.Size = new System.Drawing.Size(72, 19);
			this.linkLabelStopThis.TabIndex = 34;
			this.linkLabelStopThis.TabStop = true;
			this.linkLabelStopThis.Text = "Stop Current";
			this.linkLabelStopThis.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.linkLabelStopThis.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelStopThis_LinkClicked);
			// 
			// panelPath
			// 
			this.panelPath.Controls.Add(this.labelPath);
			this.panelPath.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelPath.Location = new System.Drawing.Point(0, 0);
			this.panelPath.Name = "panelPath";
			this.panelPath.Size = new System.Drawing.Size(806, 17);
			this.panelPath.TabIndex = 38;
			// 
			// labelPath
			// 
			this.labelPath.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelPath.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.labelPath.Location = new System.Drawing.Point(0, 0);
			this.labelPath.Name = "labelPath";
			this.labelPath.Size = new System.Drawing.Size(806, 17);
			this.labelPath.TabIndex = 33;
			this.labelPath.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// linkLabelDownload
			// 
			this.linkLabelDownload.Location = new System.Drawing.Point(0, 0);
			this.linkLabelDownload.Name = "linkLabelDownload";
			this.linkLabelDownload.Size = new System.Drawing.Size(100, 23);
			this.linkLabelDownload.TabIndex = 28;
			// 
			// panelSplitDocumentView
			// 
			this.panelSplitDocumentView.Controls.Add(this.SplitResultViewerFound);
			this.panelSplitDocumentView.Controls.Add(this.SplitResultViewerMaster);
			this.panelSplitDocumentView.Location = new System.Drawing.Point(204, 207);
			this.panelSplitDocumentView.Name = "panelSplitDocumentView";
			this.panelSplitDocumentView.Size = new System.Drawing.Size(580, 294);
			this.panelSplitDocumentView.TabIndex = 4;
			this.panelSplitDocumentView.Resize += new System.EventHandler(this.panelSplitDocumentView_Resize);
			// 
			// SplitResultViewerFound
			// 
			this.SplitResultViewerFound.BackColor = System.Drawing.SystemColors.Window;
			this.SplitResultViewerFound.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.SplitResultViewerFound.CausesValidation = false;
			this.SplitResultViewerFound.Dock = System.Windows.Forms.DockStyle.Right;
			this.SplitResultViewerFound.ImeMode = System.Windows.Forms.ImeMode.On;
			this.SplitResultViewerFound.Location = new System.Drawing.Point(304, 0);
			this.SplitResultViewerFound.Name = "SplitResultViewerFound";
			this.SplitResultViewerFound.Size = new System.Drawing.Size(276, 294);
			this.SplitResultViewerFound.TabIndex = 1;
			// 
			// SplitResultViewerMaster
			// 
			this.SplitResultViewerMaster.BackColor = System.Drawing.SystemColors.Window;
			this.SplitResultViewerMaster.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.SplitResultViewerMaster.CausesValidation = false;
			this.SplitResultViewerMaster.Dock = System.Windows.Forms.DockStyle.Left;
			this.SplitResultViewerMaster.ImeMode = System.Windows.Forms.ImeMode.On;
			this.SplitResultViewerMaster.Location = new System.Drawing.Point(0, 0);
			this.SplitResultViewerMaster.Name = "SplitResultViewerMaster";
			this.SplitResultViewerMaster.Size = new System.Drawing.Size(305, 294);
			this.SplitResultViewerMaster.TabIndex = 0;
			// 
			// panelSingleDocumentView
			// 
			this.panelSingleDocumentView.Controls.Add(this.MasterDocumentResultViewer);
			this.panelSingleDocumentView.Location = new System.Drawing.Point(204, 207);
			this.panelSingleDocumentView.Name = "panelSingleDocumentView";
			this.panelSingleDocumentView.Size = new System.Drawing.Size(580, 294);
			this.panelSingleDocumentView.TabIndex = 4;
			this.panelSingleDocumentView.VisibleChanged += new System.EventHandler(this.panelSingleDocumentView_VisibleChanged);
			// 
			// MasterDocumentResultViewer
			// 
			this.MasterDocumentResultViewer.BackColor = System.Drawing.SystemColors.Window;
			this.MasterDocumentResultViewer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.MasterDocumentResultViewer.CausesValidation = false;
			this.MasterDocumentResultViewer.ImeMode = System.Windows.Forms.ImeMode.On;
			this.MasterDocumentResultViewer.Location = new System.Drawing.Point(0, 0);
			this.MasterDocumentResultViewer.Name = "MasterDocumentResultViewer";
			this.MasterDocumentResultViewer.Size = new System.Drawing.Size(580, 294);
			this.MasterDocumentResultViewer.TabIndex = 0;
			this.MasterDocumentResultViewer.VisibleChanged += new System.EventHandler(this.MasterDocumentResultViewer_VisibleChanged);
			// 
			// SaveFileDialog
			// 
			this.SaveFileDialog.DefaultExt = "html";
			this.SaveFileDialog.Filter = "HTML files|*.html";
			// 
			// splitterH1
			// 
			this.splitterH1.Location = new System.Drawing.Point(0, 36);
			this.splitterH1.Name = "splitterH1";
			this.splitterH1.Size = new System.Drawing.Size(4, 584);
			this.splitterH1.TabIndex = 6;
			this.splitterH1.TabStop = false;
			// 
			// splitterV2
			// 
			this.splitterV2.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitterV2.Enabled = false;
			this.splitterV2.Location = new System.Drawing.Point(4, 72);
			this.splitterV2.Name = "splitterV2";
			this.splitterV2.Size = new System.Drawing.Size(806, 3);
			this.splitterV2.TabIndex = 7;
			this.splitterV2.TabStop = false;
			// 
			// splitterV3
			// 
			this.splitterV3.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitterV3.Location = new System.Drawing.Point(4, 75);
			this.splitterV3.Name = "splitterV3";
			this.splitterV3.Size = new System.Drawing.Size(806, 3);
			this.splitterV3.TabIndex = 7;
			this.splitterV3.TabStop = false;
			// 
			// splitterV0
			// 
			this.splitterV0.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitterV0.Enabled = false;
			this.splitterV0.Location = new System.Drawing.Point(0, 0);
			this.splitterV0.Name = "splitterV0";
			this.splitterV0.Size = new System.Drawing.Size(810, 3);
			this.splitterV0.TabIndex = 7;
			this.splitterV0.TabStop = false;
			// 
			// splitterV1
			// 
			this.splitterV1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitterV1.Enabled = false;
			this.splitterV1.Location = new System.Drawing.Point(0, 33);
			this.splitterV1.Name = "splitterV1";
			this.splitterV1.Size = new System.Drawing.Size(810, 3);
			this.splitterV1.TabIndex = 8;
			this.splitterV1.TabStop = false;
			// 
			// wbSecondary
			// 
			this.wbSecondary.Location = new System.Drawing.Point(4, 507);
			this.wbSecondary.Name = "wbSecondary";
			this.wbSecondary.ScrollBarsEnabled = false;
			this.wbSecondary.Size = new System.Drawing.Size(768, 10);
			this.wbSecondary.TabIndex = 1;
			this.wbSecondary.Url = new System.Uri("", System.UriKind.Relative);
			this.wbSecondary.Visible = false;
			// 
			// FoundDocsTable
			// 
			this.FoundDocsTable.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.FoundDocsTable.ColumnModel = this.FoundDocsColumnModel;
			this.FoundDocsTable.Cursor = System.Windows.Forms.Cursors.Default;
			this.FoundDocsTable.EnableToolTips = true;
			this.FoundDocsTable.Location = new System.Drawing.Point(204, 78);
			this.FoundDocsTable.MultiSelect = true;
			this.FoundDocsTable.Name = "FoundDocsTable";
			this.FoundDocsTable.NoItemsText = "No documents have been found so far";
			this.FoundDocsTable.Size = new System.Drawing.Size(580, 128);
			this.FoundDocsTable.TabIndex = 0;
			this.FoundDocsTable.TableModel = this.FoundDocsTableModel;
			this.FoundDocsTable.BeforePaintCell += new XPTable.Events.PaintCellEventHandler(this.FoundDocsTable_BeforePaintCell);
			this.FoundDocsTable.CellMouseEnter += new XPTable.Events.CellMouseEventHandler(this.FoundDocsTable_CellMouseEnter);
			this.FoundDocsTable.CellClick += new XPTable.Events.CellMouseEventHandler(this.FoundDocsTable_CellClick);
			this.FoundDocsTable.CellCheckChanged += new XPTable.Events.CellCheckBoxEventHandler(this.FoundDocsTable_CellCheckChanged);
			this.FoundDocsTable.SelectionChanged += new XPTable.Events.SelectionEventHandler(this.FoundDocsTable_SelectionChanged);
			this.FoundDocsTable.CellMouseLeave += new XPTable.Events.CellMouseEventHandler(this.FoundDocsTable_CellMouseLeave);
			this.FoundDocsTable.CellButtonClicked += new XPTable.Events.CellButtonEventHandler(this.FoundDocsTable_CellButtonClicked);
			// 
			// FoundDocsColumnModel
			// 
			this.FoundDocsColumnModel.Columns.AddRange(new XPTable.Models.Column[] {
            this.checkedBoxColumn,
            this.urlTextColumn,
            this.FullPRColumn,
            this.AdjustedPRColumn,
            this.actionButtonColumn});
			// 
			// checkedBoxColumn
			// 
			this.checkedBoxColumn.Alignment = XPTable.Models.ColumnAlignment.Center;
			this.checkedBoxColumn.DrawText = false;
			this.checkedBoxColumn.Selectable = false;
			this.checkedBoxColumn.Text = "";
			this.checkedBoxColumn.ToolTipText = "Check this box to highlight document\'s plagiarized fragments.";
			this.checkedBoxColumn.Width = 16;
			// 
			// urlTextColumn
			// 
			this.urlTextColumn.Editable = false;
			this.urlTextColumn.Selectable = false;
			this.urlTextColumn.Text = "URL";
			this.urlTextColumn.ToolTipText = "URL of a plagiarised document.";
			this.urlTextColumn.Width = 300;
			// 
			// FullPRColumn
			// 
			this.FullPRColumn.Selectable = false;
			this.FullPRColumn.Text = "Full PR";
			this.FullPRColumn.ToolTipText = "Document\'s Plagiarism Ratio calculated for zalteno fragments identified.";
			// 
			// AdjustedPRColumn
			// 
			this.AdjustedPRColumn.Selectable = false;
			this.AdjustedPRColumn.Text = "Filtered PR";
			this.AdjustedPRColumn.ToolTipText = "Document\'s Plagiarism Ratio calculated for plagiarism fragments with minimal leng" +
				"th set on search setting page.";
			// 
			// actionButtonColumn
			// 
			this.actionButtonColumn.Sortable = false;
			this.actionButtonColumn.Text = "Side-By-Side";
			this.actionButtonColumn.ToolTipText = "Click to start side-by-side comparison of master document with this document.";
			this.actionButtonColumn.Width = 90;
			// 
			// PaneMainView
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(810, 620);
			this.Controls.Add(this.panelSingleDocumentView);
			this.Controls.Add(this.panelSplitDocumentView);
			this.Controls.Add(this.wbSecondary);
			this.Controls.Add(this.FoundDocsTable);
			this.Controls.Add(this.splitterV3);
			this.Controls.Add(this.splitterV2);
			this.Controls.Add(this.panelCurrentDocumentStats);
			this.Controls.Add(this.splitterH1);
			this.Controls.Add(this.splitterV1);
			this.Controls.Add(this.panelGlobalInfo);
			this.Controls.Add(this.splitterV0);
			this.Controls.Add(this.panelTasks);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "PaneMainView";
			this.Load += new System.EventHandler(this.PaneMainView_Load);
			this.panelTasks.ResumeLayout(false);
			this.xpExplorerPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.MasterTasks)).EndInit();
			this.panelGlobalInfo.ResumeLayout(false);
			this.panelGlobalProgress.ResumeLayout(false);
			this.panelLinkStopSaveAll.ResumeLayout(false);
			this.panelCurrentDocumentStats.ResumeLayout(false);
			this.panelStatusAndLink.ResumeLayout(false);
			this.panelStatus.ResumeLayout(false);
			this.panelLinkStopSave.ResumeLayout(false);
			this.panelPath.ResumeLayout(false);
			this.panelSplitDocumentView.ResumeLayout(false);
			this.panelSingleDocumentView.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.FoundDocsTable)).EndInit();
			this.ResumeLayout(false);

        }
        #endregion

		/// <summary>
		/// Creates the two document sub-forms as child controls of panelSingleDocumentView.
		/// TopLevel must be false before a Form can take a Parent; panelTwoDoc is left visible and
		/// panelSingleDoc hidden.
		/// </summary>
		private void PaneMainView_Load(object sender, System.EventArgs e)
		{
			panelSingleDoc = new PaneSingleDoc();
			panelSingleDoc.TopLevel = false;
			panelSingleDoc.Parent = this.panelSingleDocumentView;
			panelSingleDoc.Dock = DockStyle.Fill;
			panelSingleDoc.Visible = false;

			panelTwoDoc = new PaneTwoDoc();
			panelTwoDoc.TopLevel = false;
			panelTwoDoc.Parent = this.panelSingleDocumentView;
			panelTwoDoc.Dock = DockStyle.Fill;
			panelTwoDoc.Visible = true;
		}

		/// <summary>
		/// Updates currently selected document statistics.
		/// </summary>
		void UpdateCurrentDocumentStatus()
		{
            // Refreshes only the header strip: path, status text and which of the two links is
            // shown. The assignment inside the Visible line shows Save Report when the search is
            // finished and Stop Current otherwise, so exactly one link is visible.
            if (MasterTasks.SelectedExpando == null)
                return;

			// Getting selected search
			ViperClient.SearchManagement.SearchData Data = m_SearchManager.Searches[MasterTasks.SelectedExpando.Tag as string] as ViperClient.SearchManagement.SearchData;

			// Showing document's path
			labelPath.Text = Data.MasterDocument.Path;

			// Showing Stop/SaveReport buttons or neither
			linkLabelStopThis.Visible = !(linkLabelSaveReportThis.Visible = Data.IsFinished);

			// Showing status
			labelStatus.Text = Data.StatusText;
		}

		/// <summary>
		/// When user clicks on the document tab, updates the right panel (statistics and found documents list)
		/// </summary>
		void UpdateCurrentDocument()
		{
			// Rebuilds the whole right side for the selected tab. It clears the highlighting
			// because every rebuilt row starts unchecked, reloads the master text, and refills the
			// table from the search's stored documents.
			UpdateCurrentDocumentStatus();

			if (MasterTasks.SelectedExpando == null)
				return;

			// Getting selected search
			ViperClient.SearchManagement.SearchData Data = m_SearchManager.Searches[MasterTasks.SelectedExpando.Tag as string] as ViperClient.SearchManagement.SearchData;

			// An empty list removes any colouring left over from rows checked on a previously
			// selected tab.
			MasterDocumentResultViewer.SetCommonAreas(new System.Collections.ArrayList());
			MasterDocumentResultViewer.SetText(Data.MasterDocument.Text);

			// Clearing document list
			FoundDocsTableModel.Rows.Clear();

			// Adding all already found documents to the list
			lock(Data.Documents)
			foreach(RemotingTypes.FoundDocumentInformation DocInfo in Data.Documents.Values)
				AddFoundRow(DocInfo);

			// Updating current documents list columns
			if(FoundDocsTable.SortingColumn != -1)
				FoundDocsTable.Sort(FoundDocsTable.SortingColumn, FoundDocsTable.ColumnModel.Columns[FoundDocsTable.SortingColumn].SortOrder);
		}

		/// <summary>
		/// Updates current search overall statistics
		/// </summary>
		void UpdateGlobalStatistics()
		{
			// Percent is computed in integers with the multiplication first; for example, 7 of 20
			// gives 700 / 20 = 35, while dividing first would give 0. A total of zero shows 0.
			RemotingTypes.SearchStatistics Statistics = m_SearchManager.CombinedStatistics;
			progressBarTotal.Position = (Statistics.DocumentsTotal == 0) ? 0 : (100 * Statistics.DocumentsProcessed) / Statistics.DocumentsTotal;
			progressBarTotal.Text = string.Format("Searching, {0} of {1} results are processed...", Statistics.DocumentsProcessed, Statistics.DocumentsTotal);
			m_MainForm.Text = string.Format("Viper - {0} of {1} results are processed, searching further", Statistics.DocumentsProcessed, Statistics.DocumentsTotal);
		}

		/// <summary>
		///  Adds row to "list of the found documents".
		/// </summary>
		/// <param name="DocumentInfo">Information about found document</param>
		void AddFoundRow(RemotingTypes.FoundDocumentInformation DocumentInfo)
		{
			// Builds cells in column order: an unchecked box, the URL, both ratios shown as
			// progress bars, and a "Compare" button.
			XPTable.Models.Row Row = new XPTable.Models.Row(new XPTable.Models.Cell[]{
				new XPTable.Models.Cell("", false),
				new XPTable.Models.Cell(DocumentInfo.URL),
				new XPTable.Models.Cell(DocumentInfo.FullPR),
				new XPTable.Models.Cell(DocumentInfo.AdjustedPR),
				new XPTable.Models.Cell("Compare")});
			Row.Tag = DocumentInfo;
			FoundDocsTableModel.Rows.Add(Row);
		}

        /// <summary>
        /// Linear search of the tabs by Guid; it returns null when none matches, and OnStatistics
        /// and OnSearchFinished use the result without a check.
        /// </summary>
        private ViperExpando GetExpando(string sMasterDocumentID)
        {
            foreach (ViperExpando Expando in MasterTasks.Expandos)
            {
                if (sMasterDocumentID == (string)Expando.Tag)
                    return Expando;
            }
            return null;
        }

		/// <summary>
		/// Generates shades of colors - hue paint
		/// </summary>
		/// <param name="ResultsCount">Full number of fragments to paint</param>
		/// <param name="iColor">Number of currently selected fragment</param>
		/// <returns>Generated shade of a color</returns>
		public System.Drawing.Color SelectColor(int ResultsCount, int iColor)
		{
			// Color is specified in HSB components
			HSBColor C = new HSBColor(200 * (iColor + 1) / ResultsCount, 150, 255);
			// HSB to RGB converted
			return HSBColor.FromHSB(C);
		}

		/// <summary>
		/// Saves report for one of the sub-searches.
		/// </summary>
		/// <param name="SearchData">Search data which contains information for the report</param>
		void SaveReport(ViperClient.SearchManagement.SearchData SearchData)
		{
			// Suggests a file name from the master document's name without its extension.
			// Cancelling the dialog writes nothing.
			SaveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(SearchData.MasterDocument.Name) + "_Viper";
			if(DialogResult.OK == SaveFileDialog.ShowDialog(this))
			{
				HTMLCreator h = new HTMLCreator();
				h.StartReport("Viper plagiarism report for '" + SearchData.MasterDocument.Name + "'");
				h.CommonPR = SearchData.PR;
				h.QuotedAreas = SearchData.QuotedAreas;
				h.TotalQuotes = SearchData.TotalQuotes;
				h.FoundQuotes = SearchData.FoundQuotes;

				h.FileName = SearchData.MasterDocument.Path;
				h.MD = SearchData.MasterDocument.Text;

				// Hues come from SelectColor, so 3 documents get hues 66, 133 and 200 in the
				// dictionary's enumeration order.
				int color = 0;
				lock(SearchData.Documents)
				foreach(RemotingTypes.FoundDocumentInformation di in SearchData.Documents.Values)
				{
					// color is post-incremented, so the first document gets index 0 and hues run
					// from 200/n up to 200.
					h.AddFD(di.URL, di.Text, SelectColor(SearchData.Documents.Count, color++), di.AdjustedPR, di.MasterCommonAreas, di.FoundCommonAreas);
				}
				// The report text is complete only after StopReport, and it is read from h.Report
				// below.
				h.AddToReport();
				h.StopReport();

				// OpenFile opens the file the user picked; the UTF-8 bytes of the report replace
				// its contents.
				System.IO.Stream TargetStream = SaveFileDialog.OpenFile();
				byte[] ByteData = Encoding.UTF8.GetBytes(h.Report);
				TargetStream.Write(ByteData, 0, ByteData.Length);
				TargetStream.Close();
			}
		}

		#region UI Callbacks

		/// <summary>
		/// Main form calls this method and setup pane into the main regime of Viper operation.
		/// </summary>
		public void Start()
		{
			// Picks one of two local pages for the hidden browser, depending on whether an
			// internet connection test succeeds.
			if (AAHelper.TestInternetConnection())
			{
				wbSecondary.Url = new System.Uri(System.Windows.Forms.Application.StartupPath + "\\Html\\ViperScanning.htm");
			}
			else
			{
				wbSecondary.Url = new System.Uri(System.Windows.Forms.Application.StartupPath + "\\Html\\Secondary.htm");
			}

			// Init runs before the tabs are built, and StartAll runs only after them, so callbacks
			// find a tab for each master document.
			m_SearchManager.Init();

			linkLabelStop.Visible = true;
			linkLabelSaveReport.Visible = false;
			linkLabelSaveReportThis.Visible = false;

			// Initializing "document tabs". Tabs are empty until SearchManager gets some server data back.
			MasterTasks.Expandos.Clear();
			// One tab per configured master document, each starting inactive; the Guid is stored
			// in Tag as the key used by every lookup in this class.
			foreach (RemotingTypes.MasterDocument Document in Settings.Search.MasterDocuments)
			{
				ViperExpando Expando = new ViperExpando(Document.Guid, Document.Name);
				Expando.CustomHeaderSettings.TitleFont = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 8.0f, System.Drawing.FontStyle.Underline);
				Expando.CustomHeaderSettings.TitleRadius = 1;
				Expando.CustomHeaderSettings.NormalTitleColor = Color.Black;
				Expando.CustomHeaderSettings.NormalTitleHotColor = Color.Black;
				Expando.Text = Document.Name;
				Expando.Tag = Document.Guid;
				MasterTasks.Expandos.Add(Expando);
				Expando.SetInactive();
			}
			// Indexing element 0 requires at least one master document in the settings; that tab
			// is activated and its empty table is shown before searches start.
			MasterTasks.Expandos[0].SetActive();
			UpdateCurrentDocument();

			// Initializing SearchManager and starting searches
			m_SearchManager.StartAll();
		}

		/// <summary>
		/// Main form calls this method to stop SearchManager
		/// </summary>
		public void Cleanup()
		{
			// Passes cleanup through to the search manager; the pane keeps no other state to
			// reset.
			m_SearchManager.Cleanup();
		}

		/// <summary>
		/// SearchManager's notification delegate. Called when server returns correct search results and we have captcha to buzz user with.
		/// </summary>
		/// <param name="CaptchaID">Captcha ID to reply back</param>
		/// <param name="ImageData">Captcha image</param>
		/// <param name="MinutesTimeout">Captcha timeout</param>
		public void OnCaptchaRequest(string CaptchaID, byte[] ImageData, int MinutesTimeout)
		{
			// The dialog's timeout is one minute shorter than the server's, for example 4 minutes
			// for a 5-minute request. OK sends the typed code back through the remoting
			// connection, Cancel stops every search, and any other result does nothing further.
			try
			{
				// Published under the lock so OnAllSearchesFinished can dismiss the open dialog.
				lock(this)
					m_Captcha = new Captcha(ImageData, MinutesTimeout - 1);
				
				FlashWindow(m_MainForm.Handle);
				MessageBeep(-1);
				DialogResult Result = m_Captcha.ShowDialog(m_MainForm);
				if (Result == DialogResult.OK)
				{
					// The shared remoting connection is cast to the captcha interface to send the
					// reply.
					RemotingTypes.IServerCaptcha Captcha = (RemotingTypes.IServerCaptcha)Globals.RemotingConnection;
					Captcha.ReplyCaptcha(CaptchaID, m_Captcha.CaptchaValue);
				}
				if (Result == DialogResult.Cancel)
				{
					m_SearchManager.StopAll();
					System.Windows.Forms.MessageBox.Show(this, "Sorry, you did not enter code in time, your search has been stopped.", "Search stopped", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
				}
			}
			finally
			{
				// Cleared even if showing the dialog or replying throws, so a later dismiss never
				// targets a closed dialog.
				lock(this)
					m_Captcha = null;
			}
		}

		/// <summary>
		/// SearchManager's notification delegate. Called when server's connection no longer active.
		/// </summary>
		public void OnConnectionLost(System.DateTime SessionExpiration)
		{
            // Only reports the loss; the searches are stopped elsewhere, through
            // ConnectionDropped.
            string Message = "Connection with server was lost unexpectedly. Please try scanning with Viper again in a few moments.";
			System.Windows.Forms.MessageBox.Show(this, Message, "Connection lost", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
		}

		/// <summary>
		/// SearchManager's notification delegate. Called when server finds a new document.
		/// </summary>
		/// <param name="sMasterDocumentID">ID of a master document for this search</param>
		/// <param name="DocumentInfo">Information about found document</param>
		public void OnDocumentFound(string sMasterDocumentID, RemotingTypes.FoundDocumentInformation DocumentInfo)
		{
			// If we have expanded document expando knows about, update the document list
            if (MasterTasks.SelectedExpando != null && (MasterTasks.SelectedExpando.Tag as string) == sMasterDocumentID)
			{
				// A row is added only when the document belongs to the selected tab; documents for
				// other tabs appear when that tab is chosen and UpdateCurrentDocument rebuilds the
				// table. New rows are appended, so the current sort is reapplied.
				AddFoundRow(DocumentInfo);
				if(FoundDocsTable.SortingColumn != -1)
					FoundDocsTable.Sort(FoundDocsTable.SortingColumn, FoundDocsTable.ColumnModel.Columns[FoundDocsTable.SortingColumn].SortOrder);
			}
			// Update PR inside this expando
			foreach (ViperExpando Expando in MasterTasks.Expandos)
			{
				// Copies the search's overall ratio, which is held in SearchData rather than in
				// DocumentInfo, into the matching tab.
				if ((string)Expando.Tag == sMasterDocumentID)
				{
					Expando.m_PaneItem.PR = (m_SearchManager.Searches[sMasterDocumentID] as ViperClient.SearchManagement.SearchData).PR;
					break;
				}
			}
		}

		/// <summary>
		/// SearchManager's notification delegate. Called when sufficient amount of searches is processed and new statistics is available.
		/// </summary>
		/// <param name="sMasterDocumentID">ID of a master document for this search</param>
		/// <param name="Statistics">New search statistics</param>
		public void OnStatistics(string sMasterDocumentID, RemotingTypes.SearchStatistics Statistics)
		{
			// Statistics that arrive after a search has finished are ignored, so the finished tab
			// and the global bar keep their final figures.
			if ((m_SearchManager.Searches[sMasterDocumentID] as ViperClient.SearchManagement.SearchData).IsFinished)
				return;

			// Updates the tab's own counts, then recomputes the combined progress.
			GetExpando(sMasterDocumentID).m_PaneItem.SetDocuments(Statistics.DocumentsTotal, Statistics.DocumentsProcessed);
			UpdateGlobalStatistics();
		}

		/// <summary>
		/// SearchManager's notification delegate. Called when search on server has transitioned into a new search stage.
		/// </summary>
		/// <param name="sMasterDocumentID">ID of a master document for this search</param>
		public void OnSearchStage(string sMasterDocumentID)
		{
			// A stage change affects only the status text and links, so the found-documents table
			// is left alone.
			UpdateCurrentDocumentStatus();
		}

		/// <summary>
		/// SearchManager's notification delegate. Called when search is finished on the server.
		/// </summary>
		/// <param name="sMasterDocumentID">ID of a master document for this search</param>
		public void OnSearchFinished(string sMasterDocumentID)
		{
			// The tab's Tag equals sMasterDocumentID, so this fetches that search's data. The word
			// count is the number of space-separated tokens in the master text; for example, "a  b
			// c" gives 3.
			ViperClient.SearchManagement.SearchData SearchData = m_SearchManager.Searches[GetExpando(sMasterDocumentID).Tag as string] as ViperClient.SearchManagement.SearchData;
			string[] words = SearchData.MasterDocument.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (AAHelper.TestInternetConnection())
			{
				// The online page receives the ratio, word count, URL-encoded file name and
				// URL-encoded user name in its query string. Without a connection the browser
				// keeps its current page.
				wbSecondary.Url = new System.Uri(ConfigurationManager.AppSettings["OnlineSecondary"] + "?plagiarism=" + SearchData.PR.ToString() + "&words=" + words.Length.ToString() + "&filename="+System.Net.WebUtility.UrlEncode(Globals._FilePathAndName) + "&username=" + System.Net.WebUtility.UrlEncode(Globals._UserName));

			}
			
			
			// The tab is marked finished before the header is refreshed, so the Save Report link
			// can appear if this tab is selected.
			GetExpando(sMasterDocumentID).m_PaneItem.SetFinished();
			UpdateGlobalStatistics();
			UpdateCurrentDocumentStatus();
		}

		/// <summary>
		/// SearchManager's notification delegate. Called when all search results have been requested from the server.
		/// </summary>
		void OnAllSearchesFinished()
		{
			// Closes a captcha dialog that is still open, under the same lock OnCaptchaRequest
			// uses.
			lock(this)
				if (m_Captcha != null)
					m_Captcha.Dismiss();

			// Replaces Stop All with Save All Reports, and fills the bar to 100 whatever the last
			// statistics said.
			linkLabelStop.Visible = false;
			linkLabelSaveReport.Visible = true;
			progressBarTotal.Position = 100;

			progressBarTotal.Text = "All searches are finished, " + m_SearchManager.CombinedStatistics.DocumentsProcessed.ToString() + " documents found.";
			m_MainForm.Text = "Viper - Finished";

			// Lets the main form react once every search has ended.
			m_MainForm.OnSearchFinish();
		}

		#endregion

		/// <summary>
		/// Recolours everything from scratch on each check change: all rows go back to white, then
		/// only the checked ones get hues.
		/// </summary>
		private void FoundDocsTable_CellCheckChanged(object sender, XPTable.Events.CellCheckBoxEventArgs e)
		{
			foreach (XPTable.Models.Row Row in FoundDocsTableModel.Rows)
			{
				Row.BackColor = Color.White;
			}

			ArrayList InterestingRows = new ArrayList();
			Hashtable Documents2Rows = new Hashtable();
            
            // 1. Getting the list of checked documents.
			foreach (XPTable.Models.Row Row in CheckedRows())
			{
                // Rows are keyed by their FoundDocumentInformation so each sorted document can
                // find its row again.
                Documents2Rows[Row.Tag] = Row;
                InterestingRows.Add(Row.Tag);
			}

            // 2. Sort this list, so the least referenced documents will be first 
            //    (hence, the color will apply first for the least referenced set of fragments)
			InterestingRows.Sort(new RatingSorter());

            // 3. Traverse the list of found documents, such that the least referenced are handled first.
            int iColor = 0;
			// Hue is 200 * i / n, starting at 0. For example, 4 checked rows in ascending
			// AdjustedPR order get hues 0, 50, 100 and 150; the lowest-rated document is coloured
			// first. With nothing checked, the summarizer gets no input and the master view is
			// repainted with its empty summary.
			CommonAreasSummarizer Summarizer = new CommonAreasSummarizer();
			foreach (RemotingTypes.FoundDocumentInformation DocumentInfo in InterestingRows)
			{
                // a) Factoring color paint depending on how much referenced are those regions,
				HSBColor C = new HSBColor(200 * iColor / InterestingRows.Count, 150, 255);
				iColor++;
				System.Drawing.Color BackgroundColor = HSBColor.FromHSB(C);

                // b) Setting color for the table row foundDocument,
				XPTable.Models.Row InterestingRow = Documents2Rows[DocumentInfo] as XPTable.Models.Row;
				InterestingRow.BackColor = BackgroundColor;

                // c) Adding colored result to the CommonAreasSummarizer, 
				Summarizer.AddFD(BackgroundColor, DocumentInfo.MasterCommonAreas);
			}
			
			// 4. Repainting master view by rendering regions summary.
			string MasterID = MasterTasks.SelectedExpando.Tag as string;
            // The areas are summarized against the selected tab's master text, so this handler
            // assumes a tab is selected.
            string Text = (m_SearchManager.Searches[MasterID] as ViperClient.SearchManagement.SearchData).MasterDocument.Text;
            Summarizer.Summarize(false, Text);
			MasterDocumentResultViewer.SetCommonAreas(Summarizer.SummaryResult);
		}

		/// <summary>
		/// Compares int numbers (used to "order"/sort search results according with PR)
		/// </summary>
		public class RatingSorter : IComparer 
		{
			/// <summary>
			/// Orders by AdjustedPR ascending; the difference is negative when o1 has the lower
			/// ratio.
			/// </summary>
			public int Compare(object o1,object o2)
			{
				RemotingTypes.FoundDocumentInformation c1= (RemotingTypes.FoundDocumentInformation)o1;
				RemotingTypes.FoundDocumentInformation c2= (RemotingTypes.FoundDocumentInformation)o2;
				return c1.AdjustedPR-c2.AdjustedPR;
			}
		}

		/// <summary>
		/// A tab change always returns to the single-document view, so the table is rebuilt for the
		/// new master document.
		/// </summary>
		private void MasterTasks_SelectedExpandoChanged(object sender, System.EventArgs e)
		{
            if (MasterTasks.SelectedExpando == null)
                return;

			// Getting search data
            ViperClient.SearchManagement.SearchData SearchData = m_SearchManager.Searches[MasterTasks.SelectedExpando.Tag as string] as ViperClient.SearchManagement.SearchData;

			string[] words = SearchData.MasterDocument.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (AAHelper.TestInternetConnection())
			{
				// Same online query as in OnSearchFinished, built from the newly selected search.
				// Offline, the browser gets the configured offline page.
				wbSecondary.Url = new System.Uri(ConfigurationManager.AppSettings["OnlineSecondary"] + "?plagiarism=" + SearchData.PR.ToString() + "&words=" + words.Length.ToString() + "&filename="+System.Net.WebUtility.UrlEncode(Globals._FilePathAndName) + "&username=" + System.Net.WebUtility.UrlEncode(Globals._UserName));
			}
			else
				{
				wbSecondary.Url = new System.Uri(ConfigurationManager.AppSettings["OfflineSecondary"]);
			}

			panelSplitDocumentView.Visible = false;
			panelSingleDocumentView.Visible = true;
			UpdateCurrentDocument();
		}

		/// <summary>
		/// Stops every search, not just the selected one.
		/// </summary>
		private void linkLabelStop_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			m_SearchManager.StopAll();
		}

		/// <summary>
		/// Stops only the selected tab's search, identified by its Guid.
		/// </summary>
		private void linkLabelStopThis_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
            if (MasterTasks.SelectedExpando != null)
                m_SearchManager.StopSearch(MasterTasks.SelectedExpando.Tag as string);
		}

		private void FoundDocsTable_CellButtonClicked(object sender, XPTable.Events.CellButtonEventArgs e)
		{
			// CurrentDocumentInfo is set from the clicked row's Tag before the account check
			// below.
			CurrentDocumentInfo = FoundDocsTableModel.Rows[e.Cell.Row.Index].Tag as RemotingTypes.FoundDocumentInformation;
			string SelectedMasterDocumentGuid = MasterTasks.SelectedExpando.Tag as string;

			// Documents whose source is Local can be compared only by accounts of type Plus; other
			// accounts get a message and the view does not change.
			if (CurrentDocumentInfo.Type == RemotingTypes.SourceType.Local && Settings.AccountType != RemotingTypes.UserAccountType.Plus)
			{
				MessageBox.Show(this, "Your account type does not allow you to see the contents of documents uploaded by other users.", "Access Denied", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			SplitResultViewerMaster.SetText((m_SearchManager.Searches[SelectedMasterDocumentGuid] as ViperClient.SearchManagement.SearchData).MasterDocument.Text);
			SplitResultViewerFound.SetText(CurrentDocumentInfo.Text);

			// Both sides get their common areas in the same desaturated red, and the two area
			// lists are matched by index in the selection handlers.
			SplitResultViewerMaster.SetCommonAreas(CommonAreasSummarizer.Colorize(CurrentDocumentInfo.MasterCommonAreas, HSBColor.ShiftSaturation(Color.Red, -100)));
			SplitResultViewerFound.SetCommonAreas(CommonAreasSummarizer.Colorize(CurrentDocumentInfo.FoundCommonAreas, HSBColor.ShiftSaturation(Color.Red, -100)));

			// The selection handlers are attached here and detached in FoundDocsTable_CellClick,
			// which is the only place that leaves the split view.
			SplitResultViewerMaster.SelectionChanged += this.SplitResultViewerMasterEH;
			SplitResultViewerFound.SelectionChanged += this.SplitResultViewerFoundEH;

			panelSingleDocumentView.Visible = false;
			panelSplitDocumentView.Visible = true;
		}


		/// <summary>
		/// Splits the panel into two equal halves with integer division, placing the right viewer
		/// at Size.Width - Width. For example, a width of 581 gives halves of 290 and a right
		/// viewer starting at 291.
		/// </summary>
		private void panelSplitDocumentView_Resize(object sender, System.EventArgs e)
		{
			System.Drawing.Size Size = panelSplitDocumentView.Size;
			int Width = Size.Width / 2;
			SplitResultViewerMaster.Top = 0;
			SplitResultViewerMaster.Left = 0;
			SplitResultViewerMaster.Height = Size.Height;
			SplitResultViewerMaster.Width = Width;

			SplitResultViewerFound.Top = 0;
			SplitResultViewerFound.Left = Size.Width - Width;
			SplitResultViewerFound.Height = Size.Height;
			SplitResultViewerFound.Width = Width;
		}

		private void FoundDocsTable_SelectionChanged(object sender, XPTable.Events.SelectionEventArgs e)
		{
		}

		private void linkLabelSaveReport_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Shows one save dialog per search, in the order the dictionary enumerates them;
			// cancelling one skips only that report.
			foreach(ViperClient.SearchManagement.SearchData sd in m_SearchManager.Searches.Values)
				SaveReport(sd);
		}

		private void linkLabelSaveReportThis_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
            // Saves only the selected tab's search.
            if (MasterTasks.SelectedExpando == null)
                return;
			ViperClient.SearchManagement.SearchData SearchData = m_SearchManager.Searches[MasterTasks.SelectedExpando.Tag as string] as ViperClient.SearchManagement.SearchData;
			SaveReport(SearchData);
		}

		private void FoundDocsTable_CellClick(object sender, XPTable.Events.CellMouseEventArgs e)
		{
			// Any table click while the split view is open closes it: handlers are detached, both
			// texts are cleared and the single view is restored.
			if (CurrentDocumentInfo != null)
			{
				SplitResultViewerMaster.SelectionChanged -= this.SplitResultViewerMasterEH;
				SplitResultViewerFound.SelectionChanged -= this.SplitResultViewerFoundEH;
				SplitResultViewerMaster.SetText("");
				SplitResultViewerFound.SetText("");
				CurrentDocumentInfo = null;

				panelSplitDocumentView.Visible = false;
				panelSingleDocumentView.Visible = true;
			}

			// Only URL-column cells whose text starts with "http" (which includes "https") are
			// opened. The text must also parse as an absolute http or https URI before it is
			// passed to the system.
			if (e.Column == 1 && e.Cell != null && e.Cell.Text.StartsWith("http"))
			{
				try
				{
					Uri Link;
					if (Uri.TryCreate(e.Cell.Text, UriKind.Absolute, out Link) && (Link.Scheme == Uri.UriSchemeHttp || Link.Scheme == Uri.UriSchemeHttps))
						Process.Start(Link.AbsoluteUri);
				}
				catch (Exception Err)
				{
					// Failures from starting the process are shown to the user instead of being
					// propagated.
					MessageBox.Show(this, "There was an error when trying to open '" + e.Cell.Text + "':\r\n" + Utils.General.BuildExceptionMessage(Err), "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);			
				}
			}
		}

		private void FoundDocsTable_BeforePaintCell(object sender, XPTable.Events.PaintCellEventArgs e)
		{

		}

		private void FoundDocsTable_CellMouseEnter(object sender, XPTable.Events.CellMouseEventArgs e)
		{
			// Shows a hand cursor over the same URL cells that a click would open.
			if (e.Column == 1 && e.Cell != null && e.Cell.Text.StartsWith("http"))
			{
				FoundDocsTable.Cursor = System.Windows.Forms.Cursors.Hand;
			}
		}

		private void FoundDocsTable_CellMouseLeave(object sender, XPTable.Events.CellMouseEventArgs e)
		{
			// Leaving any cell restores the default cursor.
			FoundDocsTable.Cursor = System.Windows.Forms.Cursors.Default;
		}

		private void SplitResultViewerMaster_SelectionChanged(object obj, ResultViewer.SelectionChangedEventArgs args)
		{
			// Marks the selected area in a desaturated blue and then marks the area at the same
			// index in the found document's list, relying on the master and found lists being
			// parallel. CurrentDocumentInfo is non-null while this handler is attached.
			Color HiliteColor = HSBColor.ShiftSaturation(System.Drawing.Color.Blue, -100);
			SplitResultViewerMaster.SetMarkedCommonArea(args.CommonArea, HiliteColor);

			// The index comes from the master list and is used in the found list.
			RemotingTypes.CommonArea Counterpart = CurrentDocumentInfo.FoundCommonAreas[args.CommonAreaIndex] as RemotingTypes.CommonArea;
			SplitResultViewerFound.SetMarkedCommonArea(Counterpart, HiliteColor);
			SplitResultViewerFound.ScrollTo(Counterpart);
		}

		private void SplitResultViewerFound_SelectionChanged(object obj, ResultViewer.SelectionChangedEventArgs args)
		{
			// Mirror of the master-side handler: the found-side index picks the matching master
			// area, which is then highlighted and scrolled into view.
			Color HiliteColor = HSBColor.ShiftSaturation(System.Drawing.Color.Blue, -100);
			SplitResultViewerFound.SetMarkedCommonArea(args.CommonArea, HiliteColor);

			RemotingTypes.CommonArea Counterpart = CurrentDocumentInfo.MasterCommonAreas[args.CommonAreaIndex] as RemotingTypes.CommonArea;
			SplitResultViewerMaster.SetMarkedCommonArea(Counterpart, HiliteColor);
			SplitResultViewerMaster.ScrollTo(Counterpart);
		}

		private void MasterDocumentResultViewer_VisibleChanged(object sender, System.EventArgs e)
		{
			
		}

		private void panelSingleDocumentView_VisibleChanged(object sender, System.EventArgs e)
		{
		
		}
	}
}
