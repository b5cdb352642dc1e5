/*
 * Tests XMLDataStore's persistence, validation and querying, and BaseDataStore's static FilteData
 * and CreateInstance, over one fixed set of six entries. NewStore sets a store's name and its
 * file-path property. NewPolicy builds a policy whose first query carries the database, project
 * and event mask. The entries are ordered oldest first, with times relative to a single captured
 * Now, so each filter case picks out known entries. NoteStore is a datastore in this test assembly
 * for CreateInstance to find.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using BRALATIA.DataStore;
using BRALATIA.Framework.Configuration;
using BRALATIA.Framework.DataStore;
using Xunit;

namespace BralatiaTests
{
	public class DataStoreTests
	{
		/// <summary>
		/// One captured time keeps every entry's age and every policy window consistent within a
		/// run.
		/// </summary>
		static readonly DateTime Now = DateTime.Now;

		static XMLDataStore NewStore(string name, string dir)
		{
			XMLDataStore store = new XMLDataStore();
			store.Name = name;
			store.Properties = new NameValueCollection();
			// The directory need not exist yet; the first test checks that Connect creates it.
			store.Properties.Add("Datastore File Path", dir);
			return store;
		}

		static Policy NewPolicy(string vss, string project, VssAction events, DateTime start, DateTime end)
		{
			Policy policy = new Policy();
			policy.Queries[0].VssDatabase = vss;
			policy.Queries[0].Project = project;
			policy.Queries[0].Event = (int)events;
			policy.StartTime = start;
			policy.EndTime = end;
			return policy;
		}

		// Oldest first, as the parser hands them on.
		static readonly Entry[] Entries = {
			TestUtil.NewEntry("db1", "$/Proj/old.cs", "Checked in", "alice", Now.AddDays(-3)),
			TestUtil.NewEntry("db2", "$/Proj/other.cs", "Checked in", "alice", Now.AddHours(-2)),
			TestUtil.NewEntry("db1", "$/Web/page.htm", "Checked in", "bob", Now.AddHours(-2)),
			TestUtil.NewEntry("db1", "$/Proj/gone.cs", "Deleted", "bob", Now.AddHours(-1)),
			TestUtil.NewEntry("db1", "$/Project/b.cs", "Checked in", "dave", Now.AddMinutes(-30)),
			TestUtil.NewEntry("db1", "$/Proj/a.cs", "Checked in", "carol", Now.AddMinutes(-5)) };

		[Fact]
		public void StoreKeepsEntriesAndReadPositionAcrossInstances()
		{
			string dir = Path.Combine(TestUtil.TempDir(), "store");
			XMLDataStore store = NewStore("events", dir);
			Assert.True(store.Connect());
			Assert.True(Directory.Exists(dir));
			ParserInfo info = new ParserInfo();
			info.Name = "db1";
			info.RawDataLength = 4200;
			info.UpdateTime = new DateTime(2004, 2, 28, 17, 28, 0);
			// The cached entries and parser info are checked on disk only after Update, in files
			// named after the store.
			store.CacheData(Entries, info);
			Assert.True(store.Update());
			Assert.True(File.Exists(Path.Combine(dir, "events.xml")));
			Assert.True(File.Exists(Path.Combine(dir, "events.xsd")));

			XMLDataStore reopened = NewStore("events", dir);
			Assert.True(reopened.Connect());
			// Of the db1 entries under $/Proj in the last day, only a.cs matches. old.cs is three
			// days old. $/Project/b.cs lies outside $/Proj even though its text starts with it.
			// gone.cs is a deletion.
			Entry[] found = reopened.QueryData(NewPolicy("db1", "$/Proj", VssAction.CheckedIn, Now.AddDays(-1), Now));
			Assert.Single(found);
			Assert.Equal("$/Proj/a.cs", found[0].Path);
			Assert.Equal("carol", found[0].User);
			Assert.Equal("comment of $/Proj/a.cs", found[0].Comment);
			found = reopened.QueryData(NewPolicy("db1", "$/Proj", VssAction.CheckedIn | VssAction.Deleted, Now.AddDays(-1), Now));
			// Adding Deleted brings in gone.cs. Results come newest first: a.cs at -5 minutes,
			// then gone.cs at -1 hour.
			Assert.Equal(new[] { "$/Proj/a.cs", "$/Proj/gone.cs" }, Array.ConvertAll(found, e => e.Path));

			ParserInfo saved = reopened.GetParserInfo("db1");
			Assert.Equal("db1", saved.Name);
			Assert.Equal(4200, saved.RawDataLength);
			Assert.Equal(info.UpdateTime, saved.UpdateTime);
			// An unknown database gives a ParserInfo with an empty Name, not null.
			Assert.Equal("", reopened.GetParserInfo("db9").Name);
		}

		[Fact]
		public void ValidateReportsNameAndPathErrors()
		{
			string dir = TestUtil.TempDir();
			Assert.Equal("", NewStore("events", dir).Validate());
			Assert.Equal("Datastore name can not be empty.", NewStore("", dir).Validate());
			Assert.Equal("Datastore file path can not be empty.", NewStore("events", "").Validate());
			Assert.Equal("Datastore file path does not exist.", NewStore("events", Path.Combine(dir, "none")).Validate());
		}

		[Fact]
		public void FilteDataAppliesEachPartOfThePolicy()
		{
			DateTime start = Now.AddDays(-1), end = Now;
			Func<Policy, string[]> paths = p => Array.ConvertAll(BaseDataStore.FilteData(Entries, p), e => e.Path);
			// Only one entry belongs to db2, and VssAction.All lets any action through.
			Assert.Equal(new[] { "$/Proj/other.cs" }, paths(NewPolicy("db2", "$/", VssAction.All, start, end)));
			Assert.Equal(new[] { "$/Proj/gone.cs" }, paths(NewPolicy("db1", "$/", VssAction.Deleted, start, end)));
			Assert.Equal(new[] { "$/Web/page.htm" }, paths(NewPolicy("db1", "$/Web", VssAction.All, start, end)));
			Assert.Equal(new[] { "$/Proj/a.cs" }, paths(NewPolicy("db1", "$/Proj", VssAction.CheckedIn, start, end)));
			// A window from four days ago to two days ago holds only old.cs.
			Assert.Equal(new[] { "$/Proj/old.cs" }, paths(NewPolicy("db1", "$/Proj", VssAction.CheckedIn, Now.AddDays(-4), Now.AddDays(-2))));
			// A start later than the end makes FilteData return null rather than an empty array.
			Assert.Null(BaseDataStore.FilteData(Entries, NewPolicy("db1", "$/", VssAction.All, end, start)));
		}

		[Fact]
		public void CreateInstancePassesOverInterfacesInThePlugIn()
		{
			// The test assembly declares INoted before NoteStore. CreateInstance must pass over
			// the interface and return the datastore.
			Assert.IsType<NoteStore>(BaseDataStore.CreateInstance(typeof(NoteStore).Assembly.Location));
		}
	}

	/// <summary>A plug-in's own interface, declared before its datastore.</summary>
	public interface INoted { }

	/// <summary>
	/// A minimal BaseDataStore whose overrides do nothing, so CreateInstance has a concrete type to
	/// find.
	/// </summary>
	public class NoteStore : BaseDataStore
	{
		public override bool Connect() { return true; }
		public override bool Update() { return true; }
		public override void DisConnect() { }
		public override void CacheData(Entry[] entryData, ParserInfo info) { }
		public override Entry[] QueryData(Policy policy) { return null; }
		public override ParserInfo GetParserInfo(string VssName) { return null; }
	}
}
