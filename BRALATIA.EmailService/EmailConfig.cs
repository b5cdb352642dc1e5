/*
 * Shows a modal dialog for editing SMTP server settings and the sender identity, and exchanges
 * those values with its caller through public fields. The caller sets the fields before showing
 * the dialog, and the Load handler copies them into the controls. The checkbox handler keeps the
 * credential boxes enabled only while authentication is required. On OK the trimmed text is copied
 * back into the fields and checked in a fixed order, and the dialog closes with DialogResult.OK
 * only when every check passes. Cancel closes through the form's CancelButton without touching the
 * fields.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BRALATIA.EmailService
{
	/// <summary>
	/// EmailConfig is form for configuring
	/// email service.
	/// </summary>
	public class EmailConfig : System.Windows.Forms.Form
	{
		/// <summary>
		/// Caption shown on every validation message box.
		/// </summary>
		private static	string	_appTitle = "VSSAction";

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox SenderAddr;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox SenderName;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TextBox SMTPPort;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox SMTPHost;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox RequireAuth;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox UserName;
		private System.Windows.Forms.TextBox Password;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Button CacelButton;

		/// <summary>
		/// These public fields are both the dialog's input and its output: the constructor gives
		/// defaults, the caller overwrites them before ShowDialog, and they hold the edited values
		/// after an OK result.
		/// </summary>
		public	int		nPort;
		public	string	strSenderName;
		public	string	strSenderAddr;
		public	string	strSMTPHost;
		public	string	strUserName;
		public	string	strPassword;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox Password2;
		public	bool	bRequireAuth;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor.
		/// </summary>
		public EmailConfig()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Default value
			//
			nPort			= 25;
			strSMTPHost		= "localhost";
			bRequireAuth	= false;
			strUserName		= "";
			strPassword		= "";
			strSenderAddr	= "someone@somewhere";
			strSenderName	= "VSSAction Admin";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.SenderAddr = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.SenderName = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.Password2 = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.Password = new System.Windows.Forms.TextBox();
			this.UserName = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.RequireAuth = new System.Windows.Forms.CheckBox();
			this.SMTPPort = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.SMTPHost = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.OKButton = new System.Windows.Forms.Button();
			this.CacelButton = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.SenderAddr);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.SenderName);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(13, 208);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(340, 96);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = " Email Sender Information";
			// 
			// SenderAddr
			// 
			this.SenderAddr.Location = new System.Drawing.Point(104, 64);
			this.SenderAddr.Name = "SenderAddr";
			this.SenderAddr.Size = new System.Drawing.Size(216, 20);
			this.SenderAddr.TabIndex = 3;
			this.SenderAddr.Text = "";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(13, 68);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(83, 16);
			this.label6.TabIndex = 2;
			this.label6.Text = "Email Address:";
			// 
			// SenderName
			// 
			this.SenderName.Location = new System.Drawing.Point(104, 28);
			this.SenderName.Name = "SenderName";
			this.SenderName.Size = new System.Drawing.Size(216, 20);
			this.SenderName.TabIndex = 1;
			this.SenderName.Text = "";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(13, 32);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(51, 16);
			this.label5.TabIndex = 0;
			this.label5.Text = "Name:";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.Password2);
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Controls.Add(this.Password);
			this.groupBox2.Controls.Add(this.UserName);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.RequireAuth);
			this.groupBox2.Controls.Add(this.SMTPPort);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.SMTPHost);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox2.Location = new System.Drawing.Point(13, 7);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(340, 193);
			this.groupBox2.TabIndex = 0;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "SMTP Server Settings";
			// 
			// Password2
			// 
			this.Password2.Location = new System.Drawing.Point(88, 160);
			this.Password2.Name = "Password2";
			this.Password2.PasswordChar = '*';
			this.Password2.Size = new System.Drawing.Size(235, 20);
			this.Password2.TabIndex = 10;
			this.Password2.Text = "";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(13, 168);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(67, 16);
			this.label7.TabIndex = 9;
			this.label7.Text = "Confirm:";
			// 
			// Password
			// 
			this.Password.Location = new System.Drawing.Point(88, 128);
			this.Password.Name = "Password";
			this.Password.PasswordChar = '*';
			this.Password.Size = new System.Drawing.Size(235, 20);
			this.Password.TabIndex = 8;
			this.Password.Text = "";
			// 
			// UserName
			// 
			this.UserName.Location = new System.Drawing.Point(88, 96);
			this.UserName.Name = "UserName";
			this.UserName.Size = new System.Drawing.Size(235, 20);
			this.UserName.TabIndex = 6;
			this.UserName.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(13, 132);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(67, 16);
			this.label4.TabIndex = 7;
			this.label4.Text = "Password:";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(13, 100);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(67, 16);
			this.label1.TabIndex = 5;
			this.label1.Text = "User Name:";
			// 
			// RequireAuth
			// 
			this.RequireAuth.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.RequireAuth.Location = new System.Drawing.Point(16, 64);
			this.RequireAuth.Name = "RequireAuth";
			this.RequireAuth.Size = new System.Drawing.Size(260, 21);
			this.RequireAuth.TabIndex = 4;
			this.RequireAuth.Text = "This server requires user authentication";
			this.RequireAuth.CheckedChanged += new System.EventHandler(this.RequireAuth_CheckedChanged);
			// 
			// SMTPPort
			// 
			this.SMTPPort.Location = new System.Drawing.Point(283, 24);
			this.SMTPPort.MaxLength = 6;
			this.SMTPPort.Name = "SMTPPort";
			this.SMTPPort.Size = new System.Drawing.Size(40, 20);
			this.SMTPPort.TabIndex = 3;
			this.SMTPPort.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(240, 28);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(33, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "Port:";
			// 
			// SMTPHost
			// 
			this.SMTPHost.Location = new System.Drawing.Point(56, 24);
			this.SMTPHost.Name = "SMTPHost";
			this.SMTPHost.Size = new System.Drawing.Size(177, 20);
			this.SMTPHost.TabIndex = 1;
			this.SMTPHost.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(13, 28);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 16);
			this.label2.TabIndex = 0;
			this.label2.Text = "Host:";
			// 
			// OKButton
			// 
			this.OKButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.OKButton.Location = new System.Drawing.Point(96, 320);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(80, 24);
			this.OKButton.TabIndex = 2;
			this.OKButton.Text = "OK";
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// CacelButton
			// 
			this.CacelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CacelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.CacelButton.Location = new System.Drawing.Point(216, 320);
			this.CacelButton.Name = "CacelButton";
			this.CacelButton.Size = new System.Drawing.Size(80, 24);
			this.CacelButton.TabIndex = 3;
			this.CacelButton.Text = "Cacel";
			// 
			// EmailConfig
			// 
			this.AcceptButton = this.OKButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.CacelButton;
			this.ClientSize = new System.Drawing.Size(366, 359);
			this.Controls.Add(this.CacelButton);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EmailConfig";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Email Service Properties";
			this.Load += new System.EventHandler(this.EmailConfig_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Runs when the form is first shown, so values the caller assigned after construction
		/// reach the controls. The stored password fills both boxes, so leaving it unchanged still
		/// passes the confirm check.
		/// </summary>
		private void EmailConfig_Load(object sender, System.EventArgs e)
		{
			UserName.Text		= strUserName;
			Password.Text		= strPassword;
			Password2.Text		= strPassword;
			SMTPHost.Text		= strSMTPHost;
			SMTPPort.Text		= nPort.ToString();
			SenderAddr.Text		= strSenderAddr;
			SenderName.Text		= strSenderName;
			RequireAuth.Checked	= bRequireAuth;

			// A checkbox starts unchecked, so assigning false above raises no CheckedChanged
			// event. The credential boxes therefore have to be disabled here directly.
			if (!RequireAuth.Checked)
			{
				UserName.Enabled	= false;
				Password.Enabled	= false;
				Password2.Enabled	= false;
			}
		}

		/// <summary>
		/// Keeps the three credential boxes enabled exactly while the checkbox is checked.
		/// </summary>
		private void RequireAuth_CheckedChanged(object sender, System.EventArgs e)
		{
			UserName.Enabled	= RequireAuth.Checked;
			Password.Enabled	= RequireAuth.Checked;
			Password2.Enabled	= RequireAuth.Checked;
		}

		private void OKButton_Click(object sender, System.EventArgs e)
		{
			// The fields are written before any check runs, so a rejected OK still leaves the new
			// trimmed text in them. Only an OK result means the fields hold validated values.
			strUserName			= UserName.Text.Trim();
			strPassword			= Password.Text.Trim();
			strSMTPHost			= SMTPHost.Text.Trim();
			strSenderAddr		= SenderAddr.Text.Trim();
			strSenderName		= SenderName.Text.Trim();
			bRequireAuth		= RequireAuth.Checked;

			// Check SMTP port number is valid?
			try
			{
				// Convert.ToInt32 throws FormatException for empty or non-numeric text and
				// OverflowException beyond the Int32 range, and a number outside 1-65535 is refused
				// the same way. All are handled by the catch below.
				nPort = Convert.ToInt32(SMTPPort.Text);
				// For example "0" or "70000" parse as numbers but are thrown here, so they reach
				// the same catch as text that does not parse.
				if(nPort < 1 || nPort > 65535)
					throw new OverflowException();
			}
			catch(Exception)
			{
				// Each failed check returns without setting DialogResult, which keeps the dialog
				// open for correction.
				MessageBox.Show(this,
					"Invalid port number.",
					_appTitle, MessageBoxButtons.OK,
					MessageBoxIcon.Information);
				return;
			}

			// Check SMTP host name is valid?
			if (strSMTPHost == "")
			{
				MessageBox.Show(this,
					"SMTP host name can not be empty.",
					_appTitle, MessageBoxButtons.OK,
					MessageBoxIcon.Information);
				return;
			}

			// if require user authentication
			if (bRequireAuth)
			{
				// Check user name is valid?
				if (UserName.Text.Trim() == "")
				{
					MessageBox.Show(this,
						"User name can not be empty.",
						_appTitle, MessageBoxButtons.OK,
						MessageBoxIcon.Information);
					return;
				}

				// Check confirm password
				if (Password.Text.Trim() != Password2.Text.Trim())
				{
					// The user name and password checks run only when authentication is required.
					// The comparison is made after trimming, so "abc" and "abc " count as equal.
					MessageBox.Show(this,
						"Please confirm password.",
						_appTitle, MessageBoxButtons.OK,
						MessageBoxIcon.Information);
					return;
				}

			}

			// Check sender email address is valid?
			if (strSenderAddr.Trim() == "")
			{
				MessageBox.Show(this,
					"Sender's email address can not be empty.",
					_appTitle, MessageBoxButtons.OK,
					MessageBoxIcon.Information);
				return;
			}

			// verify email address format
			if (!VerifyEmail(strSenderAddr.Trim()))
			{
				// The format check applies after the empty check. With the constructor default
				// "someone@somewhere", OK is refused here because nothing follows a dot after the
				// "@".
				MessageBox.Show(this,
					"Sender's email has invalid format.",
					_appTitle, MessageBoxButtons.OK,
					MessageBoxIcon.Information);
				return;
			}

			// Reached only when every check above has passed.
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// VerifyEmail() check the correction of
		/// email format.
		/// </summary>
		public static bool VerifyEmail(string email)
		{
			System.Text.RegularExpressions.Regex pattern =
				new System.Text.RegularExpressions.Regex(
				@"^[\w\.-]+@[\w\.-]+\.[\w]+$",
				System.Text.RegularExpressions.RegexOptions.Singleline);

			System.Text.RegularExpressions.Match result = pattern.Match(email);

			return result.Success;
		}
	}
}
