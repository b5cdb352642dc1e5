/*
 * Static logger whose state is shared by the whole process. WriteEntry sends a message to the
 * system event log under a fixed source or, once UseLogFile is true, appends a tab-separated line
 * to a file under EventLogDirectory. An exception from either path is caught, and its message is
 * appended to a separate error file in the same directory, where write failures are swallowed. Set
 * EventLogDirectory before enabling file output: with an empty directory, Path.Combine returns the
 * bare file name, which resolves against the process's current directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Security.Permissions;

namespace BRALATIA.Framework
{
    /// <summary>
    /// Summary description for BRALATIAEventLog.
    /// </summary>
    public sealed class BRALATIAEventLog
    {
        // default for use log file
        static private string _eventLogSource = "VSSActionService";
        static private bool _logToLogFile = false;
        static private string _eventLogFile = "VSSActionEventLog.log";
        static private string _errorFile = "VSSActionError.log";

        static private string _eventLogDirectory = "";

        #region public status

        static public bool UseLogFile
        {
            get { return _logToLogFile; }
            set { _logToLogFile = value; }
        }

        static public string EventLogDirectory
        {
            get { return _eventLogDirectory; }
            // The new path is stored even when it cannot be created. The creation error is
            // swallowed, and later file writes then fail inside LogToFile's own catch.
            set 
            {
                _eventLogDirectory = value; 
                if (!Directory.Exists(_eventLogDirectory))
                {
                    try
                    {
                        Directory.CreateDirectory(_eventLogDirectory);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #endregion

        #region public static members

        static public void WriteEntry(string message)
        {
            try
            {
                if (_logToLogFile)
                {
                    string logMsg = "";
                    // The short date and time formats follow the current culture and drop seconds,
                    // so entries from the same minute share one stamp.
                    string time = DateTime.Now.ToShortDateString()+" "+DateTime.Now.ToShortTimeString();
                    // Each call produces one line of the form date time, tab, Information, tab,
                    // message.
                    logMsg = string.Format("{0} \t {1} \t {2}",
                        time, EventLogEntryType.Information, message);
                    LogToEventFile(logMsg);
                }
				else
				{
					// Event log output uses the fixed source; whatever this call throws goes to
					// the error file instead of reaching the caller.
					System.Diagnostics.EventLog.WriteEntry(_eventLogSource, message);
				}
            }
            catch (Exception ex)
            {
                LogToErrorFile(ex.Message);
            }
        }
        
        static public void WriteEntry(string message, EventLogEntryType type)
        {
            try
            {
                if (_logToLogFile)
                {
                    string logMsg = "";
                    string time = DateTime.Now.ToShortDateString()+" "+DateTime.Now.ToShortTimeString();
                    // Same layout as the one-argument overload, but the middle column holds the
                    // caller's entry type name, such as Error or Warning.
                    logMsg = string.Format("{0} \t {1} \t {2}",
                        time, type.ToString(), message);
                    LogToEventFile(logMsg);
                }
				else
				{
					System.Diagnostics.EventLog.WriteEntry(_eventLogSource, message, type);
				}
            }
            catch (Exception ex)
            {
                LogToErrorFile(ex.Message);
            }
        }

        #endregion

        #region private static members
        static private void LogToEventFile(string message)
        {
            LogToFile(_eventLogFile, message);
        }

        static private void LogToErrorFile(string message)
        {
            LogToFile(_errorFile, message);
        }

        static private void LogToFile(string file, string message)
        {
            string fullfile = Path.Combine(_eventLogDirectory, file);
            StreamWriter sw = null;
            try
            {
                // Existing files are opened for append, so earlier lines are kept across calls and
                // restarts.
                if (File.Exists(fullfile))
                {
                    sw = new StreamWriter(fullfile, true);
                }
                else
                {
                    sw = File.CreateText(fullfile);
                }
                sw.WriteLine(message);
                sw.Close();
            }
            catch (Exception)
            {
                // The writer is closed here too, so a failed write does not keep the file open.
                if (sw != null)
                    try { sw.Close(); } catch (Exception) { }
                return;
            }
        }
        
        #endregion
    }
}
