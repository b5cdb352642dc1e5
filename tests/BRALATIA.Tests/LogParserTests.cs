/*
 * Drives VssLogParser over journal files written with TestUtil.JournalEntry. Each parser gets the
 * Journal File and Event Scan Interval properties and a NewData handler that records every batch
 * in _received. Tick calls the private timer handler directly, so the test decides when the
 * journal is read instead of waiting for the interval. The tests call Init and Start before
 * ticking and Stop and UnInit in finally. They cover entries added across ticks, an entry cut off
 * mid-write, Init and Validate failures and listing users from folders.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using BRALATIA.Framework.DataStore;
using BRALATIA.Framework.Parsers;
using BRALATIA.LogParser;
using Xunit;

namespace BralatiaTests
{
	public class LogParserTests
	{
		readonly List<Entry[]> _received = new List<Entry[]>();

		/// <summary>Set up as BralatiaApp sets up a parser.</summary>
		VssLogParser NewParser(string journal, string interval)
		{
			VssLogParser parser = new VssLogParser();
			parser.Name = "db1";
			parser.Properties = new NameValueCollection();
			parser.Properties.Add("Journal File", journal);
			parser.Properties.Add("Event Scan Interval", interval);
			// Each raised batch is appended to _received, so its count equals the number of
			// NewData events.
			parser.NewData += delegate(object sender, NewDataEventArgs e) { _received.Add(e.EntryData); return true; };
			return parser;
		}

		/// <summary>Runs the work of one timer tick.</summary>
		static void Tick(VssLogParser parser)
		{
			// Both handler arguments are passed as null.
			typeof(VssLogParser).GetMethod("m_timer_Elapsed", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(parser, new object[] { null, null });
		}

		[Fact]
		public void TickReportsNewJournalEntries()
		{
			string journal = Path.Combine(TestUtil.TempDir(), "journal.txt");
			File.WriteAllText(journal, TestUtil.JournalEntry("$/Proj/a.cs", 5, "alice", "Checked in", "Fixed the build") +
				TestUtil.JournalEntry("$/Proj", 2, "bob", "b.cs added", null));
			VssLogParser parser = NewParser(journal, "1");
			Assert.True(parser.Init());
			Assert.True(parser.Start());
			try
			{
				// The first tick reports both journal entries as one batch, in file order.
				Tick(parser);
				Assert.Single(_received);
				Entry[] entries = _received[0];
				Assert.Equal(2, entries.Length);
				Assert.Equal("$/Proj/a.cs", entries[0].Path);
				Assert.Equal(5, entries[0].Version);
				Assert.Equal("alice", entries[0].User);
				Assert.Equal("Checked in", entries[0].Action);
				Assert.Equal("Fixed the build", entries[0].Comment);
				Assert.Equal("db1", entries[0].VssName);
				Assert.Equal("12/01/04 5:28p", entries[0].VssDateTime);
				Assert.Equal("b.cs added", entries[1].Action);
				// An entry written without a comment yields an empty Comment, not null.
				Assert.Equal("", entries[1].Comment);

				// Only the appended entry comes in the next batch, so the parser resumes where the
				// last tick stopped reading.
				File.AppendAllText(journal, TestUtil.JournalEntry("$/Proj/c.cs", 1, "carol", "Deleted", "gone"));
				Tick(parser);
				Assert.Equal(2, _received.Count);
				Assert.Single(_received[1]);
				Assert.Equal("$/Proj/c.cs", _received[1][0].Path);
			}
			finally
			{
				parser.Stop();
				parser.UnInit();
			}
		}

		[Fact]
		public void EntryStillBeingWrittenIsReadOnceComplete()
		{
			string journal = Path.Combine(TestUtil.TempDir(), "journal.txt");
			string second = TestUtil.JournalEntry("$/Proj/b.cs", 2, "bob", "Checked in", "later");
			// The file ends with the first 20 characters of the second entry, as if the journal
			// were still being written.
			File.WriteAllText(journal, TestUtil.JournalEntry("$/Proj/a.cs", 1, "alice", "Checked in", null) + second.Substring(0, 20));
			VssLogParser parser = NewParser(journal, "1");
			Assert.True(parser.Init());
			Assert.True(parser.Start());
			try
			{
				// This tick reports the complete first entry only. After the rest is appended, the
				// next tick reports the second entry whole, comment included.
				Tick(parser);
				File.AppendAllText(journal, second.Substring(20));
				Tick(parser);
				Assert.Equal(2, _received.Count);
				Assert.Equal("$/Proj/b.cs", _received[1][0].Path);
				Assert.Equal("later", _received[1][0].Comment);
			}
			finally
			{
				parser.Stop();
				parser.UnInit();
			}
		}

		[Fact]
		public void InitFailsForMissingJournalOrBadInterval()
		{
			string dir = TestUtil.TempDir();
			Assert.False(NewParser(Path.Combine(dir, "missing.txt"), "1").Init());
			string journal = Path.Combine(dir, "journal.txt");
			File.WriteAllText(journal, "");
			// An interval of 0 and one that is not a number both make Init fail, even with an
			// existing journal.
			Assert.False(NewParser(journal, "0").Init());
			Assert.False(NewParser(journal, "often").Init());
		}

		[Fact]
		public void ValidateReportsNameAndJournalErrors()
		{
			string missing = Path.Combine(TestUtil.TempDir(), "missing.txt");
			VssLogParser parser = NewParser(missing, "1");
			// Validate reports one problem at a time. The name is checked before an empty journal
			// path, and an empty path before a missing file.
			Assert.Equal("Journal path \"" + missing + "\" does not exist.", parser.Validate());
			parser.Properties.Set("Journal File", "");
			Assert.Equal("Journal path can not be empty.", parser.Validate());
			parser.Name = "";
			Assert.Equal("VSS database name can not be empty.", parser.Validate());
		}

		[Fact]
		public void GetVSSUsersListsTheUserFolders()
		{
			string dir = TestUtil.TempDir();
			// Each folder under users beside srcsafe.ini is listed as a user; the ini file itself
			// is never created.
			Directory.CreateDirectory(Path.Combine(dir, "users", "alice"));
			Directory.CreateDirectory(Path.Combine(dir, "users", "bob"));
			VssLogParser parser = NewParser("", "1");
			parser.Properties.Add("Srcsafe Ini File", Path.Combine(dir, "srcsafe.ini"));
			string[] users = parser.GetVSSUsers();
			// Sorted because the test does not rely on the order GetVSSUsers returns.
			Array.Sort(users);
			Assert.Equal(new[] { "alice", "bob" }, users);
		}
	}
}
