/*
 * Keeps version-control history entries and a per-database parser journal in an in-memory DataSet
 * with two tables, Entry (8 columns) and Journal (3 columns), saved as an .xml data file plus an
 * .xsd schema named after the store in a configured directory. Connect must run first: it builds
 * the file paths and either loads both files or creates empty tables. CacheData appends entries
 * and updates or inserts a journal row in memory, and only Update writes them to disk. QueryData
 * scans Entry backward and filters rows by a policy's time window and its queries. The Properties
 * dialog edits the name and directory, and on change existing files are copied to the new place.
 */
using System;
using System.Data;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BRALATIA.Framework;
using BRALATIA.Framework.DataStore;
using BRALATIA.Framework.Configuration;


namespace BRALATIA.DataStore
{
	public class XMLDataStore : BaseDataStore
	{
		/// <summary>
		/// Full path of the data file, set only by _InitStore as directory + name + ".xml"; Update
		/// writes here.
		/// </summary>
		private string       m_xmlFileName;
		/// <summary>
		/// Matching schema path (directory + name + ".xsd"), written before the data file by
		/// Update.
		/// </summary>
		private string       m_xmlSchema;
		/// <summary>
		/// Holds both tables; it is null until Connect succeeds, and every other data method
		/// assumes it exists.
		/// </summary>
		private DataSet		 m_ds;
		private DataTable    m_dtEntry;
		private DataTable    m_dtJournal;

		public XMLDataStore()
		{
			_description = "This datastore will save data in XML file.";
			_properties = null;
		}
		public override bool Connect()
		{
			BRALATIADebugLog.Log("XmlDataStore Connect");
			// Fails when the name or directory is missing, the directory can't be created, the
			// files can't be read, or the loaded tables have the wrong column counts.
			if(!_InitStore())
				return false;
			return true;
		}
		public override bool Update()
		{
			BRALATIADebugLog.Log("XmlDataStore Update");

			try{
				// Both files are overwritten whole from the in-memory DataSet; any exception is
				// logged and reported as false.
				using(StreamWriter sr = new StreamWriter(m_xmlSchema))
					m_ds.WriteXmlSchema(sr);

				using(StreamWriter sw = new StreamWriter(m_xmlFileName))
					m_ds.WriteXml(sw);
			}catch(Exception e){
				BRALATIAEventLog.WriteEntry("Failed to save data to XmlDatastore: " + _name + ". " + e.Message, System.Diagnostics.EventLogEntryType.Error);
				return false;//means error occured
			}
			return true;
		}
		public override void DisConnect()
		{
			// Nothing is saved here; cached rows reach disk only through Update.
			BRALATIADebugLog.Log("XmlDataStore Disconnect");
		}
		public override bool ConfigProperties(object owner)
		{
			Properties propForm = new Properties();
			propForm.DataStoreName = _name;
			propForm.DataFilePath = _properties.Get(XmlDataStoreProperties.XmlFilePath);

			string oldName = propForm.DataStoreName; 	//0331
			string oldPath = propForm.DataFilePath; 	//0401

			// An empty stored path only pre-fills the dialog with the application directory;
			// oldPath keeps the empty string, so a later change compares against "".
			if(propForm.DataFilePath == "")
				propForm.DataFilePath = AppDomain.CurrentDomain.BaseDirectory;

			// Cancel leaves the name and properties untouched; owner must be an IWin32Window or
			// the cast throws.
			if(propForm.ShowDialog((IWin32Window)owner) !=  System.Windows.Forms.DialogResult.OK)
			{
				propForm.Dispose();
				return false;
			}
			_name = propForm.DataStoreName;
			// Clearing first leaves the file path as the only property.
			_properties.Clear();
			_properties.Add(XmlDataStoreProperties.XmlFilePath, propForm.DataFilePath);

			// Files are copied, not moved, and existing targets are overwritten. Example: renaming
			// "A" to "B" in C:\d copies C:\d\A.xml to C:\d\B.xml, then A.xsd to B.xsd only if the
			// .xml existed. m_xmlFileName still points to the old file until Connect runs again.
			if(oldName != propForm.DataStoreName ||  oldPath!= propForm.DataFilePath) //0401
			{
				//move the files to a new place
				string srcFileName = Path.Combine(oldPath, oldName + ".xml");
				string desFileName = Path.Combine(propForm.DataFilePath, propForm.DataStoreName + ".xml");

				if(File.Exists(srcFileName))
				{
					File.Copy(srcFileName, desFileName, true);

					//change the name for xml schema, it is a little hard code 
					srcFileName = Path.Combine(oldPath, oldName + ".xsd");
					desFileName = Path.Combine(propForm.DataFilePath, propForm.DataStoreName + ".xsd");
					if(File.Exists(srcFileName))
						File.Copy(srcFileName, desFileName, true);
				}
			}
			propForm.Dispose();
			return true;
		}
		public override string Validate() 
		{
			// Same three checks in the same order as the dialog's OK handler; only the first
			// failure is reported, and an empty string means valid.
			string error = "";
			string filePath = _properties.Get(XmlDataStoreProperties.XmlFilePath);

			if(_name.Equals("")) {
				error = "Datastore name can not be empty.";
			}
			else if(filePath.Equals("")) {
				error = "Datastore file path can not be empty.";
			}
			else if(!Directory.Exists(filePath)) {
				error = "Datastore file path does not exist.";
			}
			return error;
		}
		public override void CacheData(Entry[] entryData, ParserInfo info)
		{
			// Entries are appended as new rows without any duplicate check, and the journal row
			// for info.Name is updated or added; nothing is written until Update.
			_FillDataTableEntryInfo(m_dtEntry, entryData);
			_FillDataTableJournalInfo(m_dtJournal, info);
		}
		public override Entry[] QueryData(Policy PolicyInfo)
		{
			BRALATIADebugLog.Log("XmlDataStore QueryData");
			// Returns null when StartTime is after EndTime; otherwise it returns an array,
			// possibly empty.
			return _FilterEntryTable(PolicyInfo);
		}
		public override ParserInfo GetParserInfo(string VssName)
		{
			ParserInfo info = new ParserInfo();

			// Linear, case-sensitive match on VssName; with no match the caller gets a ParserInfo
			// holding only its defaults.
			foreach(DataRow dr in m_dtJournal.Rows) {
				if((string)dr["VssName"] == VssName) {
					info.Name = VssName;
					Console.WriteLine(dr["FileLength"]);
					Console.WriteLine(dr["ModificationTime"]);
					// These casts need Int64 and DateTime columns, which the tables built here
					// have, and loaded tables have when their schema was read first.
					info.RawDataLength = (long)dr["FileLength"];
					info.UpdateTime = (DateTime)dr["ModificationTime"];
					break;
				}
			}

			return info;
		}

		private bool _IsWantedDataRow(DataRow dr,
			Policy policy,
			System.Text.RegularExpressions.Regex[] exps)
		{

			 // The date window includes both ends; after that a row is wanted if any single query
			 // accepts it, with exps indexed in parallel to Queries.
			 DateTime d = (DateTime)dr["Date"];
			if(d < policy.StartTime || d > policy.EndTime)
				return false;

			//go through the queries of policy
			for(int i = 0; //process every query
				i < policy.Queries.Length; 
				i++)
			{				
				if(_IsWantedDataRowForQuery(
					dr,
					policy.Queries[i],
					exps[i])) 
					return true;
			}		

			return false;
		}
		private bool _IsWantedDataRowForQuery(DataRow dr,
			Policy.Query q,
			Regex exp)
		{

			// Database, path and action are compared lowercased, so case never matters here.
			string path = ((string)dr["Path"]).ToLower();
			string action = ((string)dr["Action"]).ToLower();
			string vssName = ((string)dr["VssName"]).ToLower();

			if(vssName != q.VssDatabase.ToLower()) 
				return false;
			int actionNumber = _GetActionNumber(action);

			// Event is a bitmask: the row passes if its action number shares at least one bit with
			// it.
			if((actionNumber &  q.Event) == 0)
				return false;

			// An exact project match wins; otherwise the regex accepts paths below the project.
			if(path == q.Project.ToLower()) 
				return true;

			//check match with regular expression
			return exp.IsMatch(path);
		}
		private int _GetActionNumber(string action)
		{
			return VssActionString.StringToAction(action);
		}

	    private Entry[] _FilterEntryTable(Policy PolicyInfo) 
		{
	        
			ArrayList a = new ArrayList();

			// A reversed window gives null rather than an empty array.
			if(PolicyInfo.StartTime > PolicyInfo.EndTime)
				return null;

			//first , prepare the regular expression for each policy's query
			System.Text.RegularExpressions.Regex[] exps = 
				new Regex[PolicyInfo.Queries.Length];

			for(int i = 0;
				i < PolicyInfo.Queries.Length;
				i++) 
			{
				// The pattern is BaseDataStore's: for project "$/Proj" it is "^\$/Proj/", so
				// "$/Proj/sub" matches and "$/Project" does not.
				exps[i] = new Regex(__BuildRegularExpressString(PolicyInfo.Queries[i]), RegexOptions.IgnoreCase);
			}


			// Scanning from the last row assumes rows are stored in ascending date order, so
			// matches come out newest first and the loop stops at the first row older than
			// StartTime.
			for (int i = m_dtEntry.Rows.Count - 1; i >= 0; i--)
			{
				DataRow dr = m_dtEntry.Rows[i]; //Get a entry data
			
				//check date
				DateTime d = (DateTime)dr["Date"];

				//as all the data in the table are sorted by date
				//if we encounter a item with date less than abject date
				//The search should be terminated to avoid unnecessary process of the rest of item.
				if( d < PolicyInfo.StartTime)
					break;

				//test whether this item meets all the requirement of policy
				if(_IsWantedDataRow(dr, PolicyInfo, exps) == true) 
				{
					Entry e = _DataRowToEntry(dr);
					a.Add(e);
				}
			}


			// Typed conversion; an empty list yields a zero-length Entry array.
			return (Entry[])a.ToArray(typeof(Entry));
		}

	    private Entry _DataRowToEntry(DataRow dr) 
		{
	        Entry e = new Entry();
			// Each column is cast directly, so a DBNull value in any field throws
			// InvalidCastException.
			e.Action = (string)dr["Action"];
			e.Comment = (string)dr["Comment"];
	        e.Path = (string)dr["Path"];
	        e.User = (string)dr["User"];
            e.Version = (int)dr["Version"];
            e.VssName = (string)dr["VssName"];
            e.Date = (DateTime)dr["Date"];
            e.VssDateTime = (string)dr["VssDateTime"];
            return e;
	    }

		private bool _InitStore()
		{
			try
			{

				//verify the parameter
			        if(_name == null || _name == "") 
						return false;		

					string strDirPath = _properties.Get(XmlDataStoreProperties.XmlFilePath);
					if(strDirPath == null) 
						return false;		

					//check directory
					if(!Directory.Exists(strDirPath)) {
						// A directory that can't be created fails the connect without logging.
						try{
							Directory.CreateDirectory(strDirPath);
						}
						catch {
							return false;
						}
					}

				//create the file name
				m_xmlFileName = Path.Combine(strDirPath, _name + ".xml");
				m_xmlSchema = Path.Combine(strDirPath, _name + ".xsd");

                m_ds = new DataSet(_name);
                

				//If the file already exists read it and set the datatable by file 
				//else set the datatable by the specifications below given
				string filePath = m_xmlFileName;
				// Both files must exist to load; if either is missing, fresh empty tables are
				// built and the next Update overwrites whatever file is there.
				if(File.Exists(filePath) && File.Exists(m_xmlSchema))
				{
					//Two sentences are important to perform fast serializing and
					//ensure the relation of the columns
					using(StreamReader srReadSchema = new StreamReader(m_xmlSchema))
						m_ds.ReadXmlSchema(srReadSchema);

					using(StreamReader srRead = new StreamReader(m_xmlFileName))
						m_ds.ReadXml(srRead);

					m_dtEntry = m_ds.Tables["Entry"];
					m_dtJournal=m_ds.Tables["Journal"];
				}
				else
				{
					m_dtEntry = _PrepareDataTable_Entry("Entry");
					m_ds.Tables.Add(m_dtEntry);

					m_dtJournal = _PrepareDataTable_Journal("Journal");
					m_ds.Tables.Add(m_dtJournal);
				}

				// Rejects loaded tables whose shape differs from the one built here; a missing
				// table leaves a null reference whose exception is logged below and returns false.
				if(m_dtEntry.Columns.Count != 8 || m_dtJournal.Columns.Count != 3)
				{
					return false;
				}
			}
			catch(Exception e)
			{

				BRALATIAEventLog.WriteEntry(e.Message, System.Diagnostics.EventLogEntryType.Error);
				return false;
			}
			return true;
		}

		private DataTable _PrepareDataTable_Entry(string name) {
			DataTable dt = new DataTable(name);     
			_AddColumnsToTable_Entry(dt);
			return dt;
		}

		private DataTable _PrepareDataTable_Journal(string name) {
			DataTable dt = new DataTable(name);     
			_AddColumnsToTable_Journal(dt);
			return dt;
		}

		private void _AddColumnsToTable_Journal(DataTable dt) {

			DataColumn dc;

			dc = new DataColumn();
			// Column types must match the casts in GetParserInfo: String name, DateTime time,
			// Int64 length.
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "VssName";
			dt.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.DateTime");
			dc.ColumnName = "ModificationTime";
			dt.Columns.Add(dc);
			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.Int64");
			dc.ColumnName = "FileLength";
			dt.Columns.Add(dc);
		}

        private void _AddColumnsToTable_Entry(DataTable dt) {
     
	        DataColumn dc;

	        // Names and types must match _DataRowToEntry's casts, and the count of 8 is checked in
	        // _InitStore.
	        dc = new DataColumn();
	        dc.DataType = System.Type.GetType("System.String");
	        dc.ColumnName = "Path";
	        dt.Columns.Add(dc);

	        dc = new DataColumn();
	        dc.DataType = System.Type.GetType("System.Int32");
	        dc.ColumnName = "Version";
	        dt.Columns.Add(dc);

	        dc = new DataColumn();
	        dc.DataType = System.Type.GetType("System.DateTime");
	        dc.ColumnName = "Date";
	        dt.Columns.Add(dc);

	        dc = new DataColumn();
	        dc.DataType = System.Type.GetType("System.String");
	        dc.ColumnName = "User";
	        dt.Columns.Add(dc);

	        dc = new DataColumn();
	        dc.DataType = System.Type.GetType("System.String");
	        dc.ColumnName = "Action";
	        dt.Columns.Add(dc);

	        dc = new DataColumn();
	        dc.DataType = System.Type.GetType("System.String");
	        dc.ColumnName = "Comment";
	        dt.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "VssName";
			dt.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "VssDateTime";
			dt.Columns.Add(dc);
	    }
    

	    /// **********Cache Data Function**********
	    private void _FillDataTableEntryInfo(DataTable dt, Entry[] entryData) {
		// One new row per entry, in array order; that order is what the backward scan in
		// _FilterEntryTable relies on.
		for(int i = 0; i < entryData.Length; i++) {
	                //两个表都是在已知名称和类型的前提下添加的，该步骤只要确定行对应值的类型即可
	                DataRow dr;
	                dr = dt.NewRow();
	                dr["Path"] = entryData[i].Path;
	                dr["Version"] = entryData[i].Version;
	                dr["Date"] = entryData[i].Date;
					dr["User"] = entryData[i].User;
					dr["Action"] = entryData[i].Action;
	                dr["Comment"] = entryData[i].Comment;
	                dr["VssName"] = entryData[i].VssName;
					dr["VssDateTime"] = entryData[i].VssDateTime;
	                dt.Rows.Add(dr);
	        }
	    }
	    private void _FillDataTableJournalInfo(DataTable dt, ParserInfo infoData) {
		//find the item in the table
		    bool isExist = false;

		    // Upsert keyed by exact VssName; only the first matching row is updated.
		    foreach(DataRow dr in dt.Rows) {
			    if((string)dr["VssName"] == infoData.Name) {
				    dr["ModificationTime"] = infoData.UpdateTime;
				    dr["FileLength"] = infoData.RawDataLength;
				    isExist = true;
				    break;
			    }
		    }

		    //otherwise add new  one
		    if(!isExist) {
			DataRow dr;
			dr = dt.NewRow();
			dr["VssName"] = infoData.Name;
			dr["ModificationTime"] = infoData.UpdateTime;
			dr["FileLength"] = infoData.RawDataLength;
			dt.Rows.Add(dr);
		    }
	    }
	}

	//here is the dialog used to set properties for DataStore
	public class Properties : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button buttonBrowseDataFile;
		private System.Windows.Forms.TextBox textBoxDataFileName;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Properties()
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
				if( components != null )
					components.Dispose();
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
			this.textBoxDataFileName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonBrowseDataFile = new System.Windows.Forms.Button();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// textBoxDataFileName
			// 
			this.textBoxDataFileName.Location = new System.Drawing.Point(120, 51);
			this.textBoxDataFileName.Name = "textBoxDataFileName";
			this.textBoxDataFileName.Size = new System.Drawing.Size(256, 20);
			this.textBoxDataFileName.TabIndex = 3;
			this.textBoxDataFileName.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 55);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(112, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Datastore File Path:";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(240, 88);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 9;
			this.buttonCancel.Text = "Cancel";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(120, 88);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 8;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonBrowseDataFile
			// 
			this.buttonBrowseDataFile.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonBrowseDataFile.Location = new System.Drawing.Point(384, 48);
			this.buttonBrowseDataFile.Name = "buttonBrowseDataFile";
			this.buttonBrowseDataFile.Size = new System.Drawing.Size(24, 23);
			this.buttonBrowseDataFile.TabIndex = 4;
			this.buttonBrowseDataFile.Text = "...";
			this.buttonBrowseDataFile.Click += new System.EventHandler(this.buttonBrowseDataFile_Click);
			// 
			// textBoxName
			// 
			this.textBoxName.Location = new System.Drawing.Point(120, 16);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(256, 20);
			this.textBoxName.TabIndex = 1;
			this.textBoxName.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 20);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(104, 16);
			this.label3.TabIndex = 0;
			this.label3.Text = "Name:";
			// 
			// Properties
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(424, 127);
			this.Controls.Add(this.textBoxDataFileName);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonBrowseDataFile);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Properties";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Datastore Properties";
			this.ResumeLayout(false);

		}
		#endregion

		#region Member Function
		/// <summary>
		/// Caption for the validation message boxes.
		/// </summary>
		static private string _title = "VSSAction";

		public string DataStoreName
		{
			get {
				return this.textBoxName.Text.Trim();}
			// A blank or whitespace-only name is replaced by a default, and the getter trims
			// whatever is typed.
			set {
				this.textBoxName.Text = value;
				if(this.textBoxName.Text.Trim() == "" )
					this.textBoxName.Text = "XmlDatastore";
			}
		}
		public string DataFilePath
		{
			get {return this.textBoxDataFileName.Text.Trim();}
			set {this.textBoxDataFileName.Text = value;}
		}

		#endregion

		#region Event Handler
		private void buttonBrowseDataFile_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			dialog.ShowNewFolderButton = true;
			// Starts at the typed path; a chosen folder replaces the text, and cancelling leaves
			// it unchanged.
			dialog.SelectedPath = this.textBoxDataFileName.Text;
			dialog.Description = "Select Datastore File Path";
			if(System.Windows.Forms.DialogResult.OK == dialog.ShowDialog(this))
				this.textBoxDataFileName.Text = dialog.SelectedPath;
			dialog.Dispose();
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			string str = "";

			if(DataStoreName.Equals("")) {
				str = "Datastore name can not be empty.";
			}
			else if (DataFilePath.Equals("")) {
				str = "Datastore file path can not be empty.";
			}
			else if (!Directory.Exists(DataFilePath)) {
				str = "Datastore file path does not exist.";
			}

			if(!str.Equals("")) {				
				MessageBox.Show(this, str, _title, MessageBoxButtons.OK, MessageBoxIcon.Information);
				// OK carries DialogResult.OK and would close the form; resetting it to None on a
				// failed check keeps the dialog open.
				this.DialogResult = DialogResult.None;
			}
		}
		#endregion

	}
}
