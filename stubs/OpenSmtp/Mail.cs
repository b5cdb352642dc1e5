// Stand-in for the OpenSmtp.Mail library (not served by any package registry): only the members
// that EmailService calls, handing the message on to System.Net.Mail.SmtpClient.
using System.Collections;
using System.Net;

namespace OpenSmtp.Mail
{
	public class EmailAddress
	{
		public string Address;
		public string Name;

		public EmailAddress(string address) : this(address, null)
		{
		}

		public EmailAddress(string address, string name)
		{
			Address = address;
			Name = name;
		}
	}

	public class MailMessage
	{
		public EmailAddress From;
		public string Subject;
		public string Body;
		public string HtmlBody;
		public ArrayList To = new ArrayList();
	}

	public class Smtp
	{
		public string Host;
		public int Port = 25;
		public string Username;
		public string Password;

		/// <summary>
		/// Sends the message to every address in To; HtmlBody, when set, is sent as an HTML body.
		/// </summary>
		public void SendMail(MailMessage message)
		{
			using (System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage())
			{
				mail.From = new System.Net.Mail.MailAddress(message.From.Address, message.From.Name);
				foreach (EmailAddress to in message.To)
					mail.To.Add(new System.Net.Mail.MailAddress(to.Address, to.Name));
				mail.Subject = message.Subject;
				mail.IsBodyHtml = message.HtmlBody != null;
				mail.Body = mail.IsBodyHtml ? message.HtmlBody : message.Body;

				using (System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(Host, Port))
				{
					if (Username != null && Username != "")
						client.Credentials = new NetworkCredential(Username, Password);
					client.Send(mail);
				}
			}
		}
	}
}
