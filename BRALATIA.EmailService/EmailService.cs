/*
 * Sends a report by email over SMTP through OpenSmtp. Its settings are kept as strings in a
 * NameValueCollection, keyed by the EmailServiceConstant names. ConfigProperties converts those
 * strings into EmailConfig fields, shows the dialog, and writes them back on OK, passing the
 * password through Encrytion in both directions. SendReport parses the same strings again, builds
 * the message with CreateMessage, and sends it once per recipient.
 */
using System;
using System.Collections.Specialized;
using BRALATIA.Framework;
using BRALATIA.Framework.Services;
using BRALATIA.Framework.Configuration;
using BRALATIA.Framework.DataStore;
using BRALATIA.Framework.Format;
using OpenSmtp.Mail;

namespace BRALATIA.EmailService
{
	/// <summary>
	/// EmailServiceConstant is the key strings.
	/// </summary>
	public sealed class EmailServiceConstant
	{
		/// <summary>
		/// Keys into the service's property collection, shared by the constructor, ConfigProperties
		/// and SendReport.
		/// </summary>
		public	const	string	SenderAddress = "Sender Address";
		public	const	string	SenderName = "Sender Name";
		public	const	string	SMTPHost = "SMTP Host";
		public	const	string	SMTPPort = "SMTP Port";
		public	const	string	RequireAuthentication = "Require Authentication";
		public	const	string	UserName = "User Name";
		public	const	string	Password = "Password";
	}

	/// <summary>
	/// EmailService uses SMTP to send email.
	/// </summary>
	public class EmailService : BaseService
	{
		/// <summary>
		/// CreateMessage
		/// </summary>
		private OpenSmtp.Mail.MailMessage CreateMessage(Report report,
			Entry[] entries, BaseFormat format)
		{
			// A null result here makes SendReport return false before any SMTP connection is made.
			if (!format.PrepareTemplate())
				return null;

			// create e-mail
			OpenSmtp.Mail.MailMessage message = new OpenSmtp.Mail.MailMessage();

			// sender
			message.From			= new EmailAddress(
										Properties[EmailServiceConstant.SenderAddress],
										Properties[EmailServiceConstant.SenderName]);

			// subject
			message.Subject			= "VSSAction Report: " + report.Name;

			// body
			if (format.Properties["Text Style"] == "PlainText")
			{
				// Only the exact value "PlainText" selects a plain body. Any other value sends the
				// report as HTML.
				message.Body	= format.WriteReport(report, entries);
			}
			else
			{
				message.HtmlBody	= format.WriteReport(report, entries);
			}

			return message;
		}

		/// <summary>
		/// EmailService constructor.
		/// </summary>
		public EmailService() : base()
		{
			// description
			_description	= "EmailService uses SMTP to send email.";

			// properties
			_properties		= new NameValueCollection();
			// Every value is stored as text. The port and the flag are later parsed with
			// Convert.ToInt32 and Convert.ToBoolean, so they must stay in forms those accept;
			// false.ToString() gives "False".
			_properties[EmailServiceConstant.SMTPHost]				= "localhost";
			_properties[EmailServiceConstant.SMTPPort]				= "25";
			_properties[EmailServiceConstant.SenderAddress]			= "someone@somewhere.com";
			_properties[EmailServiceConstant.SenderName]			= "VSSAction Admin";
			_properties[EmailServiceConstant.RequireAuthentication]	= false.ToString();
			_properties[EmailServiceConstant.UserName]				= "";
			_properties[EmailServiceConstant.Password]				= "";
		}

		/// <summary>
		/// ConfigProperties pop-up a configuring form.
		/// </summary>
		public override bool ConfigProperties(Object owner)
		{
			EmailConfig	dialog = new EmailConfig();

			// dialog properties
			dialog.strSMTPHost		= _properties[EmailServiceConstant.SMTPHost];
			dialog.nPort			= Convert.ToInt32(_properties[EmailServiceConstant.SMTPPort]);
			dialog.bRequireAuth		= Convert.ToBoolean(_properties[EmailServiceConstant.RequireAuthentication]);
			dialog.strUserName		= _properties[EmailServiceConstant.UserName];
			dialog.strPassword		= _properties[EmailServiceConstant.Password];
			dialog.strPassword		= Encrytion.DecryptString(dialog.strPassword);
			dialog.strSenderAddr	= _properties[EmailServiceConstant.SenderAddress];
			dialog.strSenderName	= _properties[EmailServiceConstant.SenderName];

			dialog.ShowDialog();

			// save services properties
			if (dialog.DialogResult == System.Windows.Forms.DialogResult.OK)
			{
				_properties[EmailServiceConstant.SMTPHost]	= dialog.strSMTPHost;							
				_properties[EmailServiceConstant.SMTPPort]	= dialog.nPort.ToString();
				_properties[EmailServiceConstant.RequireAuthentication]
															= dialog.bRequireAuth.ToString();
				_properties[EmailServiceConstant.UserName]	= dialog.strUserName;
				_properties[EmailServiceConstant.Password]	= Encrytion.EncryptString(dialog.strPassword);
				_properties[EmailServiceConstant.SenderAddress]
															= dialog.strSenderAddr;
				_properties[EmailServiceConstant.SenderName]= dialog.strSenderName;
			}

			// Returns true whether the dialog was accepted or cancelled.
			return true;
		}

		/// <summary>
		/// SendReport is interface for IService.
		/// </summary>
		public override bool SendReport(Report report,
			Entry[] entryData, BaseFormat format)
		{
			// for quick test usage
			if (BRALATIATestLog.Enabled)
			{
				// In test mode the report goes only to the test log, nothing is mailed, and
				// success is reported.
				BRALATIATestLog.Log(report, entryData);
				return true;
			}

			// format e-mail
			OpenSmtp.Mail.MailMessage	message = CreateMessage(
														report,
														entryData,
														format);

			// no need to send
			if (message == null)
				return false;

			// connect to SMTP server
			OpenSmtp.Mail.Smtp client = new OpenSmtp.Mail.Smtp();

			// Host and port are read from the properties on each send, so saved changes take
			// effect for the next report.
			client.Host			= _properties[EmailServiceConstant.SMTPHost];
			client.Port			= Convert.ToInt32(_properties[EmailServiceConstant.SMTPPort]);

			// Credentials are set only when the stored flag parses as true; otherwise the stored
			// user name and password are ignored.
			if (Convert.ToBoolean(_properties[EmailServiceConstant.RequireAuthentication]))
			{
				client.Username		= _properties[EmailServiceConstant.UserName];
				client.Password		= Encrytion.DecryptString(
									_properties[EmailServiceConstant.Password]);
			}


			// Email Recipients may have more than one, it is
			// delimited by symbol ";".
			string		recipientList = report.Recipients;
			string[]	recipient =
				recipientList.Split(new char[] { ';' });
			bool		sent = false;

			foreach (string email in recipient)
			{
				// send
				message.To.Clear();
				// Because To is cleared just above, each SendMail goes to this address alone. A
				// failure for one recipient is logged and the loop moves on to the next.
				try
				{
					message.To.Add(new EmailAddress(email));
					client.SendMail(message);
					sent = true;
				}
				catch (Exception e)
				{
					BRALATIAEventLog.WriteEntry(
						"SendReport: " + e.Message,
						System.Diagnostics.EventLogEntryType.Error);
				}
			}

			// Returns true when the report reached at least one recipient. Per-recipient errors
			// appear only in the event log.
			return sent;
		}
	}
}
