/*
 * Exercises service start-up in BralatiaApp, loading, validating and saving of BralatiaConfig, and
 * the schedule and recipient helpers of Report. Each test gets its own temporary folder; the
 * constructor sends the event log there and Dispose restores the static log switch and the
 * process's current directory. InitService saves a configuration as VSSActionConfig.xml in that
 * folder, points BaseDirectory at it and calls Init. Start-up failures are checked by reading the
 * message back from VSSActionEventLog.log with EventLog.
 */
using System;
using System.IO;
using BRALATIA.Framework;
using BRALATIA.Framework.Configuration;
using Xunit;

namespace BralatiaTests
{
	public class ServiceTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so each test gets a fresh folder.
		/// </summary>
		readonly string _dir = TestUtil.TempDir();

		public ServiceTests()
		{
			// Every test after this one writes its event log into _dir, where EventLog reads it
			// back.
			BRALATIAEventLog.UseLogFile = true;
			BRALATIAEventLog.EventLogDirectory = _dir;
		}

		public void Dispose()
		{
			BRALATIAEventLog.UseLogFile = false;
			// The current directory is process-wide, so a change made inside the second
			// application domain would otherwise carry into later tests.
			Directory.SetCurrentDirectory(TestUtil.BinDir);
		}

		string EventLog()
		{
			// Throws if nothing has been logged yet.
			return File.ReadAllText(Path.Combine(_dir, "VSSActionEventLog.log"));
		}

		/// <summary>Init as the service program runs it, from a folder with no licence.</summary>
		bool InitService(BralatiaConfig config)
		{
			Assert.True(config.Save(Path.Combine(_dir, "VSSActionConfig.xml")));
			BralatiaApp.BaseDirectory = _dir;
			BralatiaApp app = new BralatiaApp();
			// MagicArray is given the framework assembly's public key before Init.
			app.MagicArray = typeof(BralatiaApp).Assembly.GetName().GetPublicKey();
			return app.Init();
		}

		[Fact]
		public void InitStopsAtTheFirstConfigurationError()
		{
			BralatiaConfig config = TestUtil.ValidConfig(_dir);
			// ValidConfig has just written the journal, so deleting it makes the journal path the
			// configuration error Init reports.
			File.Delete(Path.Combine(_dir, "journal.txt"));
			Assert.False(InitService(config));
			Assert.Contains("Journal path \"" + Path.Combine(_dir, "journal.txt") + "\" does not exist.", EventLog());
		}

		[Fact]
		public void InitRefusesToRunWithoutAValidLicence()
		{
			// The configuration is valid, yet Init still fails because _dir holds no licence.
			Assert.False(InitService(TestUtil.ValidConfig(_dir)));
			Assert.Contains("Invalid license file. Please import valid license file.", EventLog());
		}

		[Fact]
		public void InitWithoutABaseDirectoryUsesTheWorkingFolder()
		{
			Assert.True(TestUtil.ValidConfig(_dir).Save(Path.Combine(_dir, "VSSActionConfig.xml")));
			// A new application domain, where BaseDirectory has never been set.
			AppDomain domain = AppDomain.CreateDomain("service", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				// The callback is a static method running in the other domain and cannot see _dir,
				// so the folder is passed as domain data.
				domain.SetData("dir", _dir);
				domain.DoCallBack(InitInTheWorkingFolder);
			}
			finally
			{
				// Unloading in finally ensures the domain is removed even if the callback throws.
				AppDomain.Unload(domain);
			}
			// The other domain logs into the same folder, so its message is read here.
			Assert.Contains("Invalid license file. Please import valid license file.", EventLog());
		}

		static void InitInTheWorkingFolder()
		{
			string dir = (string)AppDomain.CurrentDomain.GetData("dir");
			BRALATIAEventLog.UseLogFile = true;
			BRALATIAEventLog.EventLogDirectory = dir;
			// BaseDirectory is unset in this domain, so Init depends on the working folder set
			// here.
			Directory.SetCurrentDirectory(dir);
			new BralatiaApp().Init();
		}

		[Fact]
		public void StartBeforeInitFails()
		{
			Assert.False(new BralatiaApp().Start());
		}

		[Fact]
		public void LoadFillsMissingListsAndNextUserId()
		{
			string file = Path.Combine(_dir, "config.xml");
			// Only two recipients are given; every other section is absent.
			File.WriteAllText(file, "<vssaction.configuration><recipient id=\"1003\" email=\"a@b.com\" />" +
				"<recipient id=\"1010\" email=\"c@d.com\" /></vssaction.configuration>");
			BralatiaConfig config = BralatiaConfig.Load(file);
			Assert.Empty(config.VssDatabases);
			Assert.Empty(config.DataStores);
			Assert.Empty(config.Services);
			Assert.Empty(config.MessageFormats);
			Assert.Empty(config.Reports);
			Assert.Empty(config.VssUsers);
			// Updated is set once Load has had to fill in absent lists.
			Assert.True(config.Updated);
			// NextUserID is one past the highest loaded id: 1010 + 1 = 1011.
			Assert.Equal(1011, BralatiaConfig.NextUserID);
			Assert.Equal("c@d.com", config.GetEmailFronUserId(1010));
			File.WriteAllText(file, "<vssaction.configuration><vssdatabase name=\"db1\" /></vssaction.configuration>");
			// A database with no ini file property yields an empty string.
			Assert.Equal("", BralatiaConfig.Load(file).GetSrciniFile("db1"));
		}

		[Fact]
		public void ValidateConfigurationNamesTheFirstMissingPart()
		{
			BralatiaConfig config = TestUtil.ValidConfig(_dir);
			// Each step below empties a part that is checked earlier, so each message shows the
			// check order: databases, datastores, an enabled datastore, services, formats, then
			// recipients.
			Assert.Equal("", config.ValidateConfiguration(_dir));
			config.Users = new User[0];
			Assert.Equal("No recipient is configured.", config.ValidateConfiguration(_dir));
			config.MessageFormats = new MessageFormat[0];
			Assert.Equal("No message format is configured.", config.ValidateConfiguration(_dir));
			config.Services = new Service[0];
			Assert.Equal("No service is configured.", config.ValidateConfiguration(_dir));
			// Disabling the only datastore fails the enabled check while the list is still
			// non-empty.
			config.DataStores[0].Enabled = false;
			Assert.Equal("At least one datastore must be enabled.", config.ValidateConfiguration(_dir));
			config.DataStores = new DataStore[0];
			Assert.Equal("No datastore is configured", config.ValidateConfiguration(_dir));
			config.VssDatabases = new Database[0];
			Assert.Equal("No VSS database is configured.", config.ValidateConfiguration(_dir));
		}

		[Fact]
		public void ValidateConfigurationReportsAnEarlierPlugInsError()
		{
			BralatiaConfig config = TestUtil.ValidConfig(_dir);
			Database first = new Database();
			first.Name = "db0";
			first.Assembly = config.VssDatabases[0].Assembly;
			first.Properties = new KeyPair[] { TestUtil.Prop("Journal File", Path.Combine(_dir, "old.txt")), TestUtil.Prop("Event Scan Interval", "1") };
			config.VssDatabases = new Database[] { first, config.VssDatabases[0] };
			// The first database's journal does not exist, so its plug-in error is reported before
			// the valid second database is checked.
			Assert.Equal("Journal path \"" + Path.Combine(_dir, "old.txt") + "\" does not exist.", config.ValidateConfiguration(_dir));
			config.VssDatabases = new Database[] { config.VssDatabases[1] };
			MessageFormat text = new MessageFormat();
			text.Name = "text";
			text.Assembly = config.MessageFormats[0].Assembly;
			// report.xsl is never created, so this format fails its plug-in check ahead of the
			// valid format.
			text.Properties = new KeyPair[] { TestUtil.Prop("Text Style", "PlainText"), TestUtil.Prop("Template File", Path.Combine(_dir, "report.xsl")) };
			config.MessageFormats = new MessageFormat[] { text, config.MessageFormats[0] };
			Assert.Equal("Template file does not exist.", config.ValidateConfiguration(_dir));
		}

		[Fact]
		public void SaveLeavesTheFileAsItWasWhenWritingFails()
		{
			string file = Path.Combine(_dir, "VSSActionConfig.xml");
			BralatiaConfig config = TestUtil.ValidConfig(_dir);
			Assert.True(config.Save(file));
			string saved = File.ReadAllText(file);
			// A name cut off in the middle of a character.
			config.Users[0].LastName = "Lee \uD83D";
			// A lone high surrogate cannot be encoded, so writing fails and Save returns false.
			Assert.False(config.Save(file));
			Assert.Equal(saved, File.ReadAllText(file));
		}

		[Fact]
		public void ValidateDataIntegratyNamesTheFirstMismatch()
		{
			BralatiaConfig config = TestUtil.ValidConfig(_dir);
			Report report = config.Reports[0];
			Assert.Equal("", config.ValidateDataIntegraty());
			report.Policy.Queries[0].VssDatabase = "db9";
			// Checks run from the last list below to the first: reports, service, format,
			// recipients, queries, empty database name, unknown database name.
			Assert.Equal("Invalid VSS database name in report \"weekly\".", config.ValidateDataIntegraty());
			report.Policy.Queries[0].VssDatabase = "";
			Assert.Equal("Empty VSS database name in report/query \"weekly/q1\".", config.ValidateDataIntegraty());
			report.Policy.Queries = new Policy.Query[0];
			Assert.Equal("No query is defined in report \"weekly\".", config.ValidateDataIntegraty());
			report.Recipients = "";
			Assert.Equal("There is no recipient for report \"weekly\".", config.ValidateDataIntegraty());
			// Only "html" is configured, so "text" does not match any format.
			report.MessageFormat = "text";
			Assert.Equal("Invalid message format in report \"weekly\".", config.ValidateDataIntegraty());
			report.ActiveService = "fax";
			Assert.Equal("Invalid service name in report \"weekly\".", config.ValidateDataIntegraty());
			config.Reports = new Report[0];
			Assert.Equal("No report is configured.", config.ValidateDataIntegraty());
		}

		[Fact]
		public void DueTimeCountsToTheNextDailyOrWeeklyRun()
		{
			Report report = new Report();
			int now = (int)DateTime.Now.TimeOfDay.TotalSeconds;
			report.Frequency = ReportFrequency.Daily;
			// Two hours ahead, wrapping at midnight: at 23:00, now is 82800, and (82800 + 7200) %
			// 86400 gives 3600.
			report.Time = (now + 7200) % (24 * 3600);
			// The two-second slack covers clock ticks between reading now and the call.
			Assert.InRange(report.DueTimeFromNow(), 7198, 7200);
			// A weekly report due yesterday at this time runs again in six days.
			report.Frequency = ReportFrequency.Weekly;
			report.Day = (int)DateTime.Now.AddDays(-1).DayOfWeek;
			report.Time = now;
			// Yesterday's weekday at the current time falls due again six days from now.
			Assert.InRange(report.DueTimeFromNow(), 6 * 24 * 3600 - 2, 6 * 24 * 3600);
			report.Frequency = ReportFrequency.RealTime;
			Assert.Equal(0, report.DueTimeFromNow());
		}

		[Fact]
		public void ResetTimeIntervalCoversTheReportPeriod()
		{
			Report report = new Report();
			// Each case pairs a frequency with the report period it should cover.
			foreach (object[] c in new object[][] { new object[] { ReportFrequency.RealTime, TimeSpan.FromHours(1) },
				new object[] { ReportFrequency.Daily, TimeSpan.FromDays(1) }, new object[] { ReportFrequency.Weekly, TimeSpan.FromDays(7) } })
			{
				report.Frequency = (ReportFrequency)c[0];
				report.ResetTimeInterval();
				// The interval ends ten minutes from now.
				TimeSpan span = report.Policy.EndTime - report.Policy.StartTime;
				// The interval is the period plus the ten minutes, with six seconds of slack.
				Assert.InRange(span, (TimeSpan)c[1] + TimeSpan.FromMinutes(10), (TimeSpan)c[1] + TimeSpan.FromMinutes(10.1));
				Assert.InRange(report.Policy.EndTime, DateTime.Now.AddMinutes(9.9), DateTime.Now.AddMinutes(10));
			}
		}

		[Fact]
		public void GetRecipientIdsReadsTheSeparatedIds()
		{
			Report report = new Report();
			report.Recipients = "1001;1002; ";
			// The blank trailing piece after the last separator is skipped.
			Assert.Equal(new[] { 1001, 1002 }, report.GetRecipientIds());
			report.Recipients = "1001;x";
			// A piece that is not a number becomes 0 and stays in the result.
			Assert.Equal(new[] { 1001, 0 }, report.GetRecipientIds());
		}
	}
}
