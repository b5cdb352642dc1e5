/*
 * Each static Log overload forwards to private WriteLog, supplying an empty message when none is
 * given and true as the location flag unless the caller passes one.
 */
using BRALATIA.Framework;
using BRALATIA.Framework.Configuration;
using BRALATIA.Framework.DataStore;

namespace BRALATIA.Framework
{
	/// <summary>
	/// Summary description for BRALATIADebugLog.
	/// </summary>
	public sealed class BRALATIADebugLog
	{
		static public void Log()
		{
			WriteLog("", true);
		}

		static public void Log(string logMessage)
		{
			WriteLog(logMessage, true);
		}

		static public void Log(string logMessage, bool LocationInfo)
		{
			WriteLog(logMessage, LocationInfo);
		}

		static private void WriteLog (string logMessage, bool CallStackInfo)
		{	
		}
	}
}
