using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Diagnostics;
using BRALATIA.Framework;
using BRALATIA.Framework.Parsers;
using BRALATIA.Framework.DataStore;
using System.Timers;
using System.Collections;


// this class holds properties for the VSS log parser.
namespace BRALATIA.LogParser
{
	/// <summary>
	/// Keys used to store the parser settings and the saved read position in the host's property
	/// set.
	/// </summary>
	public sealed class VssLogParserProperties
	{
		public const string Interval			= "Event Scan Interval";
		public const string LastModificationTime	= "LastModificationTime";
		public const string LastFileLength		= "LastFileLength";
		public const string JournalPath			= "Journal File";
		public const string SrciniFile			= "Srcsafe Ini File";
	}

	//
	// Parser to parse vss log 
	//
	public class VssLogParser : BaseParser
	{
		private VssLogParserStatus m_parserState;	// parser state
		private string m_lastErrorMessage;	// stores last error message
		private string m_vssJournalFile;	// journal file with path
		private DateTime m_lastModificationTime; // stores journal file last write time
		private long m_lastFileLength; // stores journal file lenghth
		
		private DateTime m_tmpLastWrite;
		private long m_tmpFileLength;
		
		private System.Timers.Timer m_timer; // timer to generate the read etimeevent
		private double m_interval; // timeout interval

		private ArrayList m_al = new ArrayList();	// ArrayList to store parsed data
		
		public VssLogParser()
		{
			_description = "This parser parses VSS log file.";
			_properties = null;
			m_timer = null;
			m_interval = 0;
			m_vssJournalFile = "";
			m_lastModificationTime = System.DateTime.MinValue;
			m_lastFileLength = 0;
			
			SetParserState(VssLogParserStatus.Created);
		}
		// called when loading, initializes various properties, 
		// check journal file
		// timer etc.
		public override bool Init()
		{
			BRALATIADebugLog.Log("Enter");
			if(!InitTimer())
				return false;
			// The timer is built first, so a bad interval fails before the journal file is
			// checked.
			if(!InitJournalFileCheck())
			{
				BRALATIAEventLog.WriteEntry(m_lastErrorMessage, EventLogEntryType.Error);
				return false;
			}
			m_al.Clear();

			// INIT USED BY THE REPORTER CONTROLLER
			_info = new ParserInfo();
			_info.RawDataLength = m_lastFileLength;
			_info.UpdateTime = m_lastModificationTime;
			_info.Name = _name;
			SetParserState(VssLogParserStatus.Inited);
			return true;
		}

		// called when being unloaded or application exiting 
		// timer should be close here.
		public override void UnInit()
		{
			BRALATIADebugLog.Log();
			if(m_timer != null)
				m_timer.Close();
		}
		
		/// <summary>
		/// called when running. 
		/// initiate the timer
		/// </summary>
		public override bool Start()
		{
			BRALATIADebugLog.Log();
			
			// The timer is started only after a successful Init. From any other state this returns
			// false.
			if(m_parserState != VssLogParserStatus.Inited)
				return false;

			m_timer.Start();
			SetParserState(VssLogParserStatus.Started);
			return true;
		}

		// stop timer
		public override void Stop()
		{
			BRALATIADebugLog.Log();
			if(m_timer != null)
				m_timer.Stop();
			m_parserState = VssLogParserStatus.Stopped;
		}

		// properties box
		public override bool ConfigProperties(Object owner)
		{
			Properties properties = new Properties();
			properties.VssName = _name;
			properties.SrciniFile = _properties.Get(VssLogParserProperties.SrciniFile);
			properties.JournalPath = _properties.Get(VssLogParserProperties.JournalPath);
			properties.Interval = _properties.Get(VssLogParserProperties.Interval);
			if( DialogResult.OK != properties.ShowDialog((IWin32Window)owner) )
				return false;
			// _name
			_name = properties.VssName;
			// _properties
			_properties.Clear();
			_properties.Add(VssLogParserProperties.SrciniFile, properties.SrciniFile);
			_properties.Add(VssLogParserProperties.JournalPath, properties.JournalPath);
			_properties.Add(VssLogParserProperties.Interval, properties.Interval);
			return true;
		}

		public override string Validate()
		{
			string error="";
			string journalPath = _properties.Get(VssLogParserProperties.JournalPath);
			if(_name.Equals(""))
				error = "VSS database name can not be empty.";
			else if(journalPath == null || journalPath.Equals(""))
				error = "Journal path can not be empty.";
			else if(!File.Exists(journalPath))
				error = "Journal path \"" + journalPath + "\" does not exist.";
			return error;
		}

		// check vss users
		public override string[] GetVSSUsers()
		{
			string[] users = new string[0];
			string srcini = _properties.Get(VssLogParserProperties.SrciniFile);

			if(srcini == null || srcini == "")
				return users;
			
			try
			{
				// Users are the folder names under "users", in the directory that holds the ini
				// file. The result is an empty array when no ini file is set, and null on any I/O
				// error.
				string path = Path.GetDirectoryName(srcini);
				string userPath = Path.Combine(path, "users");
				string[] usersPath = Directory.GetDirectories(userPath);

				if( usersPath == null)
					return users;

				users = new string[usersPath.Length];
				
				for(int i = 0; i < usersPath.Length; i++)
				{
					// The folder's own name is kept, whichever separator the system uses.
					users[i] = Path.GetFileName(usersPath[i]);
				}
				return users;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// timer event to read in changes in the journal file
		/// calles the function to process the data. the journal file is
		/// read and processed
		/// </summary>
		private void m_timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			BRALATIADebugLog.Log("Timer Elapsed\n", false);
			// check for change in the file 
			if( this.CheckVssJournalFileChange())
			{
				StartParser();
			}
			// check if we have any data to send s.if yes,send it
			if( m_al.Count > 0)
			{
				// Entries build up in m_al and are cleared only when FireNewData returns true, so
				// a failed send is tried again with the same entries on the next tick.
				Entry[] output = (Entry[])m_al.ToArray(typeof(Entry));
				_info.RawDataLength = m_lastFileLength;
				_info.UpdateTime = m_lastModificationTime;

				// if successfully send the data 
				if(FireNewData(output))
				{
					//clear the array list
					m_al.Clear(); 
				}
			}
			// restart the timer if the parser state is active
			if(m_parserState == VssLogParserStatus.Started)
				m_timer.Start();
		}
		
		/// <summary>
		/// read in the new data in the vss journal file and process it
		/// into entries 
		/// </summary>
		private void StartParser()
		{
			// get the string containing the new text
			string text = ReadJournal();
			// process the text
			ProcessJournalText(text);
		}

		/// <summary>
		/// process the string read from the journal file and breaks it into
		/// entries and then processes each entry separately
		/// </summary>
		private bool ProcessJournalText(string journalText)
		{
			// if nothing to process return
			if(journalText == "")
				return true;
		
			// extracts the entries from the string
			MatchCollection mc = ParseEntries(journalText);

			// process each entry separately
			foreach(Match m in mc)
			{
				HandleEntry(m);
			}

			// update the modification time and file length with the new changed values. The length
			// stops at the end of the last whole entry, so an entry still being written is read
			// again, complete, next time.
			m_lastModificationTime = m_tmpLastWrite;
			int parsed = (mc.Count > 0) ? mc[mc.Count - 1].Index + mc[mc.Count - 1].Length : 0;
			m_lastFileLength = m_tmpFileLength - Encoding.Default.GetByteCount(journalText.Substring(parsed));
			return true;
		}

		/// <summary>
		/// process a single entry by adding all the fields to a predefined object 
		/// and then storing this object in an array list to be send to the connector
		/// vss data is accumulated in the formofan arraylist till 
		/// it is successfully sent to the connector. once that is done
		/// the arraylist is cleared
		/// </summary>
		private bool HandleEntry(Match match)
		{
			// set the return value to true initially
			bool retVal=true;
			Entry entry = new Entry();

			// Entry(path, version, user, action, comment, vssname, date)
			try
			{
				entry.Path = match.Groups[1].Value;
				// A version that does not fit an int throws. That entry is then dropped and the
				// others in the batch are still kept.
				entry.Version = int.Parse(match.Groups[2].Value);
				entry.User = match.Groups[3].Value;
				entry.Action = match.Groups[6].Value;
				entry.Comment = match.Groups[9].Value;
				entry.VssName = _name;
				// Date is the time the entry was parsed. The journal's own date and time strings
				// go into VssDateTime unchanged.
				entry.Date = System.DateTime.Now;
				entry.VssDateTime = match.Groups[4].Value + " " + match.Groups[5].Value;
			}
			catch 
			{
				retVal = false;
			}

			if(retVal)
				m_al.Add(entry);

			return retVal;
		}
		
		// used to cover up for the missing 19 or 20 in yy format in the vss sate string
		private int Y2KFix(int year)
		{
			// Two-digit years below 50 go to the 2000s and the rest to the 1900s. For example, 04
			// becomes 2004 and 98 becomes 1998.
			if (year < 50)
				year += 2000;
			else 
				year += 1900;
			return year;
		}
		
		/// <summary>
		/// parse the string that contains the newly found entries in the VSS journal file
		/// and separates each entry in the string 
		/// </summary>
		private MatchCollection ParseEntries(string journal)
		{
			string regexPattern = "";
			// Each journal entry is a $/ path line, a Version line, User, Date and Time on one
			// line, an action line, an optional Comment and then a blank line. Lines must end in
			// CR LF or the entry does not match.
			regexPattern += "(\\$/.*)\\r\\n";			// path           $ /Hi
			regexPattern += "Version:\\s+(\\d+)\\r\\n";	// version        1.5 ""
			regexPattern += "User:\\s+(.+?)\\s+";		// user           User: BRALATIA.DEV      
			regexPattern += "Date:\\s+(.+?)\\s+";		// date           Date:  02/28/04  
			regexPattern += "Time:\\s+(.+?)\\r\\n";		// time           Time:   5:28p
			regexPattern += "([^\\r]*)\\r\\n";			// action
			// The comment is lazy, so it stops at the first CR LF that is followed by the closing
			// blank line. Group 9 holds the comment text, and it is empty when the Comment line is
			// absent.
			regexPattern += "(Comment:\\s+(([\\s\\S]+?)\\r\\n))?";// comment           Comment: Checked //out... 
			regexPattern += "\r\n";						// space

			Regex regex = new Regex(regexPattern,RegexOptions.Multiline);
			return regex.Matches(journal);
		}
		
		/// <summary>
		/// reads the data in the journal file and returns it
		/// in the form of a string
		/// </summary>
		private string ReadJournal()
		{
			System.IO.FileStream fs;
			long offset;
			byte[] buffer;
			string str;
			try
			{
				FileInfo fi = new FileInfo(m_vssJournalFile);
				m_tmpFileLength = fi.Length;
				m_tmpLastWrite = fi.LastWriteTimeUtc;

				// return empty if nothing to read
				if(m_tmpLastWrite == m_lastModificationTime)
					return "";

				// if file truncated or deleted completely then start reading from the begining
				if(m_lastFileLength > m_tmpFileLength)
					offset = 0;
				else
					offset = m_lastFileLength;

				fs = File.OpenRead(m_vssJournalFile);
				// Reads from the saved length to the length found above. After truncation the
				// offset is 0 and the whole file is read again. The read buffer length is that length
				// minus the offset, for example 5000 - 4200 = 800 bytes.
				buffer = new byte[m_tmpFileLength - offset];
				fs.Position = offset;
				fs.Read(buffer, 0, buffer.Length);
				fs.Close();
				str = Encoding.Default.GetString(buffer);
			}
			catch
			{
				str = "";
				SetErrorMessage("Read Journal Error");
				BRALATIAEventLog.WriteEntry("Error reading Journal file " + m_vssJournalFile, EventLogEntryType.Error);
				SetParserState(VssLogParserStatus.Invalid);
			}
			return str;
		}
		
		/// <summary>
		/// checks the journal file to ensure changes have occured in it.
		/// </summary>
		private bool CheckVssJournalFileChange()
		{
			bool change = false;
			try
			{
				if(File.Exists(m_vssJournalFile))
				{
					FileInfo fi = new FileInfo(m_vssJournalFile);
					// when the file is deleted fi.LastWrite is reset to precise 12:00:00 AM 1/1/1601 
					if(fi.Length != m_lastFileLength || fi.LastWriteTimeUtc > m_lastModificationTime)
						change = true; // something changed
				}
				else
				{
					SetParserState(VssLogParserStatus.Invalid);
					SetErrorMessage("Journal File " + m_vssJournalFile + " no longer exists.");
					change = false;
				}
			}
			catch
			{
				SetParserState(VssLogParserStatus.Invalid);
				SetErrorMessage("Exception while checking doing journal file.");
				change = false;
			}
			Console.WriteLine("Journal file change status = " + change);
			return change;
		}

		// checks to see if the file exists and sets the last modification time and
		// file length
		private bool InitJournalFileCheck()
		{
			bool ret = true;
			m_vssJournalFile = "";
			try
			{
				m_vssJournalFile = _properties.Get(VssLogParserProperties.JournalPath);

				// A missing file sets ret to false, but the saved values below are still loaded.
				if(!File.Exists(m_vssJournalFile))
				{
					SetParserState(VssLogParserStatus.Invalid);
					SetErrorMessage("Journal File " + m_vssJournalFile + " does not exist.");
					ret = false;
				}
				
				string strLast = _properties.Get(VssLogParserProperties.LastModificationTime);
				string strLastLength = _properties.Get(VssLogParserProperties.LastFileLength);
				
				// Saved values let the scan resume from where it stopped. When they are absent the
				// whole journal is read on the first change.
				if(strLast != null && strLast != "")
					m_lastModificationTime = DateTime.Parse(strLast);

				if(strLastLength != null && strLastLength != "")
					m_lastFileLength = long.Parse(strLastLength);
			
			}
			catch(Exception ex)
			{
				SetParserState(VssLogParserStatus.Invalid);
				SetErrorMessage(ex.Message);
				ret = false;
			}
			return ret;
		}

		// initiates and sets the time interval
		private bool InitTimer()
		{
			m_interval = 0;
			try
			{
				string interval =  _properties.Get(VssLogParserProperties.Interval);
				if( interval != null)
					// convert the interval from minutes to milliseconds
					m_interval = int.Parse(interval) * 1000 * 60; 
			}
			catch
			{
				BRALATIADebugLog.Log("Interval property error");
			}
			// A missing or unparsable interval leaves the value at 0. That is rejected here, so
			// the timer is never created with a zero period.
			if(m_interval <= 0)
			{
				SetErrorMessage("Wrong Interval");
				SetParserState(VssLogParserStatus.Invalid);
				return false;
			}
			m_timer = new System.Timers.Timer(m_interval);
			m_timer.Elapsed += new ElapsedEventHandler(m_timer_Elapsed);
			// The timer fires once per Start, and m_timer_Elapsed restarts it, so ticks never
			// overlap.
			m_timer.AutoReset = false;
			return true;
		}

		private void SetErrorMessage(string ErrorMessage)
		{
			m_lastErrorMessage = ErrorMessage;
			BRALATIAEventLog.WriteEntry(m_lastErrorMessage, EventLogEntryType.Error);
		}
		// to set the parser state
		private void SetParserState(VssLogParserStatus state)
		{
		    m_parserState = state;
		}
	}
}
