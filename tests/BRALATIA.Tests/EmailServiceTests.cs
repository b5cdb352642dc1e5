/*
 * Sends reports through EmailService to a netDumbster SMTP server started for each test, then
 * inspects what the server received. NewService points the service at that server on the loopback
 * address and gives it a sender. NewFormat leaves Template File empty, so the built-in template
 * for the chosen Text Style is used. NewReport names two recipients. The file also checks that
 * Encrytion round-trips a password.
 */
using System;
using System.Linq;
using BRALATIA.Format;
using BRALATIA.Framework;
using BRALATIA.Framework.Configuration;
using BRALATIA.Framework.DataStore;
using netDumbster.smtp;
using Xunit;

namespace BralatiaTests
{
	public class EmailServiceTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance per test, so each test gets its own server with counts
		/// starting at zero; Dispose stops it.
		/// </summary>
		readonly SimpleSmtpServer _server = SimpleSmtpServer.Start();

		public void Dispose()
		{
			_server.Stop();
		}

		BRALATIA.EmailService.EmailService NewService()
		{
			BRALATIA.EmailService.EmailService service = new BRALATIA.EmailService.EmailService();
			service.Name = "mail";
			service.Properties["SMTP Host"] = "127.0.0.1";
			service.Properties["SMTP Port"] = _server.Configuration.Port.ToString();
			service.Properties["Sender Address"] = "vss@example.com";
			return service;
		}

		static TextAndHTMLFormat NewFormat(string textStyle)
		{
			TextAndHTMLFormat format = new TextAndHTMLFormat();
			format.Properties.Add("Text Style", textStyle);
			format.Properties.Add("Template File", "");
			return format;
		}

		static Report NewReport()
		{
			Report report = new Report();
			report.Name = "Nightly";
			report.Recipients = "ann@example.com;bob@example.com";
			return report;
		}

		static readonly Entry[] Entries = { TestUtil.NewEntry("db1", "$/Proj/a.cs", "Checked in", "alice", DateTime.Now) };

		[Fact]
		public void SendReportMailsEachRecipientAnHtmlReport()
		{
			// Two recipients give two messages, each addressed to one of them, so the test sorts
			// the first To address of each.
			Assert.True(NewService().SendReport(NewReport(), Entries, NewFormat("HTML")));
			Assert.Equal(2, _server.ReceivedEmailCount);
			Assert.Equal(new[] { "ann@example.com", "bob@example.com" },
				_server.ReceivedEmail.Select(m => m.ToAddresses[0].Address).OrderBy(a => a).ToArray());
			foreach (SmtpMessage message in _server.ReceivedEmail)
			{
				Assert.Equal("VSSAction Report: Nightly", message.Subject);
				Assert.Equal("vss@example.com", message.FromAddress.Address);
				// The HTML style sends a text/html body holding the entry path.
				Assert.Contains("Content-Type: text/html", message.Data);
				Assert.Contains("$/Proj/a.cs", message.MessageParts[0].BodyData);
			}
		}

		[Fact]
		public void PlainTextStyleSendsAPlainBody()
		{
			Assert.True(NewService().SendReport(NewReport(), Entries, NewFormat("PlainText")));
			SmtpMessage message = _server.ReceivedEmail[0];
			Assert.Contains("Content-Type: text/plain", message.Data);
			Assert.Contains("Path: $/Proj/a.cs", message.MessageParts[0].BodyData);
		}

		[Fact]
		public void FormatThatCannotPrepareSendsNothing()
		{
			// Without Text Style and Template File properties the format cannot prepare.
			// SendReport returns false and nothing reaches the server.
			TextAndHTMLFormat format = new TextAndHTMLFormat();
			Assert.False(NewService().SendReport(NewReport(), Entries, format));
			Assert.Equal(0, _server.ReceivedEmailCount);
		}

		[Fact]
		public void PasswordEncryptionRoundTrips()
		{
			string stored = Encrytion.EncryptString("s3cret pass");
			// The stored form must differ from the plain password and decrypt back to it.
			Assert.NotEqual("s3cret pass", stored);
			Assert.Equal("s3cret pass", Encrytion.DecryptString(stored));
		}

		[Fact]
		public void AuthenticatedServiceDecryptsItsPasswordAndDelivers()
		{
			BRALATIA.EmailService.EmailService service = NewService();
			service.Properties["Require Authentication"] = "True";
			service.Properties["User Name"] = "vss";
			// Password holds the encrypted form, as in a saved configuration; delivery still
			// succeeds to both recipients.
			service.Properties["Password"] = Encrytion.EncryptString("s3cret pass");
			Assert.True(service.SendReport(NewReport(), Entries, NewFormat("HTML")));
			Assert.Equal(2, _server.ReceivedEmailCount);
		}
	}
}
