using BRALATIA.Framework.Configuration;
using BRALATIA.Framework.DataStore;

namespace BRALATIA.Framework
{
	/// <summary>
	/// A report and the entries to send in it, queued for the service thread.
	/// </summary>
	public class ReportQueueData
	{
		public Report report;
		public Entry[] data;

		public ReportQueueData(Report report, Entry[] data)
		{
			this.report = report;
			this.data = data;
		}
	}
}
