/*
 * Edits the configuration file of a Windows service through a tree view and a property list. Main
 * holds a named mutex so that only one copy runs, installs the service (or stops and uninstalls it
 * for "UnregService") and then runs the form. On load, the license and the config XML are read,
 * and the config is shown as six top-level category nodes. Each node carries a TagData that ties
 * it to its config object and, for plug-in types, to a plug-in instance. Add, Remove and Edit
 * change the tree; the UpdateConfig methods then rebuild the config arrays in tree order and set
 * _configUpdated, and DoSave writes the file and a backup. UpdateUI must follow every change;
 * closing validates, saves, may restart the service and releases the mutex.
 */
using System;
using System.Threading;
using System.Drawing;
using System.IO;
using System.ServiceProcess;
using System.ComponentModel;
using System.Windows.Forms;
using BRALATIA.Framework;
using BRALATIA.Framework.Services;
using BRALATIA.Framework.Configuration;
using BRALATIA.Framework.DataStore;
using BRALATIA.Framework.Format;
using BRALATIA.Framework.Parsers;

namespace BRALATIAConfig
{
	/// <summary>
	/// The main window. The static and instance fields below hold the config, license and service
	/// state that every handler shares.
	/// </summary>
	public class FormConfig : System.Windows.Forms.Form
	{
		System.Windows.Forms.MenuItem menuItemExit;
		System.Windows.Forms.ToolBar toolBarMain;
		System.Windows.Forms.MainMenu mainMenuMain;
		System.Windows.Forms.MenuItem menuItemHelp;
		System.Windows.Forms.MenuItem menuItemAbout;
		System.Windows.Forms.StatusBar statusBarBottom;
		System.Windows.Forms.MenuItem menuItemFile;
		System.Windows.Forms.Panel panelBorder;
		System.Windows.Forms.MenuItem menuItemEdit;
		System.Windows.Forms.MenuItem menuItemAdd;
		System.Windows.Forms.MenuItem menuItemRemove;
		System.Windows.Forms.MenuItem menuItemSetActive;
		System.Windows.Forms.StatusBarPanel statusBarPanelStatus;

		/// <summary>
		/// Taken in Main for the whole run. FormConfig_Closing releases it on each path that lets
		/// the form close; a cancelled close keeps it.
		/// </summary>
		private static Mutex _mutex;
		private static string _appTitle = "VSSAction";
		/// <summary>
		/// True while the in-memory config has changes not yet written. It is set by edits, Set
		/// Active and every UpdateConfig method, and cleared by a successful DoSave, by a load
		/// failure and after a license reload.
		/// </summary>
		private bool _configUpdated = false;
		/// <summary>
		/// Set by every DoSave that has something to write. Closing uses it to offer a service
		/// restart, and a service start from this form clears it.
		/// </summary>
		private bool _anyConfigChange = false;
		/// <summary>
		/// Cached result of WinService.IsRuning, refreshed after load, start, stop and restart.
		/// UpdateUI reads only this cached value, so it never queries the service itself.
		/// </summary>
		private bool _winServiceRuning = false;
		private static string _baseDirectory = Application.StartupPath;
		/// <summary>
		/// Rewritten after each successful save. At load it is copied over the config file when the
		/// config file is missing.
		/// </summary>
		private static string _configFileBackup = Path.Combine(
			_baseDirectory, "VSSActionConfigBackup.xml");
		private static string _configFile = Path.Combine(
			_baseDirectory, "VSSActionConfig.xml");
		/// <summary>
		/// Path handed to the license manager at load.
		/// </summary>
		private static string _baseDllFile = Path.Combine(
			_baseDirectory, "Bralatia.WinService.EXE");
		private static string _licenseFile = Path.Combine(
			_baseDirectory, "VSSActionLicense.xml");
		/// <summary>
		/// Starts null. It is handed to each QueryEditor and taken back after the dialog closes, so
		/// one object is reused across query edits.
		/// </summary>
		private VssExplorer.VssExp _vssExp;
		/// <summary>
		/// Static and null until BralatiaConfig.Load succeeds; most methods below return early or
		/// do nothing while it is null.
		/// </summary>
		private static BralatiaConfig _bralatiaConfig;
		/// <summary>
		/// Plug-in file name with no directory. It is also stored as the Assembly of each new VSS
		/// database.
		/// </summary>
		private static string _logParserFile = "BRALATIA.LogParser.dll";
		private static string _formatFile = "BRALATIA.TextAndHTMLFormat.dll";
		/// <summary>
		/// One parser instance, created at load, that every database node, loaded or added, shares
		/// as its ObjectData.
		/// </summary>
		private BaseParser _bralatiaLogParser;
		private LicenseMgr _licenseMgr;

		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel2;
		/// <summary>
		/// Built from resources at field initialisation, which runs before the constructor calls
		/// InitializeComponent.
		/// </summary>
		private System.Windows.Forms.ImageList _imageListToolbar =
			BralatiaResourceManager.GetImageList("imageListMainToolbar.ImageStream");
		private System.Windows.Forms.ImageList _imageListTreeView =
			BralatiaResourceManager.GetImageList("imageListTreeView.ImageStream");
		private System.Windows.Forms.TreeView treeViewReports;
		private System.Windows.Forms.StatusBar statusBarTop;
		private System.Windows.Forms.StatusBarPanel statusBarPanelReport;
		private ReportListView listViewProperty;
		private System.Windows.Forms.MenuItem menuItemUpdate;
		private System.Windows.Forms.ToolBarButton toolBarButtonAdd;
		private System.Windows.Forms.ToolBarButton toolBarButtonRemove;
		private System.Windows.Forms.ToolBarButton toolBarButtonUpdate;
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.ToolBarButton toolBarButtonStart;
		private System.Windows.Forms.ToolBarButton toolBarButtonStop;
		private System.Windows.Forms.ToolBarButton toolBarButtonRestart;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.MenuItem menuItemAction;
		private System.Windows.Forms.MenuItem menuItemStart;
		private System.Windows.Forms.MenuItem menuItemStop;
		private System.Windows.Forms.MenuItem menuItemRestart;
		private System.Windows.Forms.MenuItem menuItemContents;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItemLisence;
		private System.Windows.Forms.MenuItem menuItem3;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public FormConfig()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The toolbar and tree image lists come from BralatiaResourceManager rather than the
			// designer. The button image indexes are set again here so that they refer to that
			// list.
			toolBarMain.ImageList = _imageListToolbar;
			toolBarButtonAdd.ImageIndex = 2;
			toolBarButtonRemove.ImageIndex = 3;
			toolBarButtonUpdate.ImageIndex = 4;
			treeViewReports.ImageList = _imageListTreeView;
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// The mutex is created already owned. When a mutex with this name exists, createdNew
			// is false and the process exits without a window.
			bool createdNew;
			_mutex = new Mutex(true, "VSSActionConfiguration", out createdNew);
			if(createdNew == false) return;

			// The first argument is compared case-insensitively. "UnregService" stops and
			// uninstalls the service, logs each failure and exits without showing the form.
			if(args.Length > 0)
			{
				if(string.Compare(args[0], "UnregService", true) == 0)
				{
					if(!WinService.Stop())
					{
						BRALATIADebugLog.Log("Failed to Stop the service");
					}
					if(!WinService.UnInstall())
					{
						BRALATIADebugLog.Log("Failed to Uninstall the service");
					}
					return;
				}
			}

			// Otherwise an install is attempted on every start. A failure is only logged, and the
			// form still opens.
			if(!WinService.Install())
			{
				BRALATIADebugLog.Log("Failed to install the service");
			}

			Application.EnableVisualStyles();
			Application.DoEvents();
			Application.Run(new FormConfig());
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormConfig));
			this.statusBarBottom = new System.Windows.Forms.StatusBar();
			this.statusBarPanelStatus = new System.Windows.Forms.StatusBarPanel();
			this.toolBarMain = new System.Windows.Forms.ToolBar();
			this.toolBarButtonAdd = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonRemove = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonUpdate = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonStart = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonStop = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonRestart = new System.Windows.Forms.ToolBarButton();
			this.mainMenuMain = new System.Windows.Forms.MainMenu();
			this.menuItemFile = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.menuItemEdit = new System.Windows.Forms.MenuItem();
			this.menuItemAdd = new System.Windows.Forms.MenuItem();
			this.menuItemRemove = new System.Windows.Forms.MenuItem();
			this.menuItemUpdate = new System.Windows.Forms.MenuItem();
			this.menuItemSetActive = new System.Windows.Forms.MenuItem();
			this.menuItemAction = new System.Windows.Forms.MenuItem();
			this.menuItemStart = new System.Windows.Forms.MenuItem();
			this.menuItemStop = new System.Windows.Forms.MenuItem();
			this.menuItemRestart = new System.Windows.Forms.MenuItem();
			this.menuItemHelp = new System.Windows.Forms.MenuItem();
			this.menuItemAbout = new System.Windows.Forms.MenuItem();
			this.panelBorder = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.listViewProperty = new ReportListView();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel1 = new System.Windows.Forms.Panel();
			this.treeViewReports = new System.Windows.Forms.TreeView();
			this.statusBarTop = new System.Windows.Forms.StatusBar();
			this.statusBarPanelReport = new System.Windows.Forms.StatusBarPanel();
			this.menuItemContents = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItemLisence = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelStatus)).BeginInit();
			this.panelBorder.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelReport)).BeginInit();
			this.SuspendLayout();
			// 
			// statusBarBottom
			// 
			this.statusBarBottom.Location = new System.Drawing.Point(0, 385);
			this.statusBarBottom.Name = "statusBarBottom";
			this.statusBarBottom.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																							   this.statusBarPanelStatus});
			this.statusBarBottom.ShowPanels = true;
			this.statusBarBottom.Size = new System.Drawing.Size(688, 16);
			this.statusBarBottom.TabIndex = 1;
			// 
			// statusBarPanelStatus
			// 
			this.statusBarPanelStatus.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanelStatus.Width = 672;
			// 
			// toolBarMain
			// 
			this.toolBarMain.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBarMain.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						   this.toolBarButtonAdd,
																						   this.toolBarButtonRemove,
																						   this.toolBarButtonUpdate,
																						   this.toolBarButton2,
																						   this.toolBarButtonStart,
																						   this.toolBarButtonStop,
																						   this.toolBarButtonRestart});
			this.toolBarMain.ButtonSize = new System.Drawing.Size(24, 24);
			this.toolBarMain.DropDownArrows = true;
			this.toolBarMain.Location = new System.Drawing.Point(0, 0);
			this.toolBarMain.Name = "toolBarMain";
			this.toolBarMain.ShowToolTips = true;
			this.toolBarMain.Size = new System.Drawing.Size(688, 28);
			this.toolBarMain.TabIndex = 0;
			this.toolBarMain.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarMain_ButtonClick);
			// 
			// toolBarButtonAdd
			// 
			this.toolBarButtonAdd.ImageIndex = 2;
			this.toolBarButtonAdd.Tag = "toolBarButtonAdd";
			this.toolBarButtonAdd.ToolTipText = "Add an item";
			// 
			// toolBarButtonRemove
			// 
			this.toolBarButtonRemove.ImageIndex = 3;
			this.toolBarButtonRemove.Tag = "toolBarButtonRemove";
			this.toolBarButtonRemove.ToolTipText = "Remove an item";
			// 
			// toolBarButtonUpdate
			// 
			this.toolBarButtonUpdate.ImageIndex = 4;
			this.toolBarButtonUpdate.Tag = "toolBarButtonUpdate";
			this.toolBarButtonUpdate.ToolTipText = "Edit item properties";
			// 
			// toolBarButton2
			// 
			this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarButtonStart
			// 
			this.toolBarButtonStart.ImageIndex = 6;
			this.toolBarButtonStart.Tag = "toolBarButtonStart";
			this.toolBarButtonStart.ToolTipText = "Start VSSAction Server";
			// 
			// toolBarButtonStop
			// 
			this.toolBarButtonStop.ImageIndex = 7;
			this.toolBarButtonStop.Tag = "toolBarButtonStop";
			this.toolBarButtonStop.ToolTipText = "Stop VSSAction Server";
			// 
			// toolBarButtonRestart
			// 
			this.toolBarButtonRestart.ImageIndex = 8;
			this.toolBarButtonRestart.Tag = "toolBarButtonRestart";
			this.toolBarButtonRestart.ToolTipText = "Restart VSSAction Server";
			this.toolBarButtonRestart.Visible = false;
			// 
			// mainMenuMain
			// 
			this.mainMenuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemFile,
																						 this.menuItemEdit,
																						 this.menuItemAction,
																						 this.menuItemHelp});
			// 
			// menuItemFile
			// 
			this.menuItemFile.Index = 0;
			this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemLisence,
																						 this.menuItem3,
																						 this.menuItemExit});
			this.menuItemFile.Text = "File";
			// 
			// menuItemExit
			// 
			this.menuItemExit.Index = 2;
			this.menuItemExit.Text = "Exit";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			// 
			// menuItemEdit
			// 
			this.menuItemEdit.Index = 1;
			this.menuItemEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemAdd,
																						 this.menuItemRemove,
																						 this.menuItemUpdate,
																						 this.menuItemSetActive});
			this.menuItemEdit.Text = "Edit";
			this.menuItemEdit.Popup += new System.EventHandler(this.menuItemEdit_Popup);
			// 
			// menuItemAdd
			// 
			this.menuItemAdd.Index = 0;
			this.menuItemAdd.Text = "Add";
			this.menuItemAdd.Click += new System.EventHandler(this.menuItemAdd_Click);
			// 
			// menuItemRemove
			// 
			this.menuItemRemove.Index = 1;
			this.menuItemRemove.Text = "Remove";
			this.menuItemRemove.Click += new System.EventHandler(this.menuItemRemove_Click);
			// 
			// menuItemUpdate
			// 
			this.menuItemUpdate.Index = 2;
			this.menuItemUpdate.Text = "Edit";
			this.menuItemUpdate.Click += new System.EventHandler(this.menuItemUpdate_Click);
			// 
			// menuItemSetActive
			// 
			this.menuItemSetActive.Index = 3;
			this.menuItemSetActive.Text = "Set Active";
			this.menuItemSetActive.Click += new System.EventHandler(this.menuItemSetActive_Click);
			// 
			// menuItemAction
			// 
			this.menuItemAction.Index = 2;
			this.menuItemAction.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						   this.menuItemStart,
																						   this.menuItemStop,
																						   this.menuItemRestart});
			this.menuItemAction.Text = "Server";
			// 
			// menuItemStart
			// 
			this.menuItemStart.Index = 0;
			this.menuItemStart.Text = "Start";
			this.menuItemStart.Click += new System.EventHandler(this.menuItemStart_Click);
			// 
			// menuItemStop
			// 
			this.menuItemStop.Index = 1;
			this.menuItemStop.Text = "Stop";
			this.menuItemStop.Click += new System.EventHandler(this.menuItemStop_Click);
			// 
			// menuItemRestart
			// 
			this.menuItemRestart.Index = 2;
			this.menuItemRestart.Text = "Restart";
			this.menuItemRestart.Visible = false;
			this.menuItemRestart.Click += new System.EventHandler(this.menuItemRestart_Click);
			// 
			// menuItemHelp
			// 
			this.menuItemHelp.Index = 3;
			this.menuItemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.menuItemContents,
																						  this.menuItem2,
																						  this.menuItemAbout});
			this.menuItemHelp.Text = "Help";
			// 
			// menuItemAbout
			// 
			this.menuItemAbout.Index = 2;
			this.menuItemAbout.Text = "About...";
			this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
			// 
			// panelBorder
			// 
			this.panelBorder.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelBorder.Controls.Add(this.panel2);
			this.panelBorder.Controls.Add(this.splitter1);
			this.panelBorder.Controls.Add(this.panel1);
			this.panelBorder.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelBorder.Location = new System.Drawing.Point(0, 28);
			this.panelBorder.Name = "panelBorder";
			this.panelBorder.Size = new System.Drawing.Size(688, 357);
			this.panelBorder.TabIndex = 4;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.listViewProperty);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(180, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(504, 353);
			this.panel2.TabIndex = 2;
			// 
			// listViewProperty
			// 
			this.listViewProperty.ContextMenu = this.contextMenu;
			this.listViewProperty.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewProperty.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.listViewProperty.FullRowSelect = true;
			this.listViewProperty.GridLines = true;
			this.listViewProperty.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewProperty.Location = new System.Drawing.Point(0, 0);
			this.listViewProperty.Name = "listViewProperty";
			this.listViewProperty.Size = new System.Drawing.Size(504, 353);
			this.listViewProperty.TabIndex = 28;
			this.listViewProperty.View = System.Windows.Forms.View.Details;
			this.listViewProperty.DoubleClick += new System.EventHandler(this.listViewProperty_DoubleClick);
			// 
			// contextMenu
			// 
			this.contextMenu.Popup += new System.EventHandler(this.contextMenu_Popup);
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(176, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(4, 353);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.treeViewReports);
			this.panel1.Controls.Add(this.statusBarTop);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(176, 353);
			this.panel1.TabIndex = 0;
			// 
			// treeViewReports
			// 
			this.treeViewReports.ContextMenu = this.contextMenu;
			this.treeViewReports.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeViewReports.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.treeViewReports.HideSelection = false;
			this.treeViewReports.ImageIndex = -1;
			this.treeViewReports.Location = new System.Drawing.Point(0, 20);
			this.treeViewReports.Name = "treeViewReports";
			this.treeViewReports.SelectedImageIndex = -1;
			this.treeViewReports.Size = new System.Drawing.Size(176, 333);
			this.treeViewReports.TabIndex = 8;
			this.treeViewReports.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeViewReports_MouseDown);
			this.treeViewReports.DoubleClick += new System.EventHandler(this.treeViewReports_DoubleClick);
			this.treeViewReports.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewReports_AfterSelect);
			// 
			// statusBarTop
			// 
			this.statusBarTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.statusBarTop.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.statusBarTop.Location = new System.Drawing.Point(0, 0);
			this.statusBarTop.Name = "statusBarTop";
			this.statusBarTop.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																							this.statusBarPanelReport});
			this.statusBarTop.ShowPanels = true;
			this.statusBarTop.Size = new System.Drawing.Size(176, 20);
			this.statusBarTop.SizingGrip = false;
			this.statusBarTop.TabIndex = 7;
			// 
			// statusBarPanelReport
			// 
			this.statusBarPanelReport.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanelReport.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.Sunken;
			this.statusBarPanelReport.Text = "Configuraion:";
			this.statusBarPanelReport.Width = 176;
			// 
			// menuItemContents
			// 
			this.menuItemContents.Index = 0;
			this.menuItemContents.Text = "Contents...";
			this.menuItemContents.Click += new System.EventHandler(this.menuItemContents_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "-";
			// 
			// menuItemLisence
			// 
			this.menuItemLisence.Index = 0;
			this.menuItemLisence.Text = "License...";
			this.menuItemLisence.Click += new System.EventHandler(this.menuItemLisence_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 1;
			this.menuItem3.Text = "-";
			// 
			// FormConfig
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(688, 401);
			this.Controls.Add(this.panelBorder);
			this.Controls.Add(this.toolBarMain);
			this.Controls.Add(this.statusBarBottom);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenuMain;
			this.Name = "FormConfig";
			this.Text = "Valretro VSSAction";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormConfig_Closing);
			this.Load += new System.EventHandler(this.FormConfig_Load);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelStatus)).EndInit();
			this.panelBorder.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelReport)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The Set Active item is hidden from the Edit menu, but UpdateUI still sets its Enabled
		/// state, and the context menu uses that state.
		/// </summary>
		private void FormConfig_Load(object sender, System.EventArgs e)
		{
			LoadConfigData();

			menuItemSetActive.Visible = false;

			UpdateUI();
		}

		/// <summary>
		/// Also called again by the license handler to reload everything. Order: license manager,
		/// config file (restored from the backup if needed), license warning, user trimming, list
		/// view binding, parser creation, tree. Any exception in the try shows a warning and closes
		/// the form; the lines after the catch run in both cases.
		/// </summary>
		private void LoadConfigData()
		{
			try
			{
				//Initialize license manager
				_licenseMgr = new LicenseMgr(_licenseFile);
				_licenseMgr.HandleMagicToken(_baseDllFile);

				//Load configuration file
				if(!File.Exists(_configFile) && File.Exists(_configFileBackup))
				{
					File.Copy(_configFileBackup, _configFile);
				}
				_bralatiaConfig = BralatiaConfig.Load(_configFile);

				//Verify license
				if(!_licenseMgr.ValidLicense)
				{
					MessageBox.Show(this, 
						"The license file is missing or invalid, " + 
						"please import valid license through File->License.",
						"Invalid License", 
						MessageBoxButtons.OK, MessageBoxIcon.Information);
				}

				//Rebuild VssUsers section if too many users are configured
				if(_bralatiaConfig.VssUsers != null && 
					_bralatiaConfig.VssUsers.Length > _licenseMgr.LicenseNumber)
				{
					VssUser[] users = new VssUser[_licenseMgr.LicenseNumber];
					for(int i = 0; i < _licenseMgr.LicenseNumber; i++)
					{
						users[i] = _bralatiaConfig.VssUsers[i];
					}
					_bralatiaConfig.VssUsers = users;
				}
				// The list view keeps this same config reference for its property views.
				listViewProperty.BralatiaConfig = _bralatiaConfig;

				//Initialize log parser
				Directory.SetCurrentDirectory(_baseDirectory);
				_bralatiaLogParser = BaseParser.CreateInstance(_logParserFile);

				PopulateTreeView();
			}
			catch
			{
				MessageBox.Show(this, 
					"Failed to load configuration data. If this problem persists, " + 
					"please re-install VSSAction.",
					_appTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);

				// Clearing the flag keeps DoSave, which Closing runs, from writing a partly loaded
				// config.
				_configUpdated = false;
				Close();
			}

			//Initialize the status bar
			_winServiceRuning = WinService.IsRuning();
			UpdateUI();
		}

		/// <summary>
		/// Writes only when _configUpdated is set; otherwise it just refreshes the UI.
		/// _anyConfigChange is set before the save, so a failed save still leads Closing to offer a
		/// restart. On failure _configUpdated stays true, and the next DoSave tries again.
		/// </summary>
		private void DoSave()
		{
			if(_configUpdated)
			{
				_anyConfigChange = true;

				_bralatiaConfig.Updated = true;
				if(_bralatiaConfig.Save())
				{
					_configUpdated = false;
					SaveBackup(_configFileBackup);
				}
				else
				{
					BRALATIADebugLog.Log("Failed to save cnfiguration");
				}
			}
			UpdateUI();
		}

		/// <summary>
		/// Replaces the backup file with the current config, deleting any old copy first.
		/// </summary>
		private void SaveBackup(string fileName)
		{
			if(File.Exists(fileName))
			{
				File.Delete(fileName);
			}
			_bralatiaConfig.Updated = true;
			_bralatiaConfig.Save(fileName);
			_bralatiaConfig.Updated = true;
		}

		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Closes with no checks when no config was loaded. Otherwise the config must pass
		/// validation before it is saved. On invalid data, Yes closes without saving and No cancels
		/// the close, keeping the form, the edits and the mutex.
		/// </summary>
		public void FormConfig_Closing(object sender, CancelEventArgs e)
		{
			//In case no configuration was loaded
			if(null == _bralatiaConfig)
			{
				_mutex.ReleaseMutex();
				return;
			}

			// ValidateDataIntegraty runs only when ValidateConfiguration returns an empty string,
			// so the user sees one message at a time. Both must return a string, with empty
			// meaning valid.
			string validationMessage = _bralatiaConfig.ValidateConfiguration(_baseDirectory);
			if(validationMessage.Equals(""))
			{
				validationMessage = _bralatiaConfig.ValidateDataIntegraty();
			}

			//Ask if need to discard unsaved configuration changes
			if(!validationMessage.Equals(""))
			{
				if(DialogResult.Yes == MessageBox.Show(this,
					validationMessage + "\nClose without saving?", 
					_appTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
				{
					_mutex.ReleaseMutex();
					return;
				}
				e.Cancel = true;
				return;
			}

			DoSave();

			//Restart service if config changed
			if(_anyConfigChange && DialogResult.Yes == MessageBox.Show(this,
				"Configuration changes will take effect after VSSAction Server restarted. Restart?", 
				_appTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
			{
				WinService.Restart();
			}

			_mutex.ReleaseMutex();
		}

		/// <summary>
		/// Matches buttons by the Tag strings set in InitializeComponent and forwards each to its
		/// menu item, so the toolbar and the menu share one handler each.
		/// </summary>
		private void toolBarMain_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if(e.Button.Tag.ToString() == "toolBarButtonAdd") 
			{
				menuItemAdd.PerformClick(); 
			} 
			else if(e.Button.Tag.ToString() == "toolBarButtonRemove") 
			{
				menuItemRemove.PerformClick(); 
			} 
			else if(e.Button.Tag.ToString() == "toolBarButtonUpdate") 
			{
				menuItemUpdate.PerformClick(); 
			}
			else if(e.Button.Tag.ToString() == "toolBarButtonStart") 
			{
				menuItemStart.PerformClick(); 
			}
			else if(e.Button.Tag.ToString() == "toolBarButtonStop") 
			{
				menuItemStop.PerformClick(); 
			}
			else if(e.Button.Tag.ToString() == "toolBarButtonRestart") 
			{
				menuItemRestart.PerformClick(); 
			}
			else
			{
				BRALATIADebugLog.Log("Invalid toolbutton click");
			}
		}

		/// <summary>
		/// These three handlers act on whatever tree node is selected; UpdateUI has already enabled
		/// only the actions that fit it.
		/// </summary>
		private void menuItemAdd_Click(object sender, System.EventArgs e)
		{
			DoNodeAdd(treeViewReports.SelectedNode);
			UpdateUI();
		}

		private void menuItemRemove_Click(object sender, System.EventArgs e)
		{
			DoNodeRemove(treeViewReports.SelectedNode);
			UpdateUI();
		}

		private void menuItemUpdate_Click(object sender, System.EventArgs e)
		{
			DoNodeEdit(treeViewReports.SelectedNode);
			UpdateUI();
		}

		/// <summary>
		/// Applies only to a DataStore node whose plug-in instance was created (ObjectData is not
		/// null) and which is disabled. Every sibling is disabled and given image 8, then this node
		/// is enabled with image 9. Afterwards exactly one datastore under the category is enabled.
		/// </summary>
		private void menuItemSetActive_Click(object sender, System.EventArgs e)
		{
			TreeNode node = treeViewReports.SelectedNode;
			if(null == node) return;

			TagData tag = node.Tag as TagData;
			if(TagType.DataStore == tag.TagType)
			{
				if(tag.ObjectData != null)
				{
					DataStore dataStore = (DataStore)tag.ConfigData;
					if(!dataStore.Enabled)
					{
						// The loop also disables the selected node itself; it is enabled again
						// right after the loop.
						foreach(TreeNode n in node.Parent.Nodes)
						{
							TagData t = n.Tag as TagData;
							DataStore d = (DataStore)t.ConfigData;
							d.Enabled = false;
							n.ImageIndex = 8;
							n.SelectedImageIndex = n.ImageIndex;
						}

						dataStore.Enabled = true;

						node.ImageIndex = 9;
						node.SelectedImageIndex = node.ImageIndex;
						_configUpdated = true;
						UpdateUI();
					}
				}
			}
		}

		/// <summary>
		/// Runs the same two-step validation as Closing and refuses to start on any message. A
		/// valid config is saved before WinService.Start, and the state is then re-read instead of
		/// being assumed.
		/// </summary>
		private void menuItemStart_Click(object sender, System.EventArgs e)
		{
			string validationMessage = _bralatiaConfig.ValidateConfiguration(_baseDirectory);
			if(validationMessage.Equals(""))
			{
				validationMessage = _bralatiaConfig.ValidateDataIntegraty();
			}

			//Prevent starting service if config is invalid
			if(!validationMessage.Equals(""))
			{
				MessageBox.Show(this, validationMessage, 
					_appTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
				Cursor = Cursors.Default;
				return;
			}

			Cursor = Cursors.WaitCursor;

			DoSave();

			WinService.Start();
				
			_winServiceRuning = WinService.IsRuning();
			UpdateUI();

			// The start counts as applying the saved changes, so Closing will not offer a restart
			// for them.
			_anyConfigChange = false;

			Cursor = Cursors.Default;
		}

		/// <summary>
		/// The cached state is re-read after the call instead of being assumed.
		/// </summary>
		private void menuItemStop_Click(object sender, System.EventArgs e)
		{
			Cursor = Cursors.WaitCursor;
			WinService.Stop();
			_winServiceRuning = WinService.IsRuning();
			UpdateUI();
			Cursor = Cursors.Default;
		}

		private void menuItemRestart_Click(object sender, System.EventArgs e)
		{
			Cursor = Cursors.WaitCursor;
			WinService.Restart();
			_winServiceRuning = WinService.IsRuning();
			UpdateUI();
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// Fires after each selection change, including selections set in code by DoNodeAdd and
		/// DoNodeRemove, so the property list always follows the selected node.
		/// </summary>
		private void treeViewReports_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			DoNodeChange(treeViewReports.SelectedNode);
			UpdateUI();
		}

		/// <summary>
		/// A right-click selects the node under the pointer, so the context menu, built from the
		/// selected node in contextMenu_Popup, acts on the clicked node. MouseDown coordinates are
		/// already relative to the tree view, and GetNodeAt uses them directly.
		/// </summary>
		private void treeViewReports_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{				
				// Point where the mouse is clicked.
				Point p = new Point(e.X, e.Y);

				// Get the node at the current mouse pointer location.
				treeViewReports.PointToClient(p);
				TreeNode nodeRight = treeViewReports.GetNodeAt(e.X, e.Y);

				if(nodeRight != null)
				{
					//Reset the slected node before show context menu.
					treeViewReports.SelectedNode = nodeRight;
				}
			}
		}

		/// <summary>
		/// Uses the Edit item's Enabled state as the gate, so double-click follows the same license
		/// and node-type rules as the menu.
		/// </summary>
		private void treeViewReports_DoubleClick(object sender, System.EventArgs e)
		{
			if(menuItemUpdate.Enabled)
			{
				DoNodeEdit(treeViewReports.SelectedNode);
				UpdateUI();
			}
		}

		/// <summary>
		/// Derives four action flags from the selected node's TagType, all false without a valid
		/// license or a selection. Category nodes for databases, formats, recipients and reports
		/// allow Add. A Report node allows Add (of a query), Remove and Edit. Database, User and
		/// Query nodes allow Remove and Edit. A MessageFormat node allows them only when Editable.
		/// Service and DataStore nodes allow Edit only; DataStores and Services category nodes
		/// allow nothing.
		/// </summary>
		private void UpdateUI()
		{
			bool adding = false;
			bool removing = false;
			bool editing = false;
			bool setActive = false;

			TreeNode node = treeViewReports.SelectedNode;
			// Every node built by the Populate and Add methods carries a TagData, so this cast
			// holds for the whole tree.
			if(_licenseMgr.ValidLicense && node != null)
			{
				TagData data = (TagData)node.Tag;
				switch(data.TagType)
				{
					case TagType.DataStore:
						DataStore dataStore = (DataStore)data.ConfigData;
						editing = true;
						if(!dataStore.Enabled)
							setActive = true;
						break;
					case TagType.Databases:
						adding = true;
						break;
					case TagType.Database:
						removing = true;
						editing = true;
						break;
					case TagType.Service:
						editing = true;
						break;
					case TagType.MessageFormats:
						adding = true;
						break;
					case TagType.MessageFormat:
						MessageFormat messageFormat = (MessageFormat)data.ConfigData;
						if(messageFormat.Editable)
						{
							removing = true;
							editing = true;
						}
						break;
					case TagType.Users:
						adding = true;
						break;
					case TagType.User:
						removing = true;
						editing = true;
						break;
					case TagType.Reports:
						adding = true;
						break;
					case TagType.Report:
						adding = true;
						removing = true;
						editing = true;
						break;
					case TagType.Query:
						removing = true;
						editing = true;
						break;
				}
			}
			toolBarButtonAdd.Enabled = adding;
			toolBarButtonRemove.Enabled = removing;
			toolBarButtonUpdate.Enabled = editing;
			menuItemAdd.Enabled = adding;
			menuItemRemove.Enabled = removing;
			menuItemUpdate.Enabled = editing;
			menuItemSetActive.Enabled = setActive;

			// Start is enabled only while the service is stopped, and Stop and Restart only while
			// it runs. All three are disabled without a valid license.
			if(_licenseMgr.ValidLicense)
			{
				menuItemStart.Enabled = !_winServiceRuning;
				menuItemStop.Enabled = _winServiceRuning;
				menuItemRestart.Enabled = _winServiceRuning;
				toolBarButtonStart.Enabled = menuItemStart.Enabled;
				toolBarButtonStop.Enabled = menuItemStop.Enabled;
				toolBarButtonRestart.Enabled = menuItemRestart.Enabled;
			}
			else
			{
				menuItemStart.Enabled = false;
				menuItemStop.Enabled = false;
				menuItemRestart.Enabled = false;
				toolBarButtonStart.Enabled = false;
				toolBarButtonStop.Enabled = false;
				toolBarButtonRestart.Enabled = false;
			}
			
			// The Update button's image index follows its enabled state.
			if(toolBarButtonUpdate.Enabled)
			{
				toolBarButtonUpdate.ImageIndex = 4;
			}
			else
			{
				toolBarButtonUpdate.ImageIndex = 5;
			}
		}

		/// <summary>
		/// The category node is tagged with the array as loaded, and each child is tagged with its
		/// Database and the shared parser. The UpdateConfig methods read only the child tags.
		/// </summary>
		private void PopulateDatabases()
		{
			TreeNode vssDatabaseNodes = null;
			vssDatabaseNodes = new TreeNode("VSS Databases");
			vssDatabaseNodes.ImageIndex = 5;
			vssDatabaseNodes.SelectedImageIndex = vssDatabaseNodes.ImageIndex;
			vssDatabaseNodes.Tag = new TagData(TagType.Databases, _bralatiaConfig.VssDatabases, null);
			treeViewReports.Nodes.Add(vssDatabaseNodes);
			// The array is read without a null check. A null here throws inside LoadConfigData's
			// try and ends in its catch; the same holds for the other Populate methods.
			for(int i = 0; i < _bralatiaConfig.VssDatabases.Length; i++)
			{
				TreeNode childNode = new TreeNode(_bralatiaConfig.VssDatabases[i].Name);
				childNode.ImageIndex = 6;
				childNode.SelectedImageIndex = childNode.ImageIndex;
				childNode.Tag = new TagData(TagType.Database, 
					_bralatiaConfig.VssDatabases[i], _bralatiaLogParser);
				vssDatabaseNodes.Nodes.Add(childNode);
			}
		}

		/// <summary>
		/// Image 9 marks an enabled datastore and image 8 a disabled one, the same pair that
		/// menuItemSetActive uses. Each node gets its own plug-in instance. When creation throws,
		/// ObjectData is null and the node still shows, but Edit and Set Active do nothing for it.
		/// </summary>
		private void PopulateDataStores()
		{
			TreeNode vssDataStoreNodes = null;
			vssDataStoreNodes = new TreeNode("Datastores");
			vssDataStoreNodes.ImageIndex = 7;
			vssDataStoreNodes.SelectedImageIndex = vssDataStoreNodes.ImageIndex;
			vssDataStoreNodes.Tag = new TagData(TagType.DataStores, _bralatiaConfig.DataStores, null);
			treeViewReports.Nodes.Add(vssDataStoreNodes);
			for(int i = 0; i < _bralatiaConfig.DataStores.Length; i++)
			{
				TreeNode childNode = new TreeNode(_bralatiaConfig.DataStores[i].Name);
				if(_bralatiaConfig.DataStores[i].Enabled)
				{
					childNode.ImageIndex = 9;
					childNode.SelectedImageIndex = childNode.ImageIndex;
				}
				else
				{
					childNode.ImageIndex = 8;
					childNode.SelectedImageIndex = childNode.ImageIndex;
				}
				TagData tag = new TagData();
				tag.TagType = TagType.DataStore;
				tag.ConfigData = _bralatiaConfig.DataStores[i];
				try
				{
					Directory.SetCurrentDirectory(_baseDirectory);
					tag.ObjectData = BRALATIA.Framework.DataStore.BaseDataStore.CreateInstance(
						_bralatiaConfig.DataStores[i].Assembly);
				}
				catch(Exception)
				{
					tag.ObjectData = null;
				}
				childNode.Tag = tag;
				vssDataStoreNodes.Nodes.Add(childNode);
			}
		}

		/// <summary>
		/// Same pattern as datastores: one plug-in instance per service, and null if it cannot be
		/// created, which makes editing the node a no-op.
		/// </summary>
		private void PopulateServices()
		{
			TreeNode vssServiceNodes = null;
			vssServiceNodes = new TreeNode("Services");
			vssServiceNodes.ImageIndex = 10;
			vssServiceNodes.SelectedImageIndex = vssServiceNodes.ImageIndex;
			vssServiceNodes.Tag = new TagData(TagType.Services, _bralatiaConfig.Services, null);
			treeViewReports.Nodes.Add(vssServiceNodes);
			for(int i = 0; i < _bralatiaConfig.Services.Length; i++)
			{
				TreeNode childNode = new TreeNode(_bralatiaConfig.Services[i].Name);
				childNode.ImageIndex = 11;
				childNode.SelectedImageIndex = childNode.ImageIndex;
				TagData tag = new TagData();
				tag.TagType = TagType.Service ;
				tag.ConfigData = _bralatiaConfig.Services[i];
				try
				{
					Directory.SetCurrentDirectory(_baseDirectory);
					tag.ObjectData = BaseService.CreateInstance(_bralatiaConfig.Services[i].Assembly);
				}
				catch(Exception)
				{
					tag.ObjectData = null;
				}
				childNode.Tag = tag;
				vssServiceNodes.Nodes.Add(childNode);
			}
		}

		/// <summary>
		/// Same pattern again. A format whose plug-in cannot be created shows but cannot be edited.
		/// </summary>
		private void PopulateMessageFormats()
		{
			TreeNode vssMessageFormatNodes = null;
			vssMessageFormatNodes = new TreeNode("Message Formats");
			vssMessageFormatNodes.ImageIndex = 12;
			vssMessageFormatNodes.SelectedImageIndex = vssMessageFormatNodes.ImageIndex;
			vssMessageFormatNodes.Tag = new TagData(TagType.MessageFormats, _bralatiaConfig.MessageFormats, null);
			treeViewReports.Nodes.Add(vssMessageFormatNodes);

			for(int i = 0; i < _bralatiaConfig.MessageFormats.Length; i++)
			{
				TreeNode childNode = new TreeNode(_bralatiaConfig.MessageFormats[i].Name);
				childNode.ImageIndex = 13;
				childNode.SelectedImageIndex = childNode.ImageIndex;
				TagData tag = new TagData();
				tag.TagType = TagType.MessageFormat;
				tag.ConfigData = _bralatiaConfig.MessageFormats[i];
				try
				{
					Directory.SetCurrentDirectory(_baseDirectory);
					tag.ObjectData = BaseFormat.CreateInstance(
						_bralatiaConfig.MessageFormats[i].Assembly);
				}
				catch(Exception)
				{
					tag.ObjectData = null;
				}
				childNode.Tag = tag;
				vssMessageFormatNodes.Nodes.Add(childNode);
			}
		}

		/// <summary>
		/// Node text is "LastName, FirstName". DoNodeEdit and DoNodeAdd build the same text, so the
		/// duplicate-name check compares names in one format.
		/// </summary>
		private void PopulateUsers()
		{
			TreeNode vssRecipientsNode = null;
			vssRecipientsNode = new TreeNode("Recipients");
			vssRecipientsNode.ImageIndex = 3;
			vssRecipientsNode.SelectedImageIndex = vssRecipientsNode.ImageIndex;
			vssRecipientsNode.Tag = new TagData(TagType.Users, _bralatiaConfig.Users, null);
			treeViewReports.Nodes.Add(vssRecipientsNode);

			for(int i = 0; i < _bralatiaConfig.Users.Length; i++)
			{
				string nodeName = _bralatiaConfig.Users[i].LastName + ", " +
					_bralatiaConfig.Users[i].FirstName;
				TreeNode childNode = new TreeNode(nodeName);
				childNode.SelectedImageIndex = childNode.ImageIndex = 4;
				childNode.Tag = new TagData(
					TagType.User, _bralatiaConfig.Users[i], null);
				vssRecipientsNode.Nodes.Add(childNode);
			}
		}

		/// <summary>
		/// Builds two levels: report nodes and their query nodes. Policy must be non-null, while a
		/// null Queries array only leaves the report without children.
		/// </summary>
		private void PopulateReports()
		{
			TreeNode vssReportsNode = null;
			vssReportsNode = new TreeNode("Reports");
			vssReportsNode.ImageIndex = 0;
			vssReportsNode.SelectedImageIndex = vssReportsNode.ImageIndex;
			vssReportsNode.Tag = new TagData(TagType.Reports, _bralatiaConfig.Reports, null);
			treeViewReports.Nodes.Add(vssReportsNode);
			for(int i = 0; i < _bralatiaConfig.Reports.Length; i++)
			{
				TreeNode reportNode = new TreeNode(_bralatiaConfig.Reports[i].Name);
				reportNode.ImageIndex = 1;
				reportNode.SelectedImageIndex = reportNode.ImageIndex;
				reportNode.Tag = new TagData(
					TagType.Report, _bralatiaConfig.Reports[i], null);
				vssReportsNode.Nodes.Add(reportNode);
				if(null != _bralatiaConfig.Reports[i].Policy.Queries)
				{
					for(int j = 0; j < _bralatiaConfig.Reports[i].Policy.Queries.Length; j++)
					{
						TreeNode queryNode = new TreeNode(
							_bralatiaConfig.Reports[i].Policy.Queries[j].Name);
						queryNode.ImageIndex = 2;
						queryNode.SelectedImageIndex = queryNode.ImageIndex;
						queryNode.Tag = new TagData(
							TagType.Query, _bralatiaConfig.Reports[i].Policy.Queries[j], null);
						reportNode.Nodes.Add(queryNode);
					}
				}
			}
		}

		/// <summary>
		/// Category order is Databases, DataStores, Services, MessageFormats, Users, Reports.
		/// FindCategoryNode looks nodes up by tag type, so that order does not matter to it.
		/// </summary>
		private void PopulateTreeView()
		{
			treeViewReports.Nodes.Clear();
			if(null == _bralatiaConfig)
			{
				return;
			}

			PopulateDatabases();
			PopulateDataStores();
			PopulateServices();
			PopulateMessageFormats();
			PopulateUsers();
			PopulateReports();
		}

		/// <summary>
		/// Rebuilds the property list for leaf node types. Category nodes match no case and leave
		/// the list empty.
		/// </summary>
		private void DoNodeChange(TreeNode node)
		{
			if(null == node) return;

			listViewProperty.ClearItems();

			TagData tag = (TagData)node.Tag;
			switch(tag.TagType)
			{
				case TagType.DataStore:
					DataStore dataStore = (DataStore)tag.ConfigData;
					listViewProperty.PopulateDataStoreView(dataStore);
					break;
				case TagType.Database:
					Database dataBase = (Database)tag.ConfigData;
					listViewProperty.PopulateDatabaseView(dataBase);
					break;
				case TagType.Service:
					Service service = (Service)tag.ConfigData;
					listViewProperty.PopulateServiceView(service);
					break;
				case TagType.MessageFormat:
					MessageFormat messageFormat = (MessageFormat)tag.ConfigData;
					listViewProperty.PopulateFormatView(messageFormat);
					break;
				case TagType.User:
					User user = (User)tag.ConfigData;
					listViewProperty.PopulateUserView(user);
					break;
				case TagType.Report:
					Report report = (Report)tag.ConfigData;
					listViewProperty.PopulateReportView(report);
					break;
				case TagType.Query:
					BRALATIA.Framework.Configuration.Policy.Query query =
						(BRALATIA.Framework.Configuration.Policy.Query)tag.ConfigData;
					listViewProperty.PopulateQueryView(query);
					break;
			}
		}

		/// <summary>
		/// Two patterns. Plug-in types copy the node text and stored key pairs into the plug-in and
		/// let its ConfigProperties dialog edit them; on true, the name and properties are copied
		/// back into the config object and the node text. Without a plug-in instance nothing
		/// happens. User, Report and Query open an editor on the config object, and after OK the
		/// node text is rebuilt from that object. Returns true when an edit was confirmed.
		/// </summary>
		private bool DoNodeEdit(TreeNode node)
		{
			if(null == node) return false;

			bool isNodeUpdated = false;
			TagData tag = (TagData)node.Tag;
			switch(tag.TagType)
			{
				case TagType.DataStore:
					DataStore dataStore = (DataStore)tag.ConfigData;
					BaseDataStore baseDataStore = 
						(BaseDataStore)tag.ObjectData;
					if(null != baseDataStore)
					{
						// The node text, not the stored name, is passed in, so the name shown in
						// the tree is what the plug-in sees.
						baseDataStore.Name = node.Text;
						baseDataStore.Properties = 
							KeyPair.ToCollection(dataStore.Properties);
						if(baseDataStore.ConfigProperties(this))
						{
							dataStore.Name = baseDataStore.Name;
							dataStore.Properties = 
								KeyPair.FromCollection(baseDataStore.Properties);
							node.Text = dataStore.Name;
							listViewProperty.ClearItems();
							listViewProperty.PopulateDataStoreView(dataStore);
							_configUpdated = true;
							isNodeUpdated = true;
						}
					}
					break;
				case TagType.Database:
					Database database = (Database)tag.ConfigData;
					BaseParser baseParser = (BaseParser)tag.ObjectData;
					if(null != baseParser)
					{
						baseParser.Name = node.Text;
						baseParser.Properties = 
							KeyPair.ToCollection(database.Properties);
						if(baseParser.ConfigProperties(this))
						{
							database.Name = baseParser.Name;
							database.Properties = 
								KeyPair.FromCollection(baseParser.Properties);
							node.Text = baseParser.Name;
							listViewProperty.ClearItems();
							listViewProperty.PopulateDatabaseView(database);
							_configUpdated = true;
							isNodeUpdated = true;
						}
					}
					break;
				case TagType.Service:
					Service service = (Service)tag.ConfigData;
					BaseService baseService = (BaseService)tag.ObjectData;
					if(null != baseService)
					{
						baseService.Name = node.Text;
						baseService.Properties = 
							KeyPair.ToCollection(service.Properties);
						if(baseService.ConfigProperties(this))
						{
							service.Name = baseService.Name;
							service.Properties = 
								KeyPair.FromCollection(baseService.Properties);
							node.Text = service.Name;
							listViewProperty.ClearItems();
							listViewProperty.PopulateServiceView(service);
							_configUpdated = true;
							isNodeUpdated = true;
						}
					}
					break;
				case TagType.MessageFormat:
					MessageFormat messageFormat = (MessageFormat)tag.ConfigData;
					BaseFormat baseFormat = (BaseFormat)tag.ObjectData;
					// Editable is required here as well as in UpdateUI, so a double-click or
					// toolbar click cannot edit a fixed format.
					if(null != baseFormat && messageFormat.Editable)
					{
						baseFormat.Name = node.Text;
						baseFormat.Properties = 
							KeyPair.ToCollection(messageFormat.Properties);
						if(baseFormat.ConfigProperties(this))
						{
							messageFormat.Name = baseFormat.Name;
							messageFormat.Properties = 
								KeyPair.FromCollection(baseFormat.Properties);
							node.Text = messageFormat.Name;
							listViewProperty.ClearItems();
							listViewProperty.PopulateFormatView(messageFormat);
							_configUpdated = true;
							isNodeUpdated = true;
						}
					}
					break;
				case TagType.User:
					User user = (User)tag.ConfigData;
					UserEditor userEditor = new UserEditor();
					userEditor.User = user;
					if(DialogResult.OK == userEditor.ShowDialog(this))
					{
						node.Text = user.LastName + ", " + user.FirstName;
						listViewProperty.ClearItems();
						listViewProperty.PopulateUserView(user);
						_configUpdated = true;
						isNodeUpdated = true;
					}
					break;
				case TagType.Report:
					Report report = (Report)tag.ConfigData;
					ReportEditor reportEditor = new ReportEditor();
					reportEditor.BralatiaConfig = _bralatiaConfig;
					reportEditor.Report = report;
					if(DialogResult.OK == reportEditor.ShowDialog(this))
					{
						node.Text = report.Name;
						listViewProperty.ClearItems();
						listViewProperty.PopulateReportView(report);
						_configUpdated = true;
						isNodeUpdated = true;
					}
					break;
				case TagType.Query:
					BRALATIA.Framework.Configuration.Policy.Query query = 
						(BRALATIA.Framework.Configuration.Policy.Query)tag.ConfigData;
					QueryEditor queryEditor = new QueryEditor();
					queryEditor.BralatiaConfig = _bralatiaConfig;
					queryEditor.Query = query;
					// VssExp is handed over before the dialog and read back after it whether or
					// not OK was pressed.
					queryEditor.VssExp = _vssExp;
					if(DialogResult.OK == queryEditor.ShowDialog(this))
					{
						node.Text = query.Name;
						listViewProperty.ClearItems();
						listViewProperty.PopulateQueryView(query);
						_configUpdated = true;
						isNodeUpdated = true;
					}
					_vssExp = queryEditor.VssExp;
					break;
			}

			// The duplicate check runs after every edit, including a cancelled one, so a node
			// whose default name clashes is still caught. An edit confirmed in the editor that it
			// reopens counts as an update.
			if(VerifyDuplicateName(node))
				isNodeUpdated = true;

			UpdateUI();
			return isNodeUpdated;
		}

		/// <summary>
		/// Compares the node text with its siblings (case-sensitive). If a duplicate exists, OK
		/// reopens the editor, which checks again. This repeats until the name is unique or the
		/// user cancels. Cancel removes the node. Returns true when the reopened editor was
		/// confirmed.
		/// </summary>
		private bool VerifyDuplicateName(TreeNode node)
		{
			// Root category nodes have no parent and are never checked.
			if(null == node) return false;
			if(null == node.Parent) return false;
			
			string originalName = node.Text;
			TreeNode parentNode = node.Parent;

			bool duplicateNameFound = false;
			foreach(TreeNode n in parentNode.Nodes)
			{
				if(n == node) continue;
				if(0 == string.Compare(originalName, n.Text))
				{
					duplicateNameFound = true;
					break;
				}
			}
			// For example, renaming the second of two reports to "Weekly" when "Weekly" already
			// exists finds a match. OK then reopens the report editor through DoNodeEdit, which
			// calls this method again on its new result.
			if(duplicateNameFound)
			{
				TagData data = (TagData)node.Tag;
				string nodeType = "";
				switch(data.TagType)
				{
					case TagType.DataStore:
						nodeType = "Datastore";
						break;
					case TagType.Database:
						nodeType = "VSS Database";
						break;
					case TagType.Service:
						nodeType = "Service";
						break;
					case TagType.MessageFormat:
						nodeType = "Message Format";
						break;
					case TagType.User:
						nodeType = "Recipient";
						break;
					case TagType.Report:
						nodeType = "Report";
						break;
					case TagType.Query:
						nodeType = "Query";
						break;
				}

				// Every child node type gets a label above, so the prompt appears for any
				// duplicate leaf.
				if(nodeType != "")//Ask user if need rename this node
				{
					if(DialogResult.OK == MessageBox.Show(this, 
						"Duplicate " + nodeType + " name: " + originalName + 
						".\n\rPlease use a different name.", 
						_appTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning))
					{
						return DoNodeEdit(node);
					}
					else
					{
						// DoNodeRemove has no case for DataStore or Service nodes, so Cancel
						// leaves those in place with the duplicate name.
						DoNodeRemove(node);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Each category creates a default object named with the child count plus one, adds and
		/// selects its node, and opens the editor. An unconfirmed edit removes the node again.
		/// Databases, formats, recipients and reports then rebuild their config array even after a
		/// cancel, which sets _configUpdated. A query added under a Report updates the config only
		/// when confirmed.
		/// </summary>
		private void DoNodeAdd(TreeNode nodeParent)
		{
			if(null == nodeParent) return;

			TagData parentTag = (TagData)nodeParent.Tag;
			switch(parentTag.TagType)
			{
				case TagType.Databases:
					Database database = new Database();
					// The number can repeat an existing name. With "New VSS 1" and "New VSS 2",
					// removing the first and adding again gives count 1 + 1, so "New VSS 2" a
					// second time. The duplicate check in DoNodeEdit then catches it.
					database.Name = "New VSS " + 
						(nodeParent.Nodes.Count + 1).ToString();
					database.Assembly = _logParserFile;

					TreeNode childNode = new TreeNode(database.Name);
					childNode.ImageIndex = 6;
					childNode.SelectedImageIndex = childNode.ImageIndex;
					// The new database shares the single parser instance created at load, like the
					// loaded ones.
					childNode.Tag = new TagData(
						TagType.Database, database, _bralatiaLogParser);
					int i = nodeParent.Nodes.Add(childNode);

					treeViewReports.SelectedNode = nodeParent.Nodes[i];
					if(!DoNodeEdit(treeViewReports.SelectedNode))
					{
						childNode.Remove();
					}
					UpdateConfigDatabases();
					break;
				case TagType.MessageFormats:
					MessageFormat messageFormat = new MessageFormat();
					messageFormat.Name = "New Message Format " + 
						(nodeParent.Nodes.Count + 1).ToString();
					messageFormat.Assembly = _formatFile;

					TreeNode formatNode = new TreeNode(messageFormat.Name);
					formatNode.ImageIndex = 13;
					formatNode.SelectedImageIndex = formatNode.ImageIndex;
					// Unlike at load, creation is not wrapped in a try, so a failure here
					// propagates out of the Add handler.
					Directory.SetCurrentDirectory(_baseDirectory);
					BaseFormat baseFormat = BaseFormat.CreateInstance(_formatFile);
					
					formatNode.Tag = new TagData(TagType.MessageFormat, 
						messageFormat, baseFormat);
					int j = nodeParent.Nodes.Add(formatNode);
					treeViewReports.SelectedNode = nodeParent.Nodes[j];
					if(!DoNodeEdit(treeViewReports.SelectedNode))
					{
						formatNode.Remove();
					}
					UpdateConfigFormats();
					break;
				case TagType.Users:
					User user = new User();
					// Only FirstName gets the number; LastName keeps whatever a new User holds,
					// and the node text is built from both.
					user.FirstName = "FirstName " + 
						(nodeParent.Nodes.Count + 1).ToString();
					string userNodeName = user.LastName + ", " + user.FirstName;
					TreeNode userNode = new TreeNode(userNodeName);
					userNode.SelectedImageIndex = userNode.ImageIndex = 4;
					userNode.Tag = new TagData(TagType.User, user, null);
					int k = nodeParent.Nodes.Add(userNode);
					treeViewReports.SelectedNode = nodeParent.Nodes[k];
					if(!DoNodeEdit(treeViewReports.SelectedNode))
					{
						userNode.Remove();
					}
					UpdateConfigUsers();
					break;
				case TagType.Reports:
					Report report = new Report();
					report.Name = "New Report " + 
						(nodeParent.Nodes.Count + 1).ToString();
					// A new report always starts with one query named "Query 1". Both nodes are
					// built before the report node enters the tree.
					report.Policy = new Policy();
					report.Policy.Queries = new BRALATIA.Framework.Configuration.Policy.Query[1];
					report.Policy.Queries[0] = new BRALATIA.Framework.Configuration.Policy.Query();
					report.Policy.Queries[0].Name = "Query 1";

					TreeNode reportNode = new TreeNode(report.Name);
					reportNode.ImageIndex = 1;
					reportNode.SelectedImageIndex = reportNode.ImageIndex;
					reportNode.Tag = new TagData(TagType.Report, report, null);
					TreeNode queryNode = new TreeNode(report.Policy.Queries[0].Name);
					queryNode.ImageIndex = 2;
					queryNode.SelectedImageIndex = queryNode.ImageIndex;
					queryNode.Tag = new TagData(
						TagType.Query, report.Policy.Queries[0], null);
					reportNode.Nodes.Add(queryNode);
					int l = nodeParent.Nodes.Add(reportNode);

					treeViewReports.SelectedNode = nodeParent.Nodes[l];
					if(!DoNodeEdit(treeViewReports.SelectedNode))
					{
						reportNode.Remove();
					}
					UpdateConfigReports();
					break;
				case TagType.Report:
					BRALATIA.Framework.Configuration.Policy.Query query = 
						new BRALATIA.Framework.Configuration.Policy.Query();
					query.Name = "Query " + 
						(nodeParent.Nodes.Count + 1).ToString();
					TreeNode nodeQuery = new TreeNode(query.Name);
					nodeQuery.ImageIndex = 2;
					nodeQuery.SelectedImageIndex = nodeQuery.ImageIndex;
					nodeQuery.Tag = new TagData(TagType.Query, query, null);
					int m = nodeParent.Nodes.Add(nodeQuery);
					treeViewReports.SelectedNode = nodeParent.Nodes[m];
					// UpdateConfigReport rebuilds this report's query array from its child nodes,
					// and UpdateConfigReports then rebuilds the report array as a whole.
					if(DoNodeEdit(treeViewReports.SelectedNode))
					{
						UpdateConfigReport(nodeParent);
						UpdateConfigReports();
					}
					else
					{
						nodeQuery.Remove();
					}
					break;
			}
		}

		/// <summary>
		/// Picks the next selection before removing: the next sibling, else the previous one, else
		/// the parent. Setting it first makes AfterSelect show a node that still exists. Category,
		/// DataStore and Service nodes match no case and are not removed.
		/// </summary>
		private void DoNodeRemove(TreeNode node)
		{
			if(null == node) return;
			TreeNode newSelectedNode = null;
			if(null != node.NextNode)
				newSelectedNode = node.NextNode;
			else if(null != node.PrevNode)
				newSelectedNode = node.PrevNode;
			else
				newSelectedNode = node.Parent;

			TagData tag = (TagData)node.Tag;
			switch(tag.TagType)
			{
				case TagType.Database:
					treeViewReports.SelectedNode = newSelectedNode;
					node.Remove();
					UpdateConfigDatabases();
					break;
				case TagType.MessageFormat:
					treeViewReports.SelectedNode = newSelectedNode;
					node.Remove();
					UpdateConfigFormats();
					break;
				case TagType.User:
					treeViewReports.SelectedNode = newSelectedNode;
					node.Remove();
					UpdateConfigUsers();
					break;
				case TagType.Report:
					treeViewReports.SelectedNode = newSelectedNode;
					node.Remove();
					UpdateConfigReports();
					break;
				case TagType.Query:
					treeViewReports.SelectedNode = newSelectedNode;
					// Captured before Remove because a removed TreeNode no longer has a Parent.
					TreeNode nodeParent = node.Parent;
					node.Remove();
					UpdateConfigReport(nodeParent);
					break;
			}
		}

		/// <summary>
		/// Searches only the top-level nodes and returns the first whose tag type matches, or null.
		/// </summary>
		private TreeNode FindCategoryNode(TagType type)
		{
			for(int i = 0; i < treeViewReports.Nodes.Count; i++)
			{
				TagData tag = (TagData)treeViewReports.Nodes[i].Tag;
				if(tag.TagType == type)
				{
					return treeViewReports.Nodes[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Replaces the array with a new one in tree order, so the tree order becomes the saved
		/// order. It marks the config as changed even when the contents are the same.
		/// </summary>
		private bool UpdateConfigDatabases()
		{
			if(null == _bralatiaConfig) return false;
			TreeNode nodeDatabases = FindCategoryNode(TagType.Databases);
			if(null == nodeDatabases) return false;
			
			_bralatiaConfig.VssDatabases = new Database[nodeDatabases.Nodes.Count];
			for(int i = 0; i < nodeDatabases.Nodes.Count; i++)
			{
				TagData tagData = 
					(TagData)nodeDatabases.Nodes[i].Tag;
				_bralatiaConfig.VssDatabases[i] = (Database)tagData.ConfigData;
			}

			_configUpdated = true;
			return true;
		}

		private bool UpdateConfigFormats()
		{
			if(null == _bralatiaConfig) return false;
			TreeNode nodeFormats = FindCategoryNode(TagType.MessageFormats);
			if(null == nodeFormats) return false;

			_bralatiaConfig.MessageFormats = new MessageFormat[nodeFormats.Nodes.Count];
			for(int i = 0; i < nodeFormats.Nodes.Count; i++)
			{
				TagData tagData = 
					(TagData)nodeFormats.Nodes[i].Tag;
				_bralatiaConfig.MessageFormats[i] = (MessageFormat)tagData.ConfigData;
			}

			_configUpdated = true;
			return true;
		}

		private bool UpdateConfigUsers()
		{
			if(null == _bralatiaConfig) return false;
			TreeNode nodeUsers = FindCategoryNode(TagType.Users);
			if(null == nodeUsers) return false;

			_bralatiaConfig.Users = new User[nodeUsers.Nodes.Count];
			for(int i = 0; i < nodeUsers.Nodes.Count; i++)
			{
				TagData tagData = 
					(TagData)nodeUsers.Nodes[i].Tag;
				_bralatiaConfig.Users[i] = (User)tagData.ConfigData;
			}

			_configUpdated = true;
			return true;
		}

		/// <summary>
		/// Rebuilds one report's Queries array from its child nodes and returns false for a null
		/// node or a node that is not a Report.
		/// </summary>
		private bool UpdateConfigReport(TreeNode nodeReport)
		{
			if(null == _bralatiaConfig) return false;
			if(null == nodeReport) return false;
			TagData tagReport = (TagData)nodeReport.Tag;
			if(TagType.Report != tagReport.TagType) return false;

			Report report = (Report)tagReport.ConfigData;
			report.Policy.Queries = 
				new BRALATIA.Framework.Configuration.Policy.Query[nodeReport.Nodes.Count];
			for(int i = 0; i < nodeReport.Nodes.Count; i++)
			{
				TagData tagQuery = 
					(TagData)nodeReport.Nodes[i].Tag;
				report.Policy.Queries[i] = 
					tagQuery.ConfigData as BRALATIA.Framework.Configuration.Policy.Query;
			}

			_configUpdated = true;
			return true;
		}

		/// <summary>
		/// Refreshes each report's queries first, then rebuilds the report array from the Reports
		/// category in tree order.
		/// </summary>
		private bool UpdateConfigReports()
		{
			if(null == _bralatiaConfig) return false;

			TreeNode nodeReports = FindCategoryNode(TagType.Reports);
			if(null == nodeReports) return false;

			_bralatiaConfig.Reports = new Report[nodeReports.Nodes.Count];
			for(int i = 0; i < nodeReports.Nodes.Count; i++)
			{
				TreeNode nodeReport = nodeReports.Nodes[i];
				UpdateConfigReport(nodeReport);

				TagData tagReport = (TagData)nodeReport.Tag;
				_bralatiaConfig.Reports[i] = (Report)tagReport.ConfigData;
			}

			_configUpdated = true;
			return true;
		}

		/// <summary>
		/// Same gate and action as a double-click on the tree.
		/// </summary>
		private void listViewProperty_DoubleClick(object sender, System.EventArgs e)
		{
			if(menuItemUpdate.Enabled)
			{
				DoNodeEdit(treeViewReports.SelectedNode);
				UpdateUI();
			}
		}

		/// <summary>
		/// Use the enabled items of the Edit menu as context menu
		/// </summary>
		private void contextMenu_Popup(object sender, System.EventArgs e)
		{
			// The menu is rebuilt on every opening: labels are updated first, then clones of only
			// the enabled Edit items are added. It therefore lists exactly what applies to the
			// selected node.
			UpdateMenuItemText();

			contextMenu.MenuItems.Clear();
			if(menuItemAdd.Enabled)
			{
				contextMenu.MenuItems.Add(menuItemAdd.CloneMenu());
			}
			if(menuItemRemove.Enabled)
			{
				contextMenu.MenuItems.Add(menuItemRemove.CloneMenu());
			}
			if(menuItemUpdate.Enabled)
			{
				contextMenu.MenuItems.Add(menuItemUpdate.CloneMenu());
			}
			if(menuItemSetActive.Enabled)
			{
				contextMenu.MenuItems.Add(menuItemSetActive.CloneMenu());
			}
		}

		private void menuItemEdit_Popup(object sender, System.EventArgs e)
		{
			UpdateMenuItemText();
		}

		/// <summary>
		/// Update the text of menu item Add, Remove, and Update to give 
		/// user more information
		/// </summary>
		private void UpdateMenuItemText()
		{
			//reset the text
			string addItemText = "Add";
			// With no selection, only the first three labels are reset; the Set Active label keeps
			// its last text.
			string removeItemText = "Remove";
			string updateItemText = "Update";
			string enableItemText = "Enable this item";

			TreeNode selectedNode = treeViewReports.SelectedNode;
			if(null == selectedNode)
			{
				menuItemAdd.Text = addItemText;
				menuItemRemove.Text = removeItemText;
				menuItemUpdate.Text = updateItemText;
				return;
			}

			TagData tagData = (TagData)selectedNode.Tag;
			switch(tagData.TagType)
			{
				case TagType.DataStore:
					DataStore dataStore = (DataStore)tagData.ConfigData;
					updateItemText = "Update DataStore";
					// The label reflects the datastore's current state.
					if(dataStore.Enabled)
					{
						enableItemText = "Disable DataStore";
					}
					else
					{
						enableItemText = "Enable DataStore";
					}
					break;
				case TagType.Databases:
					addItemText = "Add VSS Database";
					break;
				case TagType.Database:
					removeItemText = "Remove VSS Database";
					updateItemText = "Update VSS Database";
					break;
				case TagType.Service:
					updateItemText = "Update Service";
					break;
				case TagType.MessageFormats:
					addItemText = "Add Message Format";
					break;
				case TagType.MessageFormat:
					updateItemText = "Update Message Format";
					break;
				case TagType.Users:
					addItemText = "Add Recipient";
					break;
				case TagType.User:
					removeItemText = "Remove Recipient";
					updateItemText = "Update Recipient";
					break;
				case TagType.Reports:
					addItemText = "Add Report";
					break;
				case TagType.Report:
					addItemText = "Add Query";
					removeItemText = "Remove Report";
					updateItemText = "Update Report";
					break;
				case TagType.Query:
					removeItemText = "Remove Query";
					updateItemText = "Update Query";
					break;
			}
			menuItemAdd.Text = addItemText;
			menuItemRemove.Text = removeItemText;
			menuItemUpdate.Text = updateItemText;
			menuItemSetActive.Text = enableItemText;
		}

		private void menuItemAbout_Click(object sender, System.EventArgs e)
		{
			FormAbout about = new FormAbout();
			about.ShowDialog(this);
		}

		private void menuItemContents_Click(object sender, System.EventArgs e)
		{
			// The help file is expected next to the executable. Any exception from ShowHelp is
			// swallowed and no help appears.
			string helpFile = System.IO.Path.Combine(Application.StartupPath,
				"VSSAction.chm");
			try
			{
				Help.ShowHelp(this, helpFile);
			}
			catch(Exception)
			{
			}
		}

		private void menuItemLisence_Click(object sender, System.EventArgs e)
		{
			FormLicense frmLicense = new FormLicense();
			frmLicense.BralatiaConfig = _bralatiaConfig;
			// This save goes straight to Save(), without the backup that DoSave writes, and leaves
			// _configUpdated unchanged.
			if(DialogResult.OK == frmLicense.ShowDialog(this) && _configUpdated)
			{
				_bralatiaConfig.Save();
			}

			//Reload all config data when new license imported
			if(frmLicense.NewLicenseImported)
			{
				// A new license can change LicenseNumber, so the whole config is read again from
				// the file and the user list trimmed to it. Edits not saved just above are lost by
				// this reload.
				listViewProperty.ClearItems();
				LoadConfigData();
				_configUpdated = false;
			}
		}
	}
}
