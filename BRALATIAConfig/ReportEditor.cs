/*
 * Edits one Report in a modal dialog. The caller first assigns BralatiaConfig, which fills the
 * service and format lists and the recipient checklist. It then assigns Report, which selects and
 * checks the matching entries. On OK, the handler checks the name, writes every field back into
 * that same Report object and closes with DialogResult.OK. Cancel only closes, so the report is
 * not touched.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using BRALATIA.Framework.Configuration;

namespace BRALATIAConfig
{
	/// <summary>
	/// Dialog for editing a report: its name, service, message format, schedule and recipients.
	/// </summary>
	public class ReportEditor : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.ComboBox comboBoxService;
		private System.Windows.Forms.ComboBox comboBoxFormat;
		private System.Windows.Forms.ComboBox comboBoxFrequency;
		private System.Windows.Forms.ComboBox comboBoxDay;
		private System.Windows.Forms.DateTimePicker dateTimePickerTime;
		private System.Windows.Forms.ListView listViewRecipients;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private static string _title = "VSSAction";
		private BralatiaConfig _bralatiaConfig = null;
		private Report _report = null;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ReportEditor()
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
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.comboBoxService = new System.Windows.Forms.ComboBox();
			this.comboBoxFormat = new System.Windows.Forms.ComboBox();
			this.comboBoxFrequency = new System.Windows.Forms.ComboBox();
			this.comboBoxDay = new System.Windows.Forms.ComboBox();
			this.dateTimePickerTime = new System.Windows.Forms.DateTimePicker();
			this.listViewRecipients = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Name:";
			// 
			// textBoxName
			// 
			this.textBoxName.Location = new System.Drawing.Point(120, 16);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(240, 20);
			this.textBoxName.TabIndex = 1;
			this.textBoxName.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 52);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(96, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Service:";
			// 
			// comboBoxService
			// 
			this.comboBoxService.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxService.Location = new System.Drawing.Point(120, 48);
			this.comboBoxService.Name = "comboBoxService";
			this.comboBoxService.Size = new System.Drawing.Size(240, 21);
			this.comboBoxService.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 84);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(96, 16);
			this.label3.TabIndex = 4;
			this.label3.Text = "Message Format:";
			// 
			// comboBoxFormat
			// 
			this.comboBoxFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxFormat.Location = new System.Drawing.Point(120, 80);
			this.comboBoxFormat.Name = "comboBoxFormat";
			this.comboBoxFormat.Size = new System.Drawing.Size(240, 21);
			this.comboBoxFormat.TabIndex = 5;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 116);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(96, 16);
			this.label4.TabIndex = 6;
			this.label4.Text = "Frequency:";
			// 
			// comboBoxFrequency
			// 
			this.comboBoxFrequency.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxFrequency.Items.AddRange(new object[] {
																   "Real Time",
																   "Daily",
																   "Weekly"});
			this.comboBoxFrequency.Location = new System.Drawing.Point(120, 112);
			this.comboBoxFrequency.Name = "comboBoxFrequency";
			this.comboBoxFrequency.Size = new System.Drawing.Size(240, 21);
			this.comboBoxFrequency.TabIndex = 7;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 148);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(96, 16);
			this.label5.TabIndex = 8;
			this.label5.Text = "Day:";
			// 
			// comboBoxDay
			// 
			this.comboBoxDay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxDay.Items.AddRange(new object[] {
															 "Sunday",
															 "Monday",
															 "Tuesday",
															 "Wednesday",
															 "Thursday",
															 "Friday",
															 "Saturday"});
			this.comboBoxDay.Location = new System.Drawing.Point(120, 144);
			this.comboBoxDay.Name = "comboBoxDay";
			this.comboBoxDay.Size = new System.Drawing.Size(120, 21);
			this.comboBoxDay.TabIndex = 9;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(16, 180);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(96, 16);
			this.label6.TabIndex = 10;
			this.label6.Text = "Time:";
			// 
			// dateTimePickerTime
			// 
			this.dateTimePickerTime.CustomFormat = "HH:mm";
			this.dateTimePickerTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dateTimePickerTime.Location = new System.Drawing.Point(120, 176);
			this.dateTimePickerTime.Name = "dateTimePickerTime";
			this.dateTimePickerTime.ShowUpDown = true;
			this.dateTimePickerTime.Size = new System.Drawing.Size(120, 20);
			this.dateTimePickerTime.TabIndex = 11;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(16, 212);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(96, 16);
			this.label7.TabIndex = 12;
			this.label7.Text = "Recipients:";
			// 
			// listViewRecipients
			// 
			this.listViewRecipients.CheckBoxes = true;
			this.listViewRecipients.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								 this.columnHeader1,
																								 this.columnHeader2});
			this.listViewRecipients.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewRecipients.Location = new System.Drawing.Point(120, 208);
			this.listViewRecipients.Name = "listViewRecipients";
			this.listViewRecipients.Size = new System.Drawing.Size(240, 112);
			this.listViewRecipients.TabIndex = 13;
			this.listViewRecipients.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 110;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "E-mail";
			this.columnHeader2.Width = 110;
			// 
			// buttonOK
			// 
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(120, 336);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 14;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(240, 336);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 15;
			this.buttonCancel.Text = "Cancel";
			// 
			// ReportEditor
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(378, 375);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboBoxService);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.comboBoxFormat);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.comboBoxFrequency);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.comboBoxDay);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.dateTimePickerTime);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.listViewRecipients);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ReportEditor";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Report Properties";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Offers the services, message formats and recipients of this configuration. Assign it
		/// before Report.
		/// </summary>
		public BralatiaConfig BralatiaConfig
		{
			set
			{
				_bralatiaConfig = value;
				// Clearing first lets the configuration be assigned again without duplicating
				// entries.
				comboBoxService.Items.Clear();
				comboBoxService.Items.AddRange(_bralatiaConfig.GetServices());
				comboBoxFormat.Items.Clear();
				comboBoxFormat.Items.AddRange(_bralatiaConfig.GetFormats());
				listViewRecipients.Items.Clear();
				for(int i = 0; i < _bralatiaConfig.Users.Length; i++)
				{
					User user = _bralatiaConfig.Users[i];
					ListViewItem item = listViewRecipients.Items.Add(user.LastName + ", " + user.FirstName);
					item.SubItems.Add(user.Email);
					// The tag keeps the user's id, which the Report setter matches against the
					// report's recipient ids and the OK handler writes back.
					item.Tag = user.ID;
				}
			}
		}

		/// <summary>
		/// The report to edit. OK writes the fields back into it; Cancel leaves it unchanged.
		/// </summary>
		public Report Report
		{
			set
			{
				_report = value;
				textBoxName.Text = _report.Name;
				comboBoxService.SelectedItem = _report.ActiveService;
				comboBoxFormat.SelectedItem = _report.MessageFormat;
				// The list index is one less than the frequency's numeric value: value 1 selects
				// index 0, Real Time, and value 3 selects index 2, Weekly.
				comboBoxFrequency.SelectedIndex = (int)_report.Frequency - 1;
				comboBoxDay.SelectedIndex = _report.Day;
				// Time holds seconds after midnight, so 34200 shows as 09:30 today.
				dateTimePickerTime.Value = DateTime.Today.AddSeconds(_report.Time);
				int[] ids = _report.GetRecipientIds();
				foreach(ListViewItem item in listViewRecipients.Items)
				{
					// An entry is checked only when its id is among the report's ids, which relies
					// on the BralatiaConfig setter having already built the list.
					item.Checked = Array.IndexOf(ids, (int)item.Tag) >= 0;
				}
			}
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			if(textBoxName.Text.Trim() == "")
			{
				MessageBox.Show(this, "Report name cannot be blank.", _title,
					MessageBoxButtons.OK, MessageBoxIcon.Information);
				// Returning without setting DialogResult keeps the dialog open.
				return;
			}

			_report.Name = textBoxName.Text.Trim();
			// The Text of a DropDownList combo is the selected entry, or empty when none is
			// selected.
			_report.ActiveService = comboBoxService.Text;
			_report.MessageFormat = comboBoxFormat.Text;
			// This reverses the setter's mapping: index 2 (Weekly) is stored as 3.
			_report.Frequency = (ReportFrequency)(comboBoxFrequency.SelectedIndex + 1);
			_report.Day = comboBoxDay.SelectedIndex;
			// 09:30 is stored back as 34200 seconds.
			_report.Time = (int)dateTimePickerTime.Value.TimeOfDay.TotalSeconds;
			// Recipients are stored as their ids joined by ';', as GetRecipientIds reads them.
			string recipients = "";
			foreach(ListViewItem item in listViewRecipients.CheckedItems)
			{
				recipients += item.Tag.ToString() + ";";
			}
			// Checked ids 3 and 7 give "3;7;", trimmed to "3;7". With nothing checked, the value
			// is empty.
			_report.Recipients = recipients.TrimEnd(';');
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
