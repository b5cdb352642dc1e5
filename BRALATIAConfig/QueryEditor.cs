/*
 * A modal dialog that edits one query: its name, VSS database, project path, recursive flag and an
 * event bit mask built from checked action items. The caller must assign BralatiaConfig, which
 * fills the database list and the action items, before assigning Query, which loads the query's
 * values into the controls. OK checks the name and project, writes the control values back into
 * the query through SaveData, and then closes the dialog. Browse opens a VSS explorer window whose
 * DataSelected callback copies the selected project into the project box. The explorer and its
 * single handler delegate are unhooked and closed when the dialog ends by OK, Cancel or any other
 * close.
 */
using VSSExp = VssExplorer;
using BRALATIAConfig;
using BRALATIA.Framework.Configuration;
using Query = BRALATIA.Framework.Configuration.Policy.Query;
using BRALATIA.Framework.DataStore;

namespace BRALATIAConfig
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Dialog for editing the properties of a query.
	/// </summary>
	public class QueryEditor : System.Windows.Forms.Form
	{
		#region DECLARATION SECTION
		#region Windows Designer Area
    private System.Windows.Forms.ColumnHeader columnHeader1;
    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.ComboBox comboBoxVSS;
    private System.Windows.Forms.TextBox textBoxProject;
    private System.Windows.Forms.CheckBox checkBoxRecursive;
    private System.Windows.Forms.ListView listViewAction;
    private System.Windows.Forms.Button buttonBrowse;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Label labelSrcini;
    private System.Windows.Forms.TextBox textBoxName;
    private System.Windows.Forms.Label label1;
    #endregion
    /// <summary>
    /// Caption for the validation message boxes.
    /// </summary>
    private static string _title = "VSSAction";
    /// <summary>
    /// Set by UpdateUI: false right after the controls are loaded from the query, true after any
    /// later change through the wired control events.
    /// </summary>
    private bool _dataUpdated = false;
    /// <summary>
    /// SaveData writes the edited values into this object, and callers read the result through the
    /// Query property.
    /// </summary>
    private Query _query = null;

    private BralatiaConfig _bralatiaConfig = null;
    /// <summary>
    /// Either supplied by the caller through the VssExp property or created on the first Browse
    /// click.
    /// </summary>
    private VSSExp.VssExp _vssExp = null;
    /// <summary>
    /// Built once in the constructor so that every subscribe and unsubscribe on the explorer uses
    /// the same delegate.
    /// </summary>
    private VSSExp.VssExpEventHandler _vssExpEventHandle = null;
    private System.ComponentModel.Container components = null;
		#endregion

		#region CONSTRUCTOR
		public QueryEditor()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
      _vssExpEventHandle = new VSSExp.VssExpEventHandler(VssExp_DataSelected);
      // Closing the window any other way cleans up the explorer as Cancel does.
      this.Closed += new System.EventHandler(this.buttonCancel_Click);
    }
    #endregion

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		
    #region Windows Designer Area
    /// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.textBoxProject = new System.Windows.Forms.TextBox();
      this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
      this.checkBoxRecursive = new System.Windows.Forms.CheckBox();
      this.listViewAction = new System.Windows.Forms.ListView();
      this.label10 = new System.Windows.Forms.Label();
      this.comboBoxVSS = new System.Windows.Forms.ComboBox();
      this.label9 = new System.Windows.Forms.Label();
      this.buttonBrowse = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.buttonOK = new System.Windows.Forms.Button();
      this.labelSrcini = new System.Windows.Forms.Label();
      this.textBoxName = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // textBoxProject
      // 
      this.textBoxProject.Location = new System.Drawing.Point(104, 104);
      this.textBoxProject.Name = "textBoxProject";
      this.textBoxProject.Size = new System.Drawing.Size(336, 20);
      this.textBoxProject.TabIndex = 6;
      this.textBoxProject.Text = "";
      // 
      // columnHeader1
      // 
      this.columnHeader1.Text = "Action";
      this.columnHeader1.Width = 138;
      // 
      // checkBoxRecursive
      // 
      this.checkBoxRecursive.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.checkBoxRecursive.Location = new System.Drawing.Point(104, 144);
      this.checkBoxRecursive.Name = "checkBoxRecursive";
      this.checkBoxRecursive.Size = new System.Drawing.Size(144, 24);
      this.checkBoxRecursive.TabIndex = 8;
      this.checkBoxRecursive.Text = "Recursive";
      this.checkBoxRecursive.CheckedChanged += new System.EventHandler(this.checkBoxRecursive_CheckedChanged);
      // 
      // listViewAction
      // 
      this.listViewAction.CheckBoxes = true;
      this.listViewAction.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                      this.columnHeader1});
      this.listViewAction.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this.listViewAction.Location = new System.Drawing.Point(280, 144);
      this.listViewAction.Name = "listViewAction";
      this.listViewAction.Size = new System.Drawing.Size(160, 104);
      this.listViewAction.TabIndex = 9;
      this.listViewAction.View = System.Windows.Forms.View.Details;
      this.listViewAction.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewAction_ItemCheck);
      // 
      // label10
      // 
      this.label10.Location = new System.Drawing.Point(16, 108);
      this.label10.Name = "label10";
      this.label10.Size = new System.Drawing.Size(84, 16);
      this.label10.TabIndex = 5;
      this.label10.Text = "Project:";
      // 
      // comboBoxVSS
      // 
      this.comboBoxVSS.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxVSS.Location = new System.Drawing.Point(104, 48);
      this.comboBoxVSS.Name = "comboBoxVSS";
      this.comboBoxVSS.Size = new System.Drawing.Size(336, 21);
      this.comboBoxVSS.TabIndex = 3;
      this.comboBoxVSS.SelectedIndexChanged += new System.EventHandler(this.comboBoxVSS_SelectedIndexChanged);
      // 
      // label9
      // 
      this.label9.Location = new System.Drawing.Point(16, 56);
      this.label9.Name = "label9";
      this.label9.Size = new System.Drawing.Size(84, 16);
      this.label9.TabIndex = 2;
      this.label9.Text = "VSS Database:";
      // 
      // buttonBrowse
      // 
      this.buttonBrowse.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonBrowse.Location = new System.Drawing.Point(448, 100);
      this.buttonBrowse.Name = "buttonBrowse";
      this.buttonBrowse.Size = new System.Drawing.Size(24, 24);
      this.buttonBrowse.TabIndex = 7;
      this.buttonBrowse.Text = "...";
      this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
      // 
      // buttonCancel
      // 
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonCancel.Location = new System.Drawing.Point(280, 272);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.TabIndex = 11;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
      // 
      // buttonOK
      // 
      this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonOK.Location = new System.Drawing.Point(160, 272);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.TabIndex = 10;
      this.buttonOK.Text = "OK";
      this.buttonOK.Click += new System.EventHandler(this.buttonApply_Click);
      // 
      // labelSrcini
      // 
      this.labelSrcini.Location = new System.Drawing.Point(104, 80);
      this.labelSrcini.Name = "labelSrcini";
      this.labelSrcini.Size = new System.Drawing.Size(336, 16);
      this.labelSrcini.TabIndex = 4;
      // 
      // textBoxName
      // 
      this.textBoxName.Location = new System.Drawing.Point(104, 16);
      this.textBoxName.Name = "textBoxName";
      this.textBoxName.Size = new System.Drawing.Size(336, 20);
      this.textBoxName.TabIndex = 1;
      this.textBoxName.Text = "";
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(16, 20);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(84, 16);
      this.label1.TabIndex = 0;
      this.label1.Text = "Name:";
      // 
      // QueryEditor
      // 
      this.AcceptButton = this.buttonOK;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(490, 311);
      this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                  this.textBoxName,
                                                                  this.label1,
                                                                  this.labelSrcini,
                                                                  this.buttonCancel,
                                                                  this.buttonOK,
                                                                  this.buttonBrowse,
                                                                  this.textBoxProject,
                                                                  this.checkBoxRecursive,
                                                                  this.listViewAction,
                                                                  this.label10,
                                                                  this.comboBoxVSS,
                                                                  this.label9});
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "QueryEditor";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Query Properties";
      this.ResumeLayout(false);

    }
    #endregion

    #region PROPERTIES

    public BRALATIA.Framework.Configuration.Policy.Query Query
    {
      get
      {
        return _query;
      }
      set
      {
        _query = value;
        // Loading the controls depends on the action items and database list from FillSeedData, so
        // assign BralatiaConfig before Query.
        PopulateData();
      }
    }

    /// <summary>
    /// Write-only. Each assignment clears and refills the database list and the action items, so
    /// any checks made before it are lost.
    /// </summary>
    public BRALATIA.Framework.Configuration.BralatiaConfig BralatiaConfig
    {
      set
      {
        _bralatiaConfig = value;
        FillSeedData();
      }
    }

    /// <summary>
    /// Lets a caller supply an explorer to reuse. A null value is ignored and the current explorer
    /// is kept.
    /// </summary>
    public VSSExp.VssExp VssExp
    {
      get
      {
        return _vssExp;
      }
      set
      {
        if (value != null)
        {
          _vssExp = value;
          _vssExp.DataSelected += _vssExpEventHandle;
        }
      }
    }
    #endregion

    #region METHODS
    #region VerifyProject

    // Valid:
    // $/project/subproject
    // $/project
    private bool VerifyProject(string project)
    {
      // The match succeeds for any text that starts with $/, because the group may repeat zero
      // times and the pattern has no end anchor. For example, "$/project" and "$/" pass, while
      // "project" fails.
      System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"^\$/(\S+/)*", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
      System.Text.RegularExpressions.Match m = r.Match(project);

      return m.Success;
    }
    #endregion
		
    #region UpdateUI
    // used by textBoxFile_TextChanged and comboBoxVSS_SelectedIndexChanged
    private void UpdateUI(bool dataUpdated)
    {
      _dataUpdated = dataUpdated;
      // Browse needs the ini path that comboBoxVSS_SelectedIndexChanged puts in labelSrcini, so it
      // stays disabled while that label is empty.
      buttonBrowse.Enabled = labelSrcini.Text != "";
    }
    #endregion

    #region FillSeedData
    private void FillSeedData()
    {
      string[] vss;
      int i;

      // VSS Databases
      if (_bralatiaConfig != null)
      {
        // The database names become the only choices in the drop-down list.
        vss = _bralatiaConfig.GetVSSDatabases();
        this.comboBoxVSS.Items.Clear();
        for (i = 0; i < vss.Length; ++i)
        {
          this.comboBoxVSS.Items.Add(vss[i]);
        }
      }

      // VSS Actions/Events
      listViewAction.Items.Clear();

      ListViewItem item = null;

      // Items are added in a fixed order with All first. Each Tag holds the enum value that
      // PopulateData, SaveData and the ItemCheck handler read back as an int.
      VssAction e = VssAction.All;

      item = listViewAction.Items.Add(VssActionString.ActionToString((int)e));
      item.Tag = e;

      e = VssAction.Created;
      item = listViewAction.Items.Add(VssActionString.ActionToString((int)e));
      item.Tag = e;

      e = VssAction.Added;
      item = listViewAction.Items.Add(VssActionString.ActionToString((int)e));
      item.Tag = e;

      e = VssAction.CheckedIn;
      item = listViewAction.Items.Add(VssActionString.ActionToString((int)e));
      item.Tag = e;

      e = VssAction.Deleted;
      item = listViewAction.Items.Add(VssActionString.ActionToString((int)e));
      item.Tag = e;

      e = VssAction.Destroyed;
      item = listViewAction.Items.Add(VssActionString.ActionToString((int)e));
      item.Tag = e;

      e = VssAction.Renamed;
      item = listViewAction.Items.Add(VssActionString.ActionToString((int)e));
      item.Tag = e;

      e = VssAction.Shared;
      item = listViewAction.Items.Add(VssActionString.ActionToString((int)e));
      item.Tag = e;
    }
    #endregion

    #region PopulateData
    private void PopulateData()
    {
      if (_query != null)
      {
        textBoxName.Text = _query.Name;
        // Setting Text on the drop-down list selects the matching entry. This raises
        // SelectedIndexChanged, which fills the ini label and calls UpdateUI(true).
        comboBoxVSS.Text = _query.VssDatabase;
        textBoxProject.Text = _query.Project;

        checkBoxRecursive.Checked = _query.Recursive;

        // For example, with a mask of Added|Deleted, only the Added and Deleted items end up
        // checked.
        for (int i = 0; i < listViewAction.Items.Count; ++i)
        {
          int e = (int) listViewAction.Items[i].Tag;
          // An item is checked only when all of its bits are set in the query's Event mask. So
          // All shows as checked only if the mask holds every bit that All holds.
          listViewAction.Items[i].Checked = ((_query.Event & e) == e);
        }

        // Runs last, so the UpdateUI(true) calls raised while the controls were being loaded do
        // not leave _dataUpdated set.
        UpdateUI(false);
      }
    }
    #endregion
    #endregion

    #region EVENTS SECTION

    #region Button Events

    #region buttonApply_Click
    private void buttonApply_Click(object sender, System.EventArgs e)
    {
      if (textBoxName.Text.Trim() == "")
      {
        MessageBox.Show(this, "Query name cannot be blank.", _title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        // Keeps the modal dialog open so the user can correct the entry.
        this.DialogResult = DialogResult.None;
        return;
      }

      // Validation runs on the untrimmed project text, but SaveData stores the trimmed text.
      if (!VerifyProject(textBoxProject.Text)) 
      {
        MessageBox.Show(this, "Invalid project name.", _title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        this.DialogResult = DialogResult.None;
        return;
      }
      // Needs Query to have been assigned, because SaveData writes through _query without a null
      // check.
      SaveData();

      // cleanup
      if (_vssExp != null)
      {
        _vssExp.DataSelected -= _vssExpEventHandle;
        _vssExp.Close();
      }

      // Closes the dialog with an OK result. The Closed handler then runs the Cancel cleanup on
      // the explorer as well.
      this.DialogResult = DialogResult.OK;
      this.Close();
    }
    #endregion

    #region buttonCancel_Click
    /// <summary>
    /// The Cancel button's DialogResult closes the dialog by itself, so this handler only detaches
    /// and closes the explorer.
    /// </summary>
    private void buttonCancel_Click(object sender, System.EventArgs e)
    {
      // cleanup
      if (_vssExp != null)
      {
        _vssExp.DataSelected -= _vssExpEventHandle;
        _vssExp.Close();
      }
    }
    #endregion
    
    #region SaveData
    private bool SaveData()
    {
      // The name and project are trimmed, while the database name is stored exactly as shown in
      // the combo box.
      _query.Name = textBoxName.Text.Trim();
      _query.VssDatabase = comboBoxVSS.Text;
      _query.Project = textBoxProject.Text.Trim();

      _query.Recursive = checkBoxRecursive.Checked;

      // The event mask is the OR of the Tags of all checked items. For example, checking Added and
      // Deleted gives Added|Deleted, and checking nothing gives 0.
      int e = 0;
      for (int i = 0; i < listViewAction.Items.Count; ++i)
      {
        if (listViewAction.Items[i].Checked)
        {
          e |= (int) listViewAction.Items[i].Tag;
        }
      }
      _query.Event = e;
      // Always returns true.
      return true;
    }
    #endregion

    #endregion

    #region Control Events
    #region comboBoxVSS_SelectedIndexChanged
    private void
      comboBoxVSS_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      // Assumes BralatiaConfig was assigned first, because _bralatiaConfig is used without a null check.
      // The ini path shown here also enables the browse button through UpdateUI.
      labelSrcini.Text = _bralatiaConfig.GetSrciniFile(comboBoxVSS.Text);
      // Marks the dialog as changed and re-evaluates whether Browse is enabled, now that the ini
      // label may be filled.
      UpdateUI(true);
    }
    #endregion

    #region textBoxFile_TextChanged
    private void textBoxFile_TextChanged(object sender, System.EventArgs e)
    {
      UpdateUI(true);
    }
    #endregion

    #region checkBoxRecursive_CheckedChanged
    private void checkBoxRecursive_CheckedChanged(object sender, System.EventArgs e)
    {
      UpdateUI(true);
    }
    #endregion

    #region listViewAction_ItemCheck
    // Check all checkboxes if All checkbox is checked.
    private void listViewAction_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
    {
      // Checking All ticks every other item, but unchecking it clears nothing, so the other
      // items keep their state.
      if (((int) listViewAction.Items[e.Index].Tag) == ((int) VssAction.All) &&
        e.NewValue == CheckState.Checked)
      {
        // Setting Checked here raises ItemCheck again for each item; those calls do not match
        // All and only reach UpdateUI.
        for (int i = 0; i < listViewAction.Items.Count; ++i)
        {
          if (((int) listViewAction.Items[i].Tag) != ((int) VssAction.All))
          {
            listViewAction.Items[i].Checked = true;
          }
        }
      }

      UpdateUI(true);
    }
    #endregion

    #region buttonBrowse_Click
    /// <summary>
    /// The explorer is created lazily and then reused on later clicks, with the handler attached
    /// once at creation.
    /// </summary>
    private void buttonBrowse_Click(object sender, System.EventArgs e)
    {
      if (_vssExp == null)
      {
        _vssExp = new VSSExp.VssExp();
        _vssExp.DataSelected += _vssExpEventHandle;
      }

      // Opens the explorer with the Windows user name, an empty password, the selected database
      // and its ini path. The window is shown only when Open reports success.
      string user = System.Environment.UserName;
      string password = "";
      string ssDir = comboBoxVSS.Text;
      string iniPath = this.labelSrcini.Text;
      bool bVSSOpen = _vssExp.Open(
        this,
        ssDir,
        iniPath,
        user,
        password);

      if (bVSSOpen)
      {
        _vssExp.Show();
      }
    }
    #endregion

    #region VssExp_DataSelected
    /// <summary>
    /// Called when an item is picked in the explorer. It always returns true, whether or not the
    /// project was copied.
    /// </summary>
    private bool VssExp_DataSelected(object sender, VssExplorer.VssExpEventArgs e)
    {
      bool bInsert = true;

      // confirm the selected VSS is what we expect
      if (comboBoxVSS.Text != e.Database)
      {
        // A database mismatch still allows the copy if the user answers Yes. Any other answer
        // leaves the project box unchanged.
        if (DialogResult.Yes != MessageBox.Show(this, "VSS name does not match. Do you want to insert project and file name?",
          "", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
        {
          bInsert = false;
        }
      }
  
      // if inserting, copy the project of the item selected in VSS Explorer to this dialog
      if (bInsert)
      {
        textBoxProject.Text = e.Project;
        // Brings the dialog back in front of the explorer window after the project is filled in.
        BringToFront();
      }
      
      return true;
    }
    #endregion
    
    #endregion
    #endregion
	}
}
