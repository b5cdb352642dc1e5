/*
 * Two enums with matching members and values; report scheduling compares against ReportFrequency.
 */
namespace BRALATIA.Framework.Configuration
{
	public enum ReportFrequency
	{
		RealTime = 1,
		Daily = 2,
		Weekly = 3
	};

	public enum Frequecy
	{
		RealTime = 1,
		Daily = 2,		
		Weekly = 3
	}
}
