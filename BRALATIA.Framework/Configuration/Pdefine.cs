/*
 * Configuration objects that XmlSerializer reads and writes: name/value KeyPair lists, plugin
 * sections, users, and reports with their filtering policy. XmlSerializer builds each object
 * through its parameterless constructor and then overwrites only the attributes and elements
 * present, so constructor values act as defaults for missing ones. A Report owns one Policy whose
 * StartTime and EndTime are not serialized. ResetTimeInterval sets that window from Frequency, and
 * DueTimeFromNow turns Frequency, Day and Time into a delay in seconds until the next run.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Reflection;
using System.Text.RegularExpressions;
using BRALATIA.Framework.Parsers;
using BRALATIA.Framework.DataStore;
using BRALATIA.Framework.Services;
using BRALATIA.Framework.Format;
using BRALATIA.Framework;

namespace BRALATIA.Framework.Configuration
{
    /// <summary>
	/// Summary description for KeyPair.
	/// </summary>
	public class KeyPair
	{
        [XmlAttribute("name")]
        public string Name;
        [XmlAttribute("value")]
        public string Value;

        /// <summary>
        /// A null array yields an empty collection. Repeated names are not rejected; they become
        /// one key holding several values.
        /// </summary>
        public static NameValueCollection ToCollection(KeyPair[] properties)
        {
            NameValueCollection col = new NameValueCollection();
            if (properties != null)
            {
                for (int i = 0; i < properties.Length; i++)
                {
                    col.Add(properties[i].Name, properties[i].Value);
                }
            }
            return col;
        }

        /// <summary>
        /// Each key becomes one KeyPair carrying only its first value, so a key with values x and y
        /// comes back with Value x, and a key with no values gets an empty string. A null
        /// collection gives an empty array.
        /// </summary>
        public static KeyPair[] FromCollection(NameValueCollection col)
        {
            if (col != null)
            {
                KeyPair[] properties = new KeyPair[col.Count];
                for (int i = 0; i < col.Count; i++)
                {
                    properties[i] = new KeyPair();
                    properties[i].Name = col.GetKey(i);
                    properties[i].Value = (col.GetValues(i)!=null && col.GetValues(i).Length>0? col.GetValues(i)[0]:"");
                }
                return properties;
            }
            return new KeyPair[0];
        }
    }

    /// <summary>
	/// Summary description for BaseSection.
	/// </summary>
	[Serializable()]
	public class BaseSection
	{
		[XmlAttribute("name")]
        public string Name;

        [XmlAttribute("assembly")]
        public string Assembly;
        
        [XmlAttribute("editable")]
        public bool Editable;

        [XmlElement("property")]
        public KeyPair[] Properties;

        /// <summary>
        /// Editable stays true for sections whose XML omits the editable attribute, because
        /// deserialization keeps constructor values for absent attributes.
        /// </summary>
        public BaseSection()
        {
            Editable = true;
        }

        [XmlIgnore()]
        public string this[string name]
        {
            get
            {
                // A linear, case-sensitive scan in which the first matching name wins; a missing
                // name or null Properties gives an empty string rather than null.
                for (int i = 0; Properties != null && i < Properties.Length; i++)
                {
                    KeyPair p = Properties[i];
                    if (string.Compare(p.Name, name) == 0)
                    {
                        return p.Value;
                    }
                }
                return "";
            }
        }
    }

    /// <summary>
	/// Summary description for DataBase.
	/// </summary>
	[Serializable()]
	public class Database : BaseSection
	{		
		public Database()
		{
		}
	}

    /// <summary>
	/// Summary description for DataStore.
	/// </summary>
	[Serializable()]
	public class DataStore : BaseSection
	{
		[XmlAttribute("enabled")]
        public bool Enabled;

		public DataStore()
		{
		}
	}

    /// <summary>
	/// Summary description for Service.
	/// </summary>
	[Serializable()]
	public class Service : BaseSection
	{		
		public Service()
		{
		}
	}

    /// <summary>
	/// Summary description for MessageFormat.
	/// </summary>
	[Serializable()]
	public class MessageFormat : BaseSection
	{		
		public MessageFormat()
		{
		}
	}

    /// <summary>
	/// Summary description for User.
	/// </summary>
	[Serializable()]
	public class User
	{
		[XmlAttribute("id")]
        public int ID;

        [XmlAttribute("lastname")]
        public string LastName;
        
        [XmlAttribute("firstname")]
        public string FirstName;
        
        [XmlAttribute("email")]
        public string Email;

        public User()
        {
            // Every construction takes a fresh ID from BralatiaConfig, including the constructions
            // XmlSerializer performs before it overwrites ID with the stored value.
            ID = BralatiaConfig.GetNextUserID();
            LastName = "NewUser";
            FirstName = "";
            Email = "";
        }

        public string DisplayEmail()
        {
            return Email;
        }

        public static bool VerifyEmail(string email)
        {
            Regex regVerifyEmail = new Regex(@"^[\w\.-]+@[\w\.-]+\.[\w]+$", RegexOptions.Singleline);

            Match m = regVerifyEmail.Match(email);
            return m.Success;
        }
	}

    /// <summary>
	/// Summary description for VssUser.
	/// </summary>
	[Serializable()]
	public class VssUser
	{
		[XmlAttribute("userid")]
        public string UserId;
        
		public VssUser()
		{
            UserId = "NewUser";
		}
	}

    /// <summary>
	/// Summary description for Policy
	/// </summary>
	[Serializable()]
	public class Policy
	{
        /// <summary>
        /// Query
        /// </summary>
        public class Query
        {
            /// <summary>
            /// name
            /// </summary>
            [XmlAttribute("name")]
            public string Name;
            /// <summary>
            /// Vss database name
            /// </summary>
            [XmlAttribute("vssdatabase")]
            public string VssDatabase;
            /// <summary>
            /// Vss project
            /// </summary>
            [XmlAttribute("project")]
            public string Project;
            /// <summary>
            /// recusive or not
            /// </summary>
            [XmlAttribute("recursive")]
            public bool Recursive;
            /// <summary>
            /// Flag
            /// </summary>
            [XmlAttribute("event")]
            public int Event;

            /// <summary>
            /// Constructor
            /// </summary>
            public Query()
            {
                VssDatabase = "";
                // With Project $/, FilteData's expression becomes ^\$/ and matches every path
                // under the root.
                Project = "$/";
                Recursive = false;
                // Event is a bitmask: FilteData keeps an entry only when the number for its action
                // shares at least one bit with it.
                Event = 0x81;
            }
        }

        /// <summary>
        /// Name
        /// </summary>
        [XmlAttribute("name")]
        public string Name;
        /// <summary>
        /// Query[]
        /// </summary>
        [XmlElement("query")]
        public Query[] Queries;
        /// <summary>
        /// report start time
        /// </summary>
        [XmlIgnore()]
        public DateTime StartTime;
        /// <summary>
        /// report end time
        /// </summary>
        [XmlIgnore()]
        public DateTime EndTime;

        /// <summary>
        /// Constructor
        /// </summary>
        public Policy()
		{
            Name = "Policy";
            // StartTime and EndTime are not serialized, so a loaded Policy starts with a
            // zero-length window at construction time until ResetTimeInterval runs.
            EndTime = StartTime = DateTime.Now;
            // A newly constructed Policy carries one default Query, so FilteData has at least one
            // expression to test.
            Queries = new Query[1];
            Queries[0] = new Query();
		}
    }

    /// <summary>
	/// Summary description for Report.
	/// </summary>
	[Serializable()]
	public class Report
	{
		/// <summary>
		/// 86400 and 604800 seconds, the units DueTimeFromNow works in.
		/// </summary>
		[XmlIgnore()]
		private static int SecondsInDay = 24*3600;
        [XmlIgnore()]
        private static int SecondsInWeek = 7*24*3600;

        /// <summary>
        /// Name
        /// </summary>
        [XmlAttribute("name")]
        public string Name;
        /// <summary>
        /// ActiveService
        /// </summary>
        [XmlAttribute("activeservice")]
        public string ActiveService;
        /// <summary>
        /// MessageFormat
        /// </summary>
        [XmlAttribute("messageformat")]
        public string MessageFormat;
        /// <summary>
        /// Frequency
        /// </summary>
        [XmlAttribute("frequency")]
        public ReportFrequency Frequency;
        /// <summary>
        /// day of the frequency
        /// </summary>
        [XmlAttribute("day")]
        public int Day;
        /// <summary>
        /// time of the day
        /// </summary>
        [XmlAttribute("time")]
        public int Time;
        /// <summary>
        /// Recipients
        /// </summary>
        [XmlElement("recipients")]
        public string Recipients;
        /// <summary>
        /// Policy
        /// </summary>
        [XmlElement("policy")]
        public Policy Policy;

        /// <summary>
        /// Constructor
        /// </summary>
		public Report()
		{
			Name = "Report";
			ActiveService = "";
            // With Day 1 and Time 0, a weekly report is due Monday at midnight, since
            // DueTimeFromNow counts days from DayOfWeek, where Sunday is 0.
            Frequency = ReportFrequency.Weekly;
            Day = 1;
            Time = 0;
            Recipients = "";
            Policy = new Policy();
        }

        /// <summary>
        /// Change time in int format to a readable time string
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string TimeString(int time)
        {
            // Only the time of day is kept: the sign is dropped and whole days are removed, so
            // 90061 gives 3661 seconds and prints 01:01:01.
            if (time < 0)
            {
                time = -time;
            }
            time = time%SecondsInDay;
			TimeSpan ts = new TimeSpan(0, 0, 0, time, 0);
			return ts.ToString();
        }

        public int[] GetRecipientIds()
        {
            // Trimming rewrites the Recipients field itself. For example, "3;x;7; " becomes
            // "3;x;7" and yields 3, 0, 7, since an unparsable id stays 0; an empty field yields a
            // single 0.
            Recipients = Recipients.TrimEnd(new char[]{' ', ';'});
            string[] strIds = Recipients.Split(new char[]{';'});
            int[] ids = new int[strIds.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = 0;
                try
                {
                    ids[i] = int.Parse(strIds[i]);
                }
                catch (Exception)
                {
                }
            }
            return ids;
        }

        /// <summary>
        /// Due time for the timer to send this report
        /// </summary>
        public int DueTimeFromNow()
        {
            int dueTime = 0;
            int now = 0;
            DateTime current = DateTime.Now;

            switch (Frequency)
            {
                case ReportFrequency.Daily:
                    // Seconds since midnight, the same scale as Time.
                    now = 3600 * current.Hour + 60 * current.Minute + current.Second;
                    if (now < Time)
                    {
                        dueTime = Time - now;
                    }
                    else
                    {
                        // When the slot has passed or is now, the wait runs into tomorrow. With
                        // Time 3600 at 23:00 (now 82800), the wait is 86400 - 79200 = 7200, and
                        // now equal to Time gives a full 86400.
                        dueTime = SecondsInDay - (now - Time);
                    }
                    break;

                case ReportFrequency.Weekly:
                    now = 3600 * current.Hour + 60 * current.Minute + current.Second;
                    // Weekly time counts from Sunday 00:00. Day 1 with Time 0 is 86400, and at
                    // Wednesday noon (now 302400) the wait is 604800 - 216000 = 388800 seconds,
                    // four and a half days.
                    now += SecondsInDay * (int)current.DayOfWeek;
                    int time = SecondsInDay * Day + Time;
                    if (now < time)
                    {
                        dueTime = time - now;
                    }
                    else
                    {
                        dueTime = SecondsInWeek - (now - time);
                    }
                    break;

                case ReportFrequency.RealTime:
                    // RealTime, like any unlisted value, returns 0.
                    break;
            }

            return dueTime;
        }

        /// <summary>
        /// Reset time interval depending on current time
        /// </summary>
        public void ResetTimeInterval()
        {
            // The window reaches back one hour, day or week from the current moment depending on
            // Frequency; other values leave StartTime unchanged. EndTime is then moved 10 minutes
            // past now, so FilteData still keeps entries stamped slightly ahead of the current
            // clock.
            Policy.EndTime = DateTime.Now;

            switch (Frequency)
            {
                case ReportFrequency.RealTime:
                    // 1 hour before now
                    Policy.StartTime = Policy.EndTime.AddHours(-1);
                    break;

                case ReportFrequency.Daily:
                    // 1 day before now
                    Policy.StartTime = Policy.EndTime.AddDays(-1);
                    break;

                case ReportFrequency.Weekly:
                    // 1 week before now
                    Policy.StartTime = Policy.EndTime.AddDays(-7);
                    break;
            }

            // +10 minutes
            Policy.EndTime = DateTime.Now.AddMinutes(10);
        }
    }
}
