/*
 * A modal dialog that shows the current license, lets the user import a replacement license file,
 * and edits which VSS users are monitored, capped at the licensed count. The caller sets
 * BralatiaConfig, which fills the monitored list. Load then builds the license manager, shows its
 * text, fills the left list with users reported by each configured database's parser, and sets
 * button states. Adds, renames and moves between the two lists set _dataUpdated, and OK writes the
 * monitored list back into the config and saves it only when that flag is set. An import swaps the
 * license file on disk, keeps a backup, and restores that backup if the new license is not valid.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace BRALATIAConfig
{
	/// <summary>
	/// Summary description for FormLicense.
	/// </summary>
	public class FormLicense : System.Windows.Forms.Form
	{
		/// <summary>
		/// Each path is built once from the startup folder: the active license file, its backup
		/// copy, and the executable passed to HandleMagicToken.
		/// </summary>
		private static string _baseDirectory = System.Windows.Forms.Application.StartupPath;
		private static string _licenseFile = Path.Combine(_baseDirectory, "VSSActionLicense.xml");	
		private static string _backupLicenseFile = Path.Combine(_baseDirectory, "VSSActionLicense_old.xml");	
		private static string _baseDllFile = Path.Combine(_baseDirectory, "Bralatia.WinService.EXE");
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button buttonLicense;
		private System.Windows.Forms.Label labelLicenseInfo;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.ListView listViewVSSUsers;
		private System.Windows.Forms.ListView listViewSelect;
		/// <summary>
		/// Created in Load and replaced only after a valid import; UpdateUI and the add and select
		/// handlers read LicenseNumber from it, so they rely on Load having run.
		/// </summary>
		private BRALATIA.Framework.LicenseMgr _licenseMgr = null;
		/// <summary>
		/// Set by any rename, add or move; buttonOK_Click skips saving while it is false.
		/// </summary>
		private bool _dataUpdated = false;
		private BRALATIA.Framework.Configuration.BralatiaConfig _bralatiaConfig = null;
		private System.Windows.Forms.Button buttonSelect;
		private System.Windows.Forms.Button buttonDeselect;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Read by the caller through NewLicenseImported once the dialog closes.
		/// </summary>
		private bool _newLicenseImported = false;

		public FormLicense()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.buttonLicense = new System.Windows.Forms.Button();
			this.labelLicenseInfo = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.buttonSelect = new System.Windows.Forms.Button();
			this.listViewSelect = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.listViewVSSUsers = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.buttonDeselect = new System.Windows.Forms.Button();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(248, 312);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(72, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.buttonLicense);
			this.groupBox1.Controls.Add(this.labelLicenseInfo);
			this.groupBox1.Location = new System.Drawing.Point(16, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(384, 112);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Current License";
			// 
			// buttonLicense
			// 
			this.buttonLicense.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonLicense.Location = new System.Drawing.Point(144, 80);
			this.buttonLicense.Name = "buttonLicense";
			this.buttonLicense.Size = new System.Drawing.Size(96, 23);
			this.buttonLicense.TabIndex = 1;
			this.buttonLicense.Text = "Import License...";
			this.buttonLicense.Click += new System.EventHandler(this.buttonLicense_Click);
			// 
			// labelLicenseInfo
			// 
			this.labelLicenseInfo.Location = new System.Drawing.Point(16, 24);
			this.labelLicenseInfo.Name = "labelLicenseInfo";
			this.labelLicenseInfo.Size = new System.Drawing.Size(360, 56);
			this.labelLicenseInfo.TabIndex = 0;
			this.labelLicenseInfo.Text = "License information ...";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(328, 312);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(72, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.buttonDeselect);
			this.groupBox2.Controls.Add(this.buttonSelect);
			this.groupBox2.Controls.Add(this.listViewSelect);
			this.groupBox2.Controls.Add(this.listViewVSSUsers);
			this.groupBox2.Controls.Add(this.buttonAdd);
			this.groupBox2.Location = new System.Drawing.Point(16, 128);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(384, 176);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Visual SourceSafe";
			// 
			// buttonSelect
			// 
			this.buttonSelect.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonSelect.Location = new System.Drawing.Point(144, 80);
			this.buttonSelect.Name = "buttonSelect";
			this.buttonSelect.Size = new System.Drawing.Size(32, 23);
			this.buttonSelect.TabIndex = 1;
			this.buttonSelect.Text = "-->";
			this.buttonSelect.Click += new System.EventHandler(this.buttonSelect_Click);
			// 
			// listViewSelect
			// 
			this.listViewSelect.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							  this.columnHeader2});
			this.listViewSelect.FullRowSelect = true;
			this.listViewSelect.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewSelect.LabelWrap = false;
			this.listViewSelect.Location = new System.Drawing.Point(16, 24);
			this.listViewSelect.Name = "listViewSelect";
			this.listViewSelect.Size = new System.Drawing.Size(120, 136);
			this.listViewSelect.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewSelect.TabIndex = 0;
			this.listViewSelect.View = System.Windows.Forms.View.Details;
			this.listViewSelect.SelectedIndexChanged += new System.EventHandler(this.listViewSelect_SelectedIndexChanged);
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "VSS Users";
			this.columnHeader2.Width = 116;
			// 
			// listViewVSSUsers
			// 
			this.listViewVSSUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								this.columnHeader1});
			this.listViewVSSUsers.FullRowSelect = true;
			this.listViewVSSUsers.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewVSSUsers.LabelEdit = true;
			this.listViewVSSUsers.LabelWrap = false;
			this.listViewVSSUsers.Location = new System.Drawing.Point(184, 24);
			this.listViewVSSUsers.Name = "listViewVSSUsers";
			this.listViewVSSUsers.Size = new System.Drawing.Size(120, 136);
			this.listViewVSSUsers.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewVSSUsers.TabIndex = 2;
			this.listViewVSSUsers.View = System.Windows.Forms.View.Details;
			this.listViewVSSUsers.DoubleClick += new System.EventHandler(this.listViewVSSUsers_DoubleClick);
			this.listViewVSSUsers.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listViewVSSUsers_AfterLabelEdit);
			this.listViewVSSUsers.SelectedIndexChanged += new System.EventHandler(this.listViewVSSUsers_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Monitored Users";
			this.columnHeader1.Width = 116;
			// 
			// buttonDeselect
			// 
			this.buttonDeselect.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonDeselect.Location = new System.Drawing.Point(312, 96);
			this.buttonDeselect.Name = "buttonDeselect";
			this.buttonDeselect.Size = new System.Drawing.Size(64, 23);
			this.buttonDeselect.TabIndex = 4;
			this.buttonDeselect.Text = "Delete";
			this.buttonDeselect.Click += new System.EventHandler(this.buttonDeselect_Click);
			// 
			// buttonAdd
			// 
			this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonAdd.Location = new System.Drawing.Point(312, 64);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(64, 23);
			this.buttonAdd.TabIndex = 3;
			this.buttonAdd.Text = "New";
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// FormLicense
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(418, 351);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormLicense";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "License Information";
			this.Load += new System.EventHandler(this.FormLicense_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Write-only; setting it refills the monitored list at once, and it must be set before the
		/// form loads or LoadVSSUsers finds no databases and returns.
		/// </summary>
		public BRALATIA.Framework.Configuration.BralatiaConfig BralatiaConfig
		{
			set
			{				
				_bralatiaConfig = value;
				FillSeedData();
			}
		}

		public bool NewLicenseImported
		{
			get 
			{
				return _newLicenseImported;
			}
		}

		/// <summary>
		/// The button's DialogResult is OK, so the form closes after this handler; the config is
		/// marked Updated before Save.
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			if (_dataUpdated)
			{
				SaveData();
				_bralatiaConfig.Updated = true;
				_bralatiaConfig.Save();
			}
		}

		private void FormLicense_Load(object sender, System.EventArgs e)
		{
			// The manager must exist before UpdateUI, which reads its LicenseNumber.
			_licenseMgr = new BRALATIA.Framework.LicenseMgr(_licenseFile);
			_licenseMgr.HandleMagicToken(_baseDllFile);
			ShowLicenseInfo(_licenseMgr);			
			LoadVSSUsers();
			UpdateUI();
		}

		/// <summary>
		/// The parameter hides the field, so an import can display a newly read license before the
		/// field is switched to it. An expired evaluation replaces the label text rather than
		/// appending to it.
		/// </summary>
		private void ShowLicenseInfo(BRALATIA.Framework.LicenseMgr _licenseMgr)
		{			
			if (_licenseMgr.ValidLicense)
			{
				labelLicenseInfo.Text = "This copy of VSSAction is licensed to monitor up to " + _licenseMgr.LicenseNumber.ToString() + " VSS users.";
				if (_licenseMgr.EvalVersion)
				{
					if (_licenseMgr.DayLeft > 0)
					{
						labelLicenseInfo.Text += "\n\r\n\rThis is an evaluation version of Valretro VSSAction.";
						labelLicenseInfo.Text += "\n\rYour VSSAction evaluation license will expire in " + _licenseMgr.DayLeft.ToString() + " days.";
					}
					else
					{
						labelLicenseInfo.Text = "\n\r\n\rYour VSSAction evaluation license has expired. ";
					}
				}
			}
			else
			{
				labelLicenseInfo.Text = "The license file is missing or invalid, please import valid license.";
			}
		}

		private void buttonLicense_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog OpenFileDialog1 = new OpenFileDialog();
			OpenFileDialog1.Title = "VSSAction License File";
			OpenFileDialog1.CheckFileExists = true;
			OpenFileDialog1.Filter = "XML Files(*.xml)|*.xml";
			OpenFileDialog1.FilterIndex = 0;
			if (OpenFileDialog1.ShowDialog() == DialogResult.OK)
			{
				string NewLicenseFile = OpenFileDialog1.FileName.Trim();
				// A case-insensitive match stops the active file being chosen, since
				// UpdateLicenseFile moves it to the backup path before copying from the chosen
				// path.
				if (_licenseFile.ToLower().Equals(NewLicenseFile.ToLower()))
				{
					MessageBox.Show(this, "This file is in use, please select a diffent license file.", "VSSAction", MessageBoxButtons.OK, MessageBoxIcon.Warning);	
					return;
				}

				// The file on disk is replaced first; the new manager then validates the chosen
				// source file, and on failure the old manager stays in use and the backup is
				// restored.
				if (UpdateLicenseFile(NewLicenseFile))
				{
					BRALATIA.Framework.LicenseMgr NewLicense = new BRALATIA.Framework.LicenseMgr(NewLicenseFile);
					NewLicense.HandleMagicToken(_baseDllFile);
					if (NewLicense.ValidLicense)
					{
						MessageBox.Show(this, "New license file is imported successfully.", "VSSAction", MessageBoxButtons.OK, MessageBoxIcon.Information);	
						ShowLicenseInfo(NewLicense);
						_newLicenseImported = true;
						_licenseMgr = NewLicense;
						UpdateUI();
					}
					else
					{
						MessageBox.Show(this, "Invalid license file. Please contact Valretro Software to get valid license.", "VSSAction", MessageBoxButtons.OK, MessageBoxIcon.Warning);	
						RollBackLicenseFile();
					}
				}
			}
		}

		/// <summary>
		/// Clears the read-only flag on any old backup so it can be deleted, moves the current
		/// license to the backup path, then copies the new file in. Any exception shows a message
		/// and returns false, and steps already done stay done: if the copy fails after the move,
		/// no license file is left and the backup holds the previous one.
		/// </summary>
		private bool UpdateLicenseFile(string NewLicense)
		{
			string licenseFile = _licenseFile;
			string licenseFileBackup = _backupLicenseFile;
			try
			{
				if( File.Exists(licenseFileBackup))
				{
					File.SetAttributes(licenseFileBackup, FileAttributes.Normal);
					File.Delete(licenseFileBackup);
				}
					
				if (File.Exists(licenseFile))
				{
					File.Move(licenseFile, licenseFileBackup);
				}

				File.Copy(NewLicense, licenseFile);
				// Because the copy is marked read-only, the moved backup keeps that flag, which is
				// why both backup deletion and rollback clear attributes before deleting.
				File.SetAttributes(licenseFile, FileAttributes.ReadOnly);
			}
			catch (Exception)
			{
				MessageBox.Show("Failed to import new license file.", "VSSAction", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			return true;			
		}

		/// <summary>
		/// Deletes the current license file after clearing read-only, then copies the backup back
		/// and keeps the backup itself. With no backup, as after a first import, the copy throws,
		/// the message appears, and the license file is already gone.
		/// </summary>
		private void RollBackLicenseFile()
		{
			string licenseFileBackup = _backupLicenseFile;
			string licenseFile = _licenseFile;
			try
			{
				if (File.Exists(licenseFile))
				{
					File.SetAttributes(licenseFile, FileAttributes.Normal);
					File.Delete(licenseFile);
				}

				File.Copy(licenseFileBackup, licenseFile);
				File.SetAttributes(licenseFile, FileAttributes.ReadOnly);
			}
			catch (Exception)
			{
				MessageBox.Show("Failed to roll back license file.", "VSSAction", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}		
		}

		/// <summary>
		/// Add is enabled only while the monitored count is below the licensed count: with
		/// LicenseNumber 5 it turns off once 5 users are listed. Select and Delete follow the
		/// selection in their source list.
		/// </summary>
		private void UpdateUI()
		{
			buttonAdd.Enabled = false;
			if (_licenseMgr.LicenseNumber > listViewVSSUsers.Items.Count)
			{
				buttonAdd.Enabled = true;
			}

			buttonSelect.Enabled = false;
			if (listViewSelect.SelectedItems.Count > 0)
			{
				buttonSelect.Enabled = true;
			}

			buttonDeselect.Enabled = false;
			if (listViewVSSUsers.SelectedItems.Count > 0)
			{
				buttonDeselect.Enabled = true;
			}
		}

		private void FillSeedData()
		{
			// Clearing first keeps repeated assignments of BralatiaConfig from duplicating
			// entries.
			listViewVSSUsers.Items.Clear();
			if (_bralatiaConfig != null)
			{			
				for(int i=0; i < _bralatiaConfig.VssUsers.Length;i++)
				{			
					listViewVSSUsers.Items.Add(_bralatiaConfig.VssUsers[i].UserId);
				}
			}
		}

		/// <summary>
		/// Rebuilds the user array in the list's displayed order, which is sorted ascending,
		/// trimming each name; the result is always true.
		/// </summary>
		private bool SaveData()
		{			
			_bralatiaConfig.VssUsers = new BRALATIA.Framework.Configuration.VssUser[listViewVSSUsers.Items.Count];
			for (int i=0; i<listViewVSSUsers.Items.Count; i++)
			{											
				string vssUser = listViewVSSUsers.Items[i].Text;
				_bralatiaConfig.VssUsers[i] = new BRALATIA.Framework.Configuration.VssUser();
				_bralatiaConfig.VssUsers[i].UserId = vssUser.Trim();
			}
			
			return true;
		}

		/// <summary>
		/// For each database, a parser is created from its configured assembly, given the name and
		/// properties, and asked for its users. A null parser or a null user array skips that
		/// database. A user is added to the left list only if neither list already holds it
		/// case-insensitively, so a user reported by two databases, or one already monitored,
		/// appears at most once.
		/// </summary>
		private void LoadVSSUsers()
		{
			if (_bralatiaConfig == null || _bralatiaConfig.VssDatabases == null)
			{
				return;
			}
				
			for(int i=0; i < _bralatiaConfig.VssDatabases.Length;i++)
			{			
				// The process current directory is reset to the application folder before each
				// parser is created, so relative paths resolve from there.
				Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
				BRALATIA.Framework.Parsers.BaseParser parser = BRALATIA.Framework.Parsers.BaseParser.CreateInstance(_bralatiaConfig.VssDatabases[i].Assembly);

				if (parser != null)
				{
					parser.Name = _bralatiaConfig.VssDatabases[i].Name;
					parser.Properties = BRALATIA.Framework.Configuration.KeyPair.ToCollection(_bralatiaConfig.VssDatabases[i].Properties);
					string[] vssUsers= parser.GetVSSUsers();

					if (vssUsers != null)
					{
						for(int j=0; j < vssUsers.Length;j++)
						{	
							if (!DuplicateVssUser(listViewSelect, vssUsers[j]) && !DuplicateVssUser(listViewVSSUsers, vssUsers[j]))
							{
								listViewSelect.Items.Add(vssUsers[j]);								
							}
						}
					}
				}
			}
		}
		private void listViewVSSUsers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateUI();
		}

		private void listViewVSSUsers_DoubleClick(object sender, System.EventArgs e)
		{	
			// Editing is started only for a single selection.
			if (listViewVSSUsers.SelectedItems.Count == 1)
			{
				listViewVSSUsers.SelectedItems[0].BeginEdit();
			}			
		}

		/// <summary>
		/// Linear, case-insensitive scan: "Bob" and "bob" count as the same user.
		/// </summary>
		private bool DuplicateVssUser(ListView listView, string vssUser)
		{
			for (int i=0; i<listView.Items.Count; i++)
			{
				if (String.Compare(listView.Items[i].Text, vssUser, true) == 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A null label means the edit ended without a new value, so nothing changes. A blank name
		/// after trimming, or one already in the list, is refused and the old text kept. The item
		/// still holds its old text during this check, so renaming a user to itself with different
		/// case is refused too. The stored text is the label as typed; SaveData trims it later.
		/// </summary>
		private void listViewVSSUsers_AfterLabelEdit(object sender, System.Windows.Forms.LabelEditEventArgs e)
		{
			if (e.Label != null)
			{
				string label = e.Label.Trim();
				if (label.Equals(""))
				{
					MessageBox.Show(this, "VSS user name cannot be blank.", "VSSAction", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					e.CancelEdit = true;	
					UpdateUI();
					return;
				}

				if (DuplicateVssUser(listViewVSSUsers, label))
				{
					MessageBox.Show(this, "VSS user '" + label + "' already exists.", "VSSAction", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					e.CancelEdit = true;	
					UpdateUI();
					return;
				}

				_dataUpdated = true;
			}
		}

		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
			if (_licenseMgr.LicenseNumber > listViewVSSUsers.Items.Count)
			{
				// The default name uses the count before adding, e.g. "new2" when two users exist,
				// counting on past any name already in the list.
				int n = listViewVSSUsers.Items.Count;
				while (DuplicateVssUser(listViewVSSUsers, "new" + n.ToString())) n++;
				// Selecting the item and starting the edit lets the user rename it at once, and
				// AfterLabelEdit then checks the new name.
				ListViewItem newUser  = listViewVSSUsers.Items.Add("new" + n.ToString());				
				newUser.Selected = true;
				newUser.BeginEdit();
				_dataUpdated = true;
			}
		}	

		/// <summary>
		/// The first pass copies each selected user into the monitored list and blanks the source
		/// item's text to mark it. The second pass walks backwards and removes blank items so
		/// removals do not shift indexes not yet visited. At the limit the loop breaks and the
		/// unblanked items stay. For example, with a limit of 3, two users monitored and three
		/// selected, only the first is moved. A selected user already monitored is blanked and
		/// removed without being added.
		/// </summary>
		private void buttonSelect_Click(object sender, System.EventArgs e)
		{
			if (listViewSelect.SelectedItems.Count > 0)
			{
				for (int i=0; i < listViewSelect.SelectedItems.Count; i++) 
				{
					if (listViewVSSUsers.Items.Count >= _licenseMgr.LicenseNumber)
					{
						MessageBox.Show(this, "Maximum number of VSS users is reached for your license. \nPlease purchase more user licenses at www.valretro.com.", "VSSAction", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						break;
					}
					string vssUser = listViewSelect.SelectedItems[i].Text;
					if (!DuplicateVssUser(listViewVSSUsers, vssUser))
					{
						listViewVSSUsers.Items.Add(vssUser);	
						_dataUpdated = true;
					}
					listViewSelect.SelectedItems[i].Text = "";
				}	
				for (int i = listViewSelect.SelectedItems.Count -1; i >=0; i--) 
				{
					if (listViewSelect.SelectedItems[i].Text == "")
					{
						listViewSelect.Items.Remove(listViewSelect.SelectedItems[i]);	
					}
				}				
			}
		}

		/// <summary>
		/// Mirrors buttonSelect_Click in reverse with no count limit, so any number of monitored
		/// users can be returned to the available list.
		/// </summary>
		private void buttonDeselect_Click(object sender, System.EventArgs e)
		{
			if (listViewVSSUsers.SelectedItems.Count > 0)
			{
				for (int i=0; i < listViewVSSUsers.SelectedItems.Count; i++) 
				{
					string vssUser = listViewVSSUsers.SelectedItems[i].Text;
					if (!DuplicateVssUser(listViewSelect, vssUser))
					{
						listViewSelect.Items.Add(vssUser);	
						_dataUpdated = true;
					}
					listViewVSSUsers.SelectedItems[i].Text = "";
				}	
				for (int i = listViewVSSUsers.SelectedItems.Count -1; i >=0; i--) 
				{
					if (listViewVSSUsers.SelectedItems[i].Text == "")
					{
						listViewVSSUsers.Items.Remove(listViewVSSUsers.SelectedItems[i]);	
					}
				}				
			}
		}

		private void listViewSelect_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateUI();
		}
	}
}
