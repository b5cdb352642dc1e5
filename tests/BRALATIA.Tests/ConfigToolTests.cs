/*
 * Drives the configuration tool's forms and helpers through their controls, with TestUtil building
 * a valid configuration in a temporary folder and finding controls by name. The constructor adds a
 * second user to that configuration, and the recipient and property-list tests rely on it.
 * StartTool points FormConfig's private static file paths at the temporary folder by reflection
 * before opening the tool. Answer lets a test drive modal dialogs that would otherwise block the
 * call that opens them. Dispose disposes every form still open after each test, and the WinService
 * test restores PATH when it ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BRALATIA.Framework.Configuration;
using BRALATIA.Framework.DataStore;
using BRALATIAConfig;
using Xunit;

namespace BralatiaTests
{
	public class ConfigToolTests : IDisposable
	{
		readonly string _dir = TestUtil.TempDir();
		readonly BralatiaConfig _config;

		public ConfigToolTests()
		{
			// Keeps the first configured user, ID 1001, and adds a second with ID 1002, so a
			// recipient list such as "1002;1001" can name two users.
			_config = TestUtil.ValidConfig(_dir);
			User bob = new User();
			bob.ID = 1002;
			bob.FirstName = "Bob";
			bob.LastName = "Ray";
			bob.Email = "bob@example.com";
			_config.Users = new User[] { _config.Users[0], bob };
		}

		public void Dispose()
		{
			// ToArray copies the open forms first, so the loop walks a fixed list while disposing
			// changes Application.OpenForms.
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				form.Dispose();
		}

		static string[] Rows(ListView list)
		{
			// Turns each row into "first column=second column", the shape the assertions compare
			// against, for example "SMTP Host=localhost".
			return list.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + "=" + i.SubItems[1].Text).ToArray();
		}

		/// <summary>Starts the tool on the files in _dir, with the plug-ins of the build.</summary>
		FormConfig StartTool()
		{
			// FormConfig keeps its base directory and its configuration, backup and licence paths
			// in private static fields. Setting them before construction makes the tool load the
			// build's plug-ins from BinDir and its files from _dir. Because the fields are static,
			// these values stay set for any later FormConfig in the process.
			foreach (string[] field in new string[][] { new[] { "_baseDirectory", TestUtil.BinDir },
				new[] { "_configFile", Path.Combine(_dir, "VSSActionConfig.xml") }, new[] { "_configFileBackup", Path.Combine(_dir, "VSSActionConfigBackup.xml") },
				new[] { "_licenseFile", Path.Combine(_dir, "VSSActionLicense.xml") } })
				typeof(FormConfig).GetField(field[0], BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, field[1]);
			FormConfig form = new FormConfig();
			// WithMessageBoxesClosed closes the message boxes raised during the call and returns
			// their count. Starting the tool here must raise exactly one.
			Assert.Equal(1, TestUtil.WithMessageBoxesClosed(() => form.Show()));
			return form;
		}

		/// <summary>
		/// Runs the action while a timer hands each modal window that opens to the next answer;
		/// any window past the last answer is closed.
		/// </summary>
		static void Answer(Action action, params Action<Form>[] answers)
		{
			// Counts the answers used. The final assertion compares it with answers.Length, so a
			// test fails if an expected dialog never opened.
			int next = 0;
			Timer timer = new Timer();
			timer.Interval = 200;
			// This Windows Forms timer ticks through the message loop, which keeps running inside
			// a modal ShowDialog. The handler can therefore act on a dialog while action is still
			// blocked in it.
			timer.Tick += delegate
			{
				// LastOrDefault picks the most recently opened modal form, so a dialog opened from
				// another dialog is answered before its owner.
				Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
				if (modal != null && next < answers.Length)
					answers[next++](modal);
				else if (modal != null)
					modal.Close();
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				// Disposing stops the timer even when action throws, so no later tick acts on
				// another test's forms.
				timer.Dispose();
			}
			Assert.Equal(answers.Length, next);
		}

		[Fact]
		public void ToolStartsWithTheConfigurationTreeAndLicenceLock()
		{
			// As if started from a folder holding the plug-ins and only a configuration backup.
			File.Copy(Path.Combine(TestUtil.BinDir, "VSSActionConfig.xml"), Path.Combine(_dir, "VSSActionConfigBackup.xml"));
			// With only the backup present, the test expects the tool to leave a
			// VSSActionConfig.xml in _dir.
			FormConfig form = StartTool();
			Assert.True(File.Exists(Path.Combine(_dir, "VSSActionConfig.xml")));
			TreeView tree = TestUtil.Find<TreeView>(form, "treeViewReports");
			Assert.Equal(new[] { "VSS Databases", "Datastores", "Services", "Message Formats", "Recipients", "Reports" },
				tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());

			// Nodes[2] is Services. Selecting its first child fills listViewProperty with that
			// service's properties.
			tree.SelectedNode = tree.Nodes[2].Nodes[0];
			Assert.Contains("SMTP Host=localhost", Rows(TestUtil.Find<ListView>(form, "listViewProperty")));
			// Without a valid licence no edit or server command is enabled.
			Assert.All(TestUtil.Find<ToolBar>(form, "toolBarMain").Buttons.Cast<ToolBarButton>().Where(b => b.Tag != null), b => Assert.False(b.Enabled));
		}

		[Fact]
		public void NewReportWithATakenNameIsDroppedOrRenamed()
		{
			// As after adding two reports and deleting the first.
			_config.Reports[0].Name = "New Report 2";
			Assert.True(_config.Save(Path.Combine(_dir, "VSSActionConfig.xml")));
			FormConfig form = StartTool();
			TreeNode reports = TestUtil.Find<TreeView>(form, "treeViewReports").Nodes[5];
			// DoNodeAdd is private and opens dialogs modally, which is why each call runs inside
			// Answer.
			MethodInfo add = typeof(FormConfig).GetMethod("DoNodeAdd", BindingFlags.NonPublic | BindingFlags.Instance);
			// Setting DialogResult on a modal form closes it and makes ShowDialog return that
			// value.
			Action<Form> cancel = f => f.DialogResult = DialogResult.Cancel;
			Func<string[]> names = () => reports.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();

			// Cancel in the editor and at the duplicate name warning: only the new report goes.
			Answer(() => add.Invoke(form, new object[] { reports }), cancel, cancel);
			Assert.Equal(new[] { "New Report 2" }, names());

			// OK at the warning and a new name in the editor it reopens: the new report stays.
			Answer(() => add.Invoke(form, new object[] { reports }), cancel, f => f.DialogResult = DialogResult.OK, f =>
			{
				// The third dialog is the reopened editor. A name no other report has lets OK go
				// through.
				TestUtil.Find<TextBox>(f, "textBoxName").Text = "New Report 3";
				TestUtil.Find<Button>(f, "buttonOK").PerformClick();
			});
			Assert.Equal(new[] { "New Report 2", "New Report 3" }, names());
		}

		[Fact]
		public void PropertyListShowsReportAndQueryFields()
		{
			ReportListView list = new ReportListView();
			list.BralatiaConfig = _config;
			Report report = _config.Reports[0];
			// Day 2 is shown as Tuesday. Time counts seconds after midnight: 9*3600 + 30*60 =
			// 34200, shown as 09:30:00.
			report.Day = 2;
			report.Time = 9 * 3600 + 30 * 60;
			// Recipients are user IDs joined by semicolons. The list shows each as "Last, First"
			// in stored order, so 1002, the user added in the constructor, comes first.
			report.Recipients = "1002;1001";
			list.PopulateReportView(report);
			Assert.Equal(new[] { "Name=weekly", "Service=mail", "Message Format=html", "Frequency=Weekly", "Day=Tuesday",
				"Time=09:30:00", "Recipients=Ray, Bob; Lee, Ann" }, Rows(list));

			// Clears the report rows so the query rows are the only ones compared.
			list.ClearItems();
			Policy.Query query = report.Policy.Queries[0];
			// Event is a VssAction flag mask. The list shows each set flag's label followed by ";
			// ".
			query.Event = (int)(VssAction.CheckedIn | VssAction.Deleted);
			list.PopulateQueryView(query);
			Assert.Equal(new[] { "Name=q1", "VSS Database=db1", "Project=$/", "Recursive=False", "Events=Checked in; Deleted;" }, Rows(list));
		}

		[Fact]
		public void ReportEditorWritesBackOnOkOnly()
		{
			Report report = _config.Reports[0];
			// Cancel runs first, so its assertions see the report untouched. OK then writes the
			// same edits back.
			foreach (string button in new[] { "buttonCancel", "buttonOK" })
			{
				ReportEditor editor = new ReportEditor();
				editor.BralatiaConfig = _config;
				editor.Report = report;
				editor.Show();
				TestUtil.Find<TextBox>(editor, "textBoxName").Text = "daily";
				// Index 1 of the frequency list is Daily, as the later assertion shows.
				TestUtil.Find<ComboBox>(editor, "comboBoxFrequency").SelectedIndex = 1;
				// Only the time of day is stored: 18 hours becomes 18*3600 = 64800 seconds.
				TestUtil.Find<DateTimePicker>(editor, "dateTimePickerTime").Value = DateTime.Today.AddHours(18);
				// Checking the second recipient row adds user 1002 after the existing 1001, giving
				// "1001;1002".
				TestUtil.Find<ListView>(editor, "listViewRecipients").Items[1].Checked = true;
				TestUtil.Find<Button>(editor, button).PerformClick();
				if (button == "buttonCancel")
				{
					Assert.Equal("weekly", report.Name);
					Assert.Equal("1001", report.Recipients);
				}
			}
			Assert.Equal("daily", report.Name);
			Assert.Equal(ReportFrequency.Daily, report.Frequency);
			Assert.Equal(18 * 3600, report.Time);
			Assert.Equal("mail", report.ActiveService);
			Assert.Equal("1001;1002", report.Recipients);
		}

		[Fact]
		public void UserEditorRefusesMalformedAddress()
		{
			User user = _config.Users[0];
			UserEditor editor = new UserEditor();
			editor.User = user;
			editor.Show();
			// A malformed address must raise one message box, leave DialogResult other than OK and
			// keep the user's old address.
			TestUtil.Find<TextBox>(editor, "textBoxEmail").Text = "ann at example";
			Assert.Equal(1, TestUtil.WithMessageBoxesClosed(() => TestUtil.Find<Button>(editor, "buttonOK").PerformClick()));
			Assert.NotEqual(DialogResult.OK, editor.DialogResult);
			Assert.Equal("ann@example.com", user.Email);
		}

		QueryEditor NewQueryEditor(Policy.Query query)
		{
			QueryEditor editor = new QueryEditor();
			editor.BralatiaConfig = _config;
			editor.Query = query;
			editor.Show();
			return editor;
		}

		[Fact]
		public void QueryEditorChecksAndSavesTheEventMask()
		{
			Policy.Query query = _config.Reports[0].Policy.Queries[0];
			query.Event = (int)(VssAction.CheckedIn | VssAction.Deleted);
			QueryEditor editor = NewQueryEditor(query);
			ListView actions = TestUtil.Find<ListView>(editor, "listViewAction");
			// The checked rows follow the mask's two set flags.
			Assert.Equal(new[] { "Checked in", "Deleted" }, actions.CheckedItems.Cast<ListViewItem>().Select(i => i.Text).ToArray());
			actions.Items.Cast<ListViewItem>().First(i => i.Text == "Added").Checked = true;
			actions.Items.Cast<ListViewItem>().First(i => i.Text == "Deleted").Checked = false;
			TestUtil.Find<Button>(editor, "buttonOK").PerformClick();
			// Checking Added and unchecking Deleted swaps Deleted for Added in the saved mask.
			Assert.Equal((int)(VssAction.CheckedIn | VssAction.Added), query.Event);
		}

		[Fact]
		public void ExplorerSelectionFillsTheQueryProject()
		{
			// VssExp.Open reads only the Journal_File line of srcsafe.ini, then builds the tree
			// from the $/ paths in that journal.
			File.WriteAllText(Path.Combine(_dir, "journal.txt"), TestUtil.JournalEntry("$/Proj/src/a.cs", 3, "alice", "Checked in", null));
			File.WriteAllText(Path.Combine(_dir, "srcsafe.ini"), "Data_Path = data\r\nJournal_File = journal.txt\r\n");
			QueryEditor editor = NewQueryEditor(_config.Reports[0].Policy.Queries[0]);
			TestUtil.Find<Button>(editor, "buttonBrowse").PerformClick();
			VssExplorer.VssExp explorer = editor.VssExp;
			TreeView tree = explorer.Controls.OfType<TreeView>().First();
			// Walks $/, then Proj, then src. The selected node's Tag is "$/Proj/src".
			tree.SelectedNode = tree.Nodes[0].Nodes[0].Nodes[0];
			// The explorer's first Button is Select. Clicking it raises DataSelected with the
			// node's Tag as Project, and the editor copies that into textBoxProject.
			explorer.Controls.OfType<Button>().First().PerformClick();
			Assert.Equal("$/Proj/src", TestUtil.Find<TextBox>(editor, "textBoxProject").Text);
		}

		[Fact]
		public void WinServiceInstallsQueriesAndUninstallsThroughSc()
		{
			string path = Environment.GetEnvironmentVariable("PATH");
			// Puts the stubs folder beside the build output ahead of the rest of PATH, so a
			// program there is found before one of the same name further along.
			Environment.SetEnvironmentVariable("PATH", Path.Combine(TestUtil.BinDir, "..", "stubs") + Path.PathSeparator + path);
			Environment.SetEnvironmentVariable("SC_STUB_DIR", _dir);
			try
			{
				// Each of Install and UnInstall succeeds once and fails when repeated. A service
				// that is installed but not started reports not running.
				Assert.True(WinService.Install());
				Assert.False(WinService.Install());
				Assert.False(WinService.IsRuning());
				Assert.True(WinService.UnInstall());
				Assert.False(WinService.UnInstall());
			}
			finally
			{
				// Restores PATH and clears SC_STUB_DIR even when an assertion fails, since both
				// are process-wide.
				Environment.SetEnvironmentVariable("PATH", path);
				Environment.SetEnvironmentVariable("SC_STUB_DIR", null);
			}
		}
	}
}
