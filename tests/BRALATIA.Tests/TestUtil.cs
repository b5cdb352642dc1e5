using System;
using System.IO;
using System.Windows.Forms;
using BRALATIA.Framework.Configuration;
using BRALATIA.Framework.DataStore;
using Xunit;

// The code under test changes the process's current directory and static logs.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BralatiaTests
{
	static class TestUtil
	{
		/// <summary>The output folder, where every assembly of the build is.</summary>
		public static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

		public static string TempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "bralatia-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static string Plugin(string file)
		{
			return Path.Combine(BinDir, file);
		}

		/// <summary>A journal entry as SourceSafe writes it, with CRLF line ends.</summary>
		public static string JournalEntry(string path, int version, string user, string action, string comment)
		{
			return path + "\r\nVersion: " + version + "\r\nUser: " + user + "        Date: 12/01/04   Time:  5:28p\r\n" +
				action + "\r\n" + (comment == null ? "" : "Comment: " + comment + "\r\n") + "\r\n";
		}

		public static Entry NewEntry(string vss, string path, string action, string user, DateTime date)
		{
			Entry e = new Entry();
			e.VssName = vss;
			e.Path = path;
			e.Action = action;
			e.User = user;
			e.Date = date;
			e.Version = 1;
			e.Comment = "comment of " + path;
			e.VssDateTime = "12/01/04 5:28p";
			return e;
		}

		public static KeyPair Prop(string name, string value)
		{
			KeyPair p = new KeyPair();
			p.Name = name;
			p.Value = value;
			return p;
		}

		/// <summary>
		/// A configuration that validates: one database whose journal is in dir, the XML
		/// datastore in dir, the e-mail service, a format, a recipient and a weekly report.
		/// </summary>
		public static BralatiaConfig ValidConfig(string dir)
		{
			File.WriteAllText(Path.Combine(dir, "journal.txt"), "");
			BralatiaConfig c = new BralatiaConfig();
			Database db = new Database();
			db.Name = "db1";
			db.Assembly = Plugin("BRALATIA.LogParser.dll");
			db.Properties = new KeyPair[] { Prop("Journal File", Path.Combine(dir, "journal.txt")), Prop("Event Scan Interval", "1"),
				Prop("Srcsafe Ini File", Path.Combine(dir, "srcsafe.ini")) };
			c.VssDatabases = new Database[] { db };
			DataStore ds = new DataStore();
			ds.Name = "store";
			ds.Enabled = true;
			ds.Assembly = Plugin("BRALATIA.XMLDataStore.dll");
			ds.Properties = new KeyPair[] { Prop("Datastore File Path", dir) };
			c.DataStores = new DataStore[] { ds };
			Service s = new Service();
			s.Name = "mail";
			s.Assembly = Plugin("BRALATIA.EmailService.dll");
			s.Properties = new KeyPair[0];
			c.Services = new Service[] { s };
			MessageFormat f = new MessageFormat();
			f.Name = "html";
			f.Assembly = Plugin("BRALATIA.TextAndHTMLFormat.dll");
			f.Properties = new KeyPair[] { Prop("Text Style", "HTML"), Prop("Template File", "") };
			c.MessageFormats = new MessageFormat[] { f };
			User u = new User();
			u.ID = 1001;
			u.FirstName = "Ann";
			u.LastName = "Lee";
			u.Email = "ann@example.com";
			c.Users = new User[] { u };
			c.VssUsers = new VssUser[0];
			Report r = new Report();
			r.Name = "weekly";
			r.ActiveService = "mail";
			r.MessageFormat = "html";
			r.Recipients = "1001";
			r.Policy.Queries[0].Name = "q1";
			r.Policy.Queries[0].VssDatabase = "db1";
			c.Reports = new Report[] { r };
			return c;
		}

		public static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Runs the action while a timer on this thread closes every message box it opens;
		/// returns how many it closed.
		/// </summary>
		public static int WithMessageBoxesClosed(Action action)
		{
			int closed = 0;
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form.GetType().Name.IndexOf("MessageBox") >= 0)
					{
						form.Close();
						closed++;
						break;
					}
				}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Stop();
				timer.Dispose();
			}
			return closed;
		}
	}
}
