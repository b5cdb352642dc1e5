/*
 * Edits one recipient in a modal dialog. Assigning User copies its names and e-mail into the text
 * boxes. OK writes the trimmed values back into that same object once the e-mail passes
 * User.VerifyEmail. Cancel, or a rejected e-mail, leaves the object as it was.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using BRALATIA.Framework.Configuration;

namespace BRALATIAConfig
{
	/// <summary>
	/// Dialog for editing a recipient.
	/// </summary>
	public class UserEditor : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textBoxFirstName;
		private System.Windows.Forms.TextBox textBoxLastName;
		private System.Windows.Forms.TextBox textBoxEmail;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private static string _title = "VSSAction";
		private User _user = null;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public UserEditor()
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
			this.textBoxFirstName = new System.Windows.Forms.TextBox();
			this.textBoxLastName = new System.Windows.Forms.TextBox();
			this.textBoxEmail = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "First Name:";
			// 
			// textBoxFirstName
			// 
			this.textBoxFirstName.Location = new System.Drawing.Point(104, 16);
			this.textBoxFirstName.Name = "textBoxFirstName";
			this.textBoxFirstName.Size = new System.Drawing.Size(224, 20);
			this.textBoxFirstName.TabIndex = 1;
			this.textBoxFirstName.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 52);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Last Name:";
			// 
			// textBoxLastName
			// 
			this.textBoxLastName.Location = new System.Drawing.Point(104, 48);
			this.textBoxLastName.Name = "textBoxLastName";
			this.textBoxLastName.Size = new System.Drawing.Size(224, 20);
			this.textBoxLastName.TabIndex = 3;
			this.textBoxLastName.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 84);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(80, 16);
			this.label3.TabIndex = 4;
			this.label3.Text = "E-mail:";
			// 
			// textBoxEmail
			// 
			this.textBoxEmail.Location = new System.Drawing.Point(104, 80);
			this.textBoxEmail.Name = "textBoxEmail";
			this.textBoxEmail.Size = new System.Drawing.Size(224, 20);
			this.textBoxEmail.TabIndex = 5;
			this.textBoxEmail.Text = "";
			// 
			// buttonOK
			// 
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(104, 120);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 6;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(216, 120);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 7;
			this.buttonCancel.Text = "Cancel";
			// 
			// UserEditor
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(346, 159);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxFirstName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBoxLastName);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.textBoxEmail);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UserEditor";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Recipient Properties";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The recipient to edit. OK writes the fields back into it; Cancel leaves it unchanged.
		/// </summary>
		public User User
		{
			set
			{
				// The object is kept, not copied, so OK changes the caller's recipient. Assign it
				// before the dialog is shown, since OK writes to it.
				_user = value;
				textBoxFirstName.Text = _user.FirstName;
				textBoxLastName.Text = _user.LastName;
				textBoxEmail.Text = _user.Email;
			}
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// Only the e-mail is checked; blank first or last names are accepted.
			if (!User.VerifyEmail(textBoxEmail.Text.Trim()))
			{
				MessageBox.Show(this, "Recipient's email has invalid format.", _title,
					MessageBoxButtons.OK, MessageBoxIcon.Information);
				// Returning without setting DialogResult keeps the dialog open.
				return;
			}

			// Each value is trimmed, so "  Ann " is saved as "Ann".
			_user.FirstName = textBoxFirstName.Text.Trim();
			_user.LastName = textBoxLastName.Text.Trim();
			_user.Email = textBoxEmail.Text.Trim();
			// Setting DialogResult tells the caller that the recipient was changed.
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
