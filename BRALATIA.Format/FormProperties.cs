/*
 * A fixed dialog that edits one message format's name, text style (HTML or PlainText) and optional
 * XSL template path, exposed as three string properties that the caller sets before ShowDialog and
 * reads afterwards. The "..." button picks a template file. Preview runs that file, or a built-in
 * default template when no path is given, over fixed sample data and opens the result from a
 * temporary file. OK checks the entries before the dialog may close. The sample data has the same
 * element layout that TextAndHTMLFormat builds for real reports, so a previewed template sees the
 * shape it will get later.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using System.IO;
using System.Resources;
using System.Security.Policy;
using System.Diagnostics;

namespace BRALATIA.Format
{
	/// <summary>
	/// Summary description for FormProperties.
	/// </summary>
	public class FormProperties : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Label labelTemplateFile;
        private System.Windows.Forms.ComboBox comboBoxTextStyle;
		private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.TextBox textBoxTemplateFile;
        private System.Windows.Forms.Button buttonTemplateFile;
		private System.Windows.Forms.Button buttonPreview;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Caption for the message boxes shown by the file picker, the Preview error paths and the
        /// OK check; the default-template notice in Preview uses its own caption.
        /// </summary>
        private static string _title = "VSSAction";

		public FormProperties()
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
            this.comboBoxTextStyle = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxTemplateFile = new System.Windows.Forms.TextBox();
            this.labelName = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonTemplateFile = new System.Windows.Forms.Button();
            this.labelTemplateFile = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.buttonPreview = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // comboBoxTextStyle
            // 
            this.comboBoxTextStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTextStyle.Items.AddRange(new object[] {
            "HTML",
            "PlainText"});
            this.comboBoxTextStyle.Location = new System.Drawing.Point(104, 48);
            this.comboBoxTextStyle.Name = "comboBoxTextStyle";
            this.comboBoxTextStyle.Size = new System.Drawing.Size(288, 21);
            this.comboBoxTextStyle.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(16, 48);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(80, 16);
            this.label3.TabIndex = 2;
            this.label3.Text = "Text Style:";
            // 
            // textBoxTemplateFile
            // 
            this.textBoxTemplateFile.Location = new System.Drawing.Point(104, 80);
            this.textBoxTemplateFile.Name = "textBoxTemplateFile";
            this.textBoxTemplateFile.Size = new System.Drawing.Size(288, 20);
            this.textBoxTemplateFile.TabIndex = 5;
            this.textBoxTemplateFile.Text = "";
            // 
            // labelName
            // 
            this.labelName.Location = new System.Drawing.Point(16, 16);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(80, 16);
            this.labelName.TabIndex = 0;
            this.labelName.Text = "Name:";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(312, 120);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 9;
            this.buttonCancel.Text = "Cancel";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.Location = new System.Drawing.Point(208, 120);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.TabIndex = 8;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonTemplateFile
            // 
            this.buttonTemplateFile.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonTemplateFile.Location = new System.Drawing.Point(400, 77);
            this.buttonTemplateFile.Name = "buttonTemplateFile";
            this.buttonTemplateFile.Size = new System.Drawing.Size(24, 23);
            this.buttonTemplateFile.TabIndex = 6;
            this.buttonTemplateFile.Text = "...";
            this.buttonTemplateFile.Click += new System.EventHandler(this.buttonTemplateFile_Click);
            // 
            // labelTemplateFile
            // 
            this.labelTemplateFile.Location = new System.Drawing.Point(16, 80);
            this.labelTemplateFile.Name = "labelTemplateFile";
            this.labelTemplateFile.Size = new System.Drawing.Size(80, 16);
            this.labelTemplateFile.TabIndex = 4;
            this.labelTemplateFile.Text = "Template File:";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(104, 16);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(288, 20);
            this.textBoxName.TabIndex = 1;
            this.textBoxName.Text = "";
            // 
            // buttonPreview
            // 
            this.buttonPreview.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonPreview.Location = new System.Drawing.Point(104, 120);
            this.buttonPreview.Name = "buttonPreview";
            this.buttonPreview.TabIndex = 7;
            this.buttonPreview.Text = "Preview";
            this.buttonPreview.Click += new System.EventHandler(this.buttonPreview_Click);
            // 
            // FormProperties
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(440, 158);
            this.Controls.Add(this.buttonPreview);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.textBoxTemplateFile);
            this.Controls.Add(this.comboBoxTextStyle);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonTemplateFile);
            this.Controls.Add(this.labelTemplateFile);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormProperties";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Message Format Properties";
            this.ResumeLayout(false);

        }
		#endregion

		#region Properties Access
        /// <summary>
        /// The getter trims, so a name of only spaces reads back as empty and is rejected by the OK
        /// check.
        /// </summary>
        public string FormatName
        {
            get
            {
                return this.textBoxName.Text.Trim();
            }
            set
            {
                this.textBoxName.Text = value;
            }
        }

        /// <summary>
        /// Preview compares this value with "PlainText" exactly; any other value, including empty,
        /// is handled as HTML.
        /// </summary>
        public string TextStyle
        {
            get
            {
                return this.comboBoxTextStyle.Text.Trim();
            }
            set
            {
                this.comboBoxTextStyle.Text = value;
            }
        }

        /// <summary>
        /// An empty value means no custom template: Preview then uses the built-in default and the
        /// OK check skips the existence test.
        /// </summary>
        public string TemplateFile
        {
            get
            {
                return this.textBoxTemplateFile.Text.Trim();
            }
            set
            {
                this.textBoxTemplateFile.Text = value;
            }
        }
		#endregion

		#region Event handles
        private void buttonTemplateFile_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog dlg ;

            dlg = new OpenFileDialog();
            dlg.Title = "Message Format File";
            // Seeds the picker with the current path so it opens on the file already chosen.
            dlg.FileName = this.textBoxTemplateFile.Text ;
            // With CheckFileExists the picker itself refuses names that do not exist, so only
            // existing paths reach the text box.
            dlg.CheckFileExists = true ;
            dlg.Filter = "XSL Files(*.xsl;*xslt)|*.xsl;*xslt";
            dlg.FilterIndex = 0;
            try
            {
                if( DialogResult.OK == dlg.ShowDialog(this) )
                {
                    this.textBoxTemplateFile.Text = dlg.FileName;
                }
            }
            catch 
            {
                // If showing the picker throws, the path is cleared so the value that caused it
                // does not stay in the box.
                this.textBoxTemplateFile.Text = "";
                MessageBox.Show("Invalid file, please input valid file path", _title,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Builds a fixed sample document: a vssactionroot element holding one report element and,
        /// as its siblings rather than its children, three entry elements with different actions
        /// and versions. Every date is the current local time written as short date, a space, and
        /// short time.
        /// </summary>
        private static XmlDocument GetTestData()
        {
            DateTime nowTime = DateTime.Now;

            XmlDocument doc = new XmlDocument() ;
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", "")); 		

            XmlElement vssactionChild, reportChild ;
            vssactionChild = doc.CreateElement("", "vssactionroot", "");
            doc.AppendChild(vssactionChild);

            reportChild = doc.CreateElement("report");
            reportChild.SetAttribute("name", "Test Report");
            reportChild.SetAttribute("date",nowTime.ToShortDateString()+" "+nowTime.ToShortTimeString()); 			
            vssactionChild.AppendChild(reportChild);

            XmlElement entryChild = doc.CreateElement("entry");
            entryChild.SetAttribute("vssname", "vssdatabase1"); 			
            entryChild.SetAttribute("user", "user1"); 			
            entryChild.SetAttribute("path", "$/Test path/test file.txt"); 			
            entryChild.SetAttribute("comment", "Some comments are here."); 			
            entryChild.SetAttribute("date",nowTime.ToShortDateString()+" "+nowTime.ToShortTimeString());
            entryChild.SetAttribute("action", "Checked in"); 			
            entryChild.SetAttribute("version", "3"); 			
            vssactionChild.AppendChild(entryChild);

            entryChild = doc.CreateElement("entry");
            entryChild.SetAttribute("vssname", "vssdatabase2"); 			
            entryChild.SetAttribute("user", "user2"); 			
            entryChild.SetAttribute("path", "$/Test path/test file 2.txt"); 			
            entryChild.SetAttribute("comment", "More comments are here."); 			
            entryChild.SetAttribute("date",nowTime.ToShortDateString()+" "+nowTime.ToShortTimeString());
            entryChild.SetAttribute("action", "Added"); 			
            entryChild.SetAttribute("version", "1"); 			
            vssactionChild.AppendChild(entryChild);

            entryChild = doc.CreateElement("entry");
            entryChild.SetAttribute("vssname", "vssdatabase1"); 			
            entryChild.SetAttribute("user", "user2"); 			
            entryChild.SetAttribute("path", "$/Test path2/New file.txt"); 			
            entryChild.SetAttribute("comment", "Comments for New file.txt."); 			
            entryChild.SetAttribute("date",nowTime.ToShortDateString()+" "+nowTime.ToShortTimeString());
            entryChild.SetAttribute("action", "Deleted"); 			
            entryChild.SetAttribute("version", "6"); 			
            vssactionChild.AppendChild(entryChild);

            return doc;
        }

        /// <summary>
        /// Picks a template, transforms the sample data into a string, then writes that string to a
        /// temporary file and asks the shell to open it.
        /// </summary>
        private void buttonPreview_Click(object sender, System.EventArgs e)
        {
            XmlDocument doc = GetTestData();
            StringWriter stringWriter = new StringWriter();
            XslTransform xslTransform = null ;

            if( this.TemplateFile == "" )
            {
                MessageBox.Show(this, "Default template will be displayed.", "Message Format",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Example: an empty template path with style "PlainText" loads the
                // "defaultTextXslt" resource; any other style, including HTML or empty, loads
                // "defaultHtmlXslt".
                if( this.TextStyle == "PlainText" )
                {
                    xslTransform = BRALATIA.Format.TextAndHTMLFormat.LoadTemplateFromResource("defaultTextXslt");
                }
                else
                {
                    xslTransform = BRALATIA.Format.TextAndHTMLFormat.LoadTemplateFromResource("defaultHtmlXslt");
                }
                xslTransform.Transform(doc, null, stringWriter, null);
            }
            else
            {
                // A template that cannot be loaded, or that fails while transforming, shows the
                // exception message and ends the preview before any file is written.
                try
                {
                    xslTransform = new XslTransform();
                    xslTransform.Load(this.TemplateFile);
                    xslTransform.Transform(doc, null, stringWriter, null);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, _title,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return ;
                }
            }

            // Display content
            string displayFile = System.IO.Path.GetTempFileName();
            // The extension follows the text style so the shell opens the output in the program
            // associated with .txt or .htm files.
            if( this.TextStyle == "PlainText" )
            {
                displayFile+=".txt";
            }
            else
            {
                displayFile+=".htm";
            }
            try
            {
                StreamWriter sw = new StreamWriter(displayFile);
                sw.WriteLine(stringWriter.ToString());
                sw.Flush();
                sw.Close();

                // Process.Start on a document path opens it with its registered program; any
                // failure here or while writing the file is shown in a message box.
                ProcessStartInfo si = new ProcessStartInfo(displayFile);
                Process.Start(si);
            }
            catch(Exception ex)
            {
                MessageBox.Show(this, ex.Message, _title,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return ;
            }
        }

        /// <summary>
        /// Runs before the dialog closes, because buttonOK carries DialogResult OK. On an error it
        /// sets DialogResult to None, which keeps the dialog open so the user can correct the
        /// entry.
        /// </summary>
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            string strErr = "";

            // Only the first problem is reported: an empty name takes priority over a missing
            // template file.
            if( this.FormatName.Equals("") )
            {
                strErr = "Format name can not be empty.";
            }
            else if( !this.TemplateFile.Equals("") && !File.Exists(this.TemplateFile) )
            {
                strErr = "Template file does not exist.";
            }

            // An empty strErr means both checks passed, and the dialog closes with OK.
            if( !strErr.Equals("") )
            {
                MessageBox.Show(this, strErr, _title, 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.DialogResult = DialogResult.None;
            }
        }

		#endregion
	}
}
