/*
 * A modal dialog collects a database name, a Srcsafe.ini path, a journal file path and a scan
 * interval in minutes. On load it fills the two combo boxes in parallel from
 * Utilities.AvailableVSS, and the two SelectedIndexChanged handlers keep them on the same index.
 * The browse buttons fill the path fields from file dialogs. OK checks the trimmed values and
 * keeps the dialog open when a check fails, and the caller reads and writes the settings through
 * the four string properties.
 */
using System;
using System.Drawing;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using BRALATIA.Framework;


namespace BRALATIA.LogParser
{
	/// <summary>
	/// Summary description for Properties.
	/// </summary>
	public class Properties : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelJournalPath;
		private System.Windows.Forms.TextBox textBoxVssJournalPath;
		private System.Windows.Forms.Button buttonBrowseJournalPath;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.NumericUpDown numericUpDownInterval;
		private System.Windows.Forms.Label labelVssName;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox comboBoxSrcIni;
		private System.Windows.Forms.Button buttonSrcIni;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Caption for every message box this dialog shows.
		/// </summary>
		private static string _title = "VSSAction";
		private System.Windows.Forms.ComboBox comboBoxName;
		private System.Windows.Forms.Label label1;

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
				if (components != null) 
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
			this.labelJournalPath = new System.Windows.Forms.Label();
			this.textBoxVssJournalPath = new System.Windows.Forms.TextBox();
			this.buttonBrowseJournalPath = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.numericUpDownInterval = new System.Windows.Forms.NumericUpDown();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelVssName = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.comboBoxSrcIni = new System.Windows.Forms.ComboBox();
			this.buttonSrcIni = new System.Windows.Forms.Button();
			this.comboBoxName = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownInterval)).BeginInit();
			this.SuspendLayout();
			// 
			// labelJournalPath
			// 
			this.labelJournalPath.Location = new System.Drawing.Point(16, 87);
			this.labelJournalPath.Name = "labelJournalPath";
			this.labelJournalPath.Size = new System.Drawing.Size(112, 16);
			this.labelJournalPath.TabIndex = 5;
			this.labelJournalPath.Text = "Journal File:";
			// 
			// textBoxVssJournalPath
			// 
			this.textBoxVssJournalPath.Location = new System.Drawing.Point(128, 83);
			this.textBoxVssJournalPath.Name = "textBoxVssJournalPath";
			this.textBoxVssJournalPath.Size = new System.Drawing.Size(280, 20);
			this.textBoxVssJournalPath.TabIndex = 6;
			this.textBoxVssJournalPath.Text = "";
			// 
			// buttonBrowseJournalPath
			// 
			this.buttonBrowseJournalPath.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonBrowseJournalPath.Location = new System.Drawing.Point(416, 80);
			this.buttonBrowseJournalPath.Name = "buttonBrowseJournalPath";
			this.buttonBrowseJournalPath.Size = new System.Drawing.Size(24, 23);
			this.buttonBrowseJournalPath.TabIndex = 7;
			this.buttonBrowseJournalPath.Text = "...";
			this.buttonBrowseJournalPath.Click += new System.EventHandler(this.buttonBrowseJournalPath_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 120);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(112, 16);
			this.label2.TabIndex = 10;
			this.label2.Text = "Event Scan Interval:";
			// 
			// numericUpDownInterval
			// 
			this.numericUpDownInterval.Location = new System.Drawing.Point(128, 120);
			this.numericUpDownInterval.Maximum = new System.Decimal(new int[] {
																				  60,
																				  0,
																				  0,
																				  0});
			this.numericUpDownInterval.Minimum = new System.Decimal(new int[] {
																				  1,
																				  0,
																				  0,
																				  0});
			this.numericUpDownInterval.Name = "numericUpDownInterval";
			this.numericUpDownInterval.Size = new System.Drawing.Size(72, 20);
			this.numericUpDownInterval.TabIndex = 11;
			this.numericUpDownInterval.Value = new System.Decimal(new int[] {
																				2,
																				0,
																				0,
																				0});
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(144, 160);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 12;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(264, 160);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 13;
			this.buttonCancel.Text = "Cancel";
			// 
			// labelVssName
			// 
			this.labelVssName.Location = new System.Drawing.Point(16, 20);
			this.labelVssName.Name = "labelVssName";
			this.labelVssName.Size = new System.Drawing.Size(112, 16);
			this.labelVssName.TabIndex = 0;
			this.labelVssName.Text = "Name:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 53);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(112, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "Srcsafe.ini File:";
			// 
			// comboBoxSrcIni
			// 
			this.comboBoxSrcIni.Location = new System.Drawing.Point(128, 48);
			this.comboBoxSrcIni.Name = "comboBoxSrcIni";
			this.comboBoxSrcIni.Size = new System.Drawing.Size(280, 21);
			this.comboBoxSrcIni.TabIndex = 2;
			this.comboBoxSrcIni.SelectedIndexChanged += new System.EventHandler(this.comboBoxSrcIni_SelectedIndexChanged);
			// 
			// buttonSrcIni
			// 
			this.buttonSrcIni.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonSrcIni.Location = new System.Drawing.Point(416, 46);
			this.buttonSrcIni.Name = "buttonSrcIni";
			this.buttonSrcIni.Size = new System.Drawing.Size(24, 23);
			this.buttonSrcIni.TabIndex = 3;
			this.buttonSrcIni.Text = "...";
			this.buttonSrcIni.Click += new System.EventHandler(this.buttonSrcIni_Click);
			// 
			// comboBoxName
			// 
			this.comboBoxName.Location = new System.Drawing.Point(128, 16);
			this.comboBoxName.Name = "comboBoxName";
			this.comboBoxName.Size = new System.Drawing.Size(280, 21);
			this.comboBoxName.TabIndex = 14;
			this.comboBoxName.SelectedIndexChanged += new System.EventHandler(this.comboBoxName_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(208, 120);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(112, 16);
			this.label1.TabIndex = 15;
			this.label1.Text = "(minutes)";
			// 
			// Properties
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(450, 198);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBoxName);
			this.Controls.Add(this.buttonSrcIni);
			this.Controls.Add(this.comboBoxSrcIni);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.textBoxVssJournalPath);
			this.Controls.Add(this.labelVssName);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.numericUpDownInterval);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.buttonBrowseJournalPath);
			this.Controls.Add(this.labelJournalPath);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Properties";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "VSS Database Properties";
			this.Load += new System.EventHandler(this.Properties_Load);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownInterval)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void buttonBrowseJournalPath_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Title = "VSS Journal File";
			ofd.FileName = textBoxVssJournalPath.Text;
			ofd.CheckFileExists = true;
			ofd.Filter = "Journal Files(*.*)|*.*";
			ofd.FilterIndex = 0;
			// Any exception while showing the dialog clears the field and asks for a valid file.
			try
			{
				if( DialogResult.OK == ofd.ShowDialog(this) )
				{
					this.textBoxVssJournalPath.Text = ofd.FileName;
				}
			}
			catch 
			{
				this.textBoxVssJournalPath.Text = "";
				MessageBox.Show("Invalid file, please input valid VSS Journal File", _title, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void buttonSrcIni_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Title = "Srcsafe.ini File";
			// The current text is given to the dialog as its starting file only when that file
			// exists.
			if( File.Exists(comboBoxSrcIni.Text) )
			{
				ofd.FileName = comboBoxSrcIni.Text;
			}
			ofd.CheckFileExists = true;
			ofd.CheckPathExists = true;
			ofd.DefaultExt = "ini";
			ofd.Filter = "Srcsafe Files(*.ini)|*.ini";
			ofd.FilterIndex = 0;
			try
			{
				if( DialogResult.OK == ofd.ShowDialog(this) )
				{
					this.comboBoxSrcIni.Text = ofd.FileName;
				}
			}
			catch 
			{
				this.comboBoxSrcIni.Text = "";
				MessageBox.Show("Invalid file, please input valid SrcSafe.ini path", _title, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void Properties_Load(object sender, System.EventArgs e)
		{
			NameValueCollection availableVSS = Utilities.AvailableVSS();
			this.comboBoxName.Items.Clear();
			this.comboBoxSrcIni.Items.Clear();
			// Index i means the same database in both boxes, with the key in comboBoxName and its
			// ini path in comboBoxSrcIni, and the two sync handlers depend on this.
			for(int i = 0; i < availableVSS.Count; i++ )
			{
				comboBoxName.Items.Add( availableVSS.GetKey(i) );
				comboBoxSrcIni.Items.Add( availableVSS.Get(i) );
			}
		}


		/// <summary>
		/// name ComboBox SelectedIndexChanged
		/// </summary>
		private void comboBoxName_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Setting the other box's index raises its handler, which sets this index back to the
			// value it already has, so no further event is raised and the two handlers stop
			// calling each other.
			this.comboBoxSrcIni.SelectedIndex = this.comboBoxName.SelectedIndex;
		}
		/// <summary>
		/// name srcini SelectedIndexChanged
		/// </summary>
		private void comboBoxSrcIni_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.comboBoxName.SelectedIndex = this.comboBoxSrcIni.SelectedIndex;
		}


		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			string error="";
			// Only the first failing check is reported, and an empty Srcsafe.ini path is allowed
			// because it is only checked when given.
			if(VssName.Equals(""))
				error = "VSS database name can not be empty.";
			else if(JournalPath.Equals(""))
				error = "Journal path can not be empty.";
			else if(!File.Exists(JournalPath))
				error = "Journal path does not exist.";
			else if(!SrciniFile.Equals("") && !File.Exists(SrciniFile))
				error = "Srcsafe.ini file does not exist.";
			if(!error.Equals(""))
			{
				MessageBox.Show(this, error, _title, MessageBoxButtons.OK, MessageBoxIcon.Information);
				// buttonOK carries DialogResult.OK, so resetting to None keeps the form open for
				// correction.
				DialogResult = DialogResult.None;
			}
		}


		public string VssName
		{
			get{
				// Trimmed, so a name of only spaces fails the empty check in buttonOK_Click.
				return comboBoxName.Text.Trim();
			}
			set{
				this.comboBoxName.Text = value;
			}
		}
		public string SrciniFile
		{
			get{
				return comboBoxSrcIni.Text.Trim();
			}
			set{
				this.comboBoxSrcIni.Text = value;
			}
		}
		public string JournalPath
		{
			get{
				return textBoxVssJournalPath.Text.Trim();
			}
			set{
				textBoxVssJournalPath.Text = value;
			}
		}
		public string Interval
		{
			get{
				return ((int)numericUpDownInterval.Value).ToString();
			}
			set{
				try
				{
					// The value is clamped to the control's range of 1 to 60 before it is
					// assigned, for example "90" becomes 60 and "0" becomes 1.
					int interval = int.Parse(value);
					if(interval > 60)
						interval = 60;
					if(interval < 1)
						interval = 1;
					numericUpDownInterval.Value = interval;
				}
				catch(Exception)
				{
					// Null or non-numeric input lands here and falls back to 5 minutes.
					numericUpDownInterval.Value = 5;
				}
			}
		}
	}
	
}
