/*
 * Fills a two-column details list with property and value rows for whatever item the caller
 * selects. Data store, database, service and format views share one routine that lists the
 * section's name and its properties; user, report and query views write their own fields. Rows are
 * only ever added, so the caller must clear the list before showing another item.
 */
using System;
using System.Windows.Forms;
using BRALATIA.Framework.Configuration;
using BRALATIA.Framework.DataStore;

namespace BRALATIAConfig
{
	/// <summary>
	/// The property list beside the configuration tree: one row for each field of the selected
	/// item, with its name and its value.
	/// </summary>
	public class ReportListView : System.Windows.Forms.ListView
	{
		private BralatiaConfig _bralatiaConfig = null;

		public ReportListView()
		{
			this.View = System.Windows.Forms.View.Details;
			this.Columns.Add("Property", 150, HorizontalAlignment.Left);
			this.Columns.Add("Value", 330, HorizontalAlignment.Left);
		}

		/// <summary>
		/// The configuration whose recipients name the recipients of a report.
		/// </summary>
		public BralatiaConfig BralatiaConfig
		{
			// Without it, reports show an empty Recipients value.
			set { _bralatiaConfig = value; }
		}

		public void ClearItems()
		{
			this.Items.Clear();
		}

		public void PopulateDataStoreView(DataStore dataStore)
		{
			PopulateSectionView(dataStore);
		}

		public void PopulateDatabaseView(Database database)
		{
			PopulateSectionView(database);
		}

		public void PopulateServiceView(Service service)
		{
			PopulateSectionView(service);
		}

		public void PopulateFormatView(MessageFormat messageFormat)
		{
			PopulateSectionView(messageFormat);
		}

		public void PopulateUserView(User user)
		{
			AddRow("First Name", user.FirstName);
			AddRow("Last Name", user.LastName);
			AddRow("E-mail", user.Email);
		}

		public void PopulateReportView(Report report)
		{
			AddRow("Name", report.Name);
			AddRow("Service", report.ActiveService);
			AddRow("Message Format", report.MessageFormat);
			// Frequency appears as the enum member's name.
			AddRow("Frequency", report.Frequency.ToString());
			// Day counts from Sunday, as Report.DueTimeFromNow does; only weekly reports use it.
			if(report.Frequency == ReportFrequency.Weekly)
				AddRow("Day", ((DayOfWeek)report.Day).ToString());
			AddRow("Time", Report.TimeString(report.Time));

			string recipients = "";
			int[] ids = report.GetRecipientIds();
			// Ids with no matching user are skipped rather than shown.
			for(int i = 0; _bralatiaConfig != null && i < ids.Length; i++)
			{
				User user = _bralatiaConfig.FindUser(ids[i]);
				if(user != null)
					recipients += user.LastName + ", " + user.FirstName + "; ";
			}
			// Trims the trailing separator, so "Lee, Bo; Smith, Ann; " becomes "Lee, Bo; Smith,
			// Ann".
			AddRow("Recipients", recipients.TrimEnd(' ', ';'));
		}

		public void PopulateQueryView(Policy.Query query)
		{
			AddRow("Name", query.Name);
			AddRow("VSS Database", query.VssDatabase);
			AddRow("Project", query.Project);
			AddRow("Recursive", query.Recursive.ToString());
			AddRow("Events", VssActionString.ActionsToString(query.Event));
		}

		private void PopulateSectionView(BaseSection section)
		{
			AddRow("Name", section.Name);
			// A section with null Properties shows only its Name row.
			for(int i = 0; section.Properties != null && i < section.Properties.Length; i++)
				AddRow(section.Properties[i].Name, section.Properties[i].Value);
		}

		private void AddRow(string property, string value)
		{
			// Each row is one item whose first text is the property and whose subitem is the
			// value, matching the two columns added in the constructor.
			this.Items.Add(new ListViewItem(new string[] { property, value }));
		}
	}
}
