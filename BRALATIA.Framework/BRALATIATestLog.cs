/*
 * Log writes one XML snapshot per call into a ReportLogs folder under the application base
 * directory. The snapshot holds the report's settings, one query element per policy query and one
 * entry element per data row. The document is built in the static _xmlDoc field, which the private
 * helpers read, so they work only while Log has it set, and calls from different threads must not
 * overlap because they share it. Failures are reported through BRALATIAEventLog rather than
 * thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Xml;
using BRALATIA.Framework.Configuration;
using BRALATIA.Framework.DataStore;
using BRALATIA.Framework;

namespace BRALATIA.Framework
{
	/// <summary>
	/// Summary description for TestLog.
	/// </summary>
	public class BRALATIATestLog
	{
		static private bool _enabled = false;
        static private XmlDocument _xmlDoc = null;

        static private string _baseDirectory = 
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportLogs");

        static public bool Enabled
		{
            get { return _enabled;}
            set { _enabled = value;}
        }

        static public bool Log(Report report, Entry[] entryData)
		{
            DateTime time = DateTime.Now;
            // Names follow the pattern Name_yyyyMMdd_HHmmss.xml, with two-digit padding and a
            // 24-hour clock. Two calls for the same report within one second produce the same
            // path, and the later save replaces the earlier file.
            string strFile = 
                string.Format(@"{0}_{1}{2:00}{3:00}_{4:00}{5:00}{6:00}.xml",
                report.Name, time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
            strFile = Path.Combine(_baseDirectory, strFile);
            
            try
            {
                if (!Directory.Exists(_baseDirectory))
                {
                    Directory.CreateDirectory(_baseDirectory);
                }
                 
                _xmlDoc = new XmlDocument();
                XmlDeclaration info = _xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "yes");
                _xmlDoc.AppendChild(info);
                 
                 // Add the report root tag
                 XmlElement xmlRootNode = _xmlDoc.CreateElement("VSSActionReport");
                 XmlNode newRootNode = _xmlDoc.AppendChild(xmlRootNode);
                 AddReportNode(newRootNode, report);

                 // add entries
                 for (int i = 0; i < entryData.Length; i++)
                 {
                     LogEntryNode(newRootNode, entryData[i]);
                 }

                 _xmlDoc.Save(strFile);

                // The field is reset only after a successful save; on an exception it keeps the
                // partial document until the next Log replaces it.
                _xmlDoc = null;
            }
            catch (Exception ex)
            {
                BRALATIAEventLog.WriteEntry(ex.Message, EventLogEntryType.Error);
            }

            // True is returned even when the catch ran, so failures show up only in the event log,
            // not in this result.
            return true;
		}

        static private bool AddQueryNode(XmlNode parent, Policy.Query query)
        {
            XmlElement newNode = _xmlDoc.CreateElement("query");
            newNode.SetAttribute("VssDatabase", query.VssDatabase);
            newNode.SetAttribute("Project", query.Project);
            newNode.SetAttribute("Recursive",query.Recursive.ToString());
            // Event is written as a decimal integer, so the default 0x81 appears as 129.
            newNode.SetAttribute("Event", query.Event.ToString());
            parent.AppendChild(newNode);
            return true;
        }

        static private bool AddReportNode(XmlNode parent, Report report)
        {
            XmlElement newNode = _xmlDoc.CreateElement("report");
            newNode.SetAttribute("Name", report.Name);
            newNode.SetAttribute("Frequency", report.Frequency.ToString());
            newNode.SetAttribute("Day", report.Day.ToString());
            // Time is the raw seconds-since-midnight value that Report schedules against, not a
            // formatted clock time.
            newNode.SetAttribute("Time", report.Time.ToString());
            newNode.SetAttribute("Recipients", report.Recipients);

            for (int i = 0; i < report.Policy.Queries.Length; i++)
            {
                AddQueryNode(newNode, report.Policy.Queries[i]);
            }
            parent.AppendChild(newNode);
            return true;
        }
        
        static private bool LogEntryNode(XmlNode parent, Entry data)
        {
            XmlElement newNode = _xmlDoc.CreateElement("entry");
            newNode.SetAttribute("VssName", data.VssName);
            newNode.SetAttribute("User", data.User);
            newNode.SetAttribute("Version",data.Version.ToString());
            // The date text uses the current culture's default format.
            newNode.SetAttribute("Date",data.Date.ToString());
            newNode.SetAttribute("Action", data.Action);
            newNode.SetAttribute("Path", data.Path);
            newNode.SetAttribute("Comment", data.Comment);
            parent.AppendChild(newNode);
            
            return true;
        }	
	}
}
