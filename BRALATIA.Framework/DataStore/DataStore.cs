using System;
using System.IO;


namespace BRALATIA.Framework.DataStore
{
   /// <summary>
   /// Convert between VSS action identifier and string (for human readability).
   /// </summary>
   public class VssActionString
   {			
	  private struct ActionPair
	  {
		 public string Name;
		 public int Value;

		 public ActionPair(string name, int val)
		 {
			Name = name;
			Value = val;
		 }
	  }

	  /// <summary>
	  /// Each action is one bit, so a mask combines several actions. "All" must stay last, since
	  /// its value also contains every lower bit.
	  /// </summary>
	  private static ActionPair[] _actions = new ActionPair[] {
																new ActionPair("Checked in", (int)VssAction.CheckedIn),
																new ActionPair("Rolled back", (int)VssAction.Rolledback),
																new ActionPair("Copied", (int)VssAction.Copied),
																new ActionPair("Moved", (int)VssAction.Moved),
																new ActionPair("Renamed", (int)VssAction.Renamed),
																new ActionPair("Shared", (int)VssAction.Shared),
																new ActionPair("Labeled", (int)VssAction.Labeled),
																new ActionPair("Added", (int)VssAction.Added),
																new ActionPair("Created", (int)VssAction.Created),
																new ActionPair("Deleted", (int)VssAction.Deleted),
																new ActionPair("Destroyed", (int)VssAction.Destroyed),
																new ActionPair("Purged", (int)VssAction.Purged),
																new ActionPair("Recovered", (int)VssAction.Recovered),
																new ActionPair("All", (int)VssAction.All)
															};

	  /// <summary>
	  /// Convert the numerical actions to human readable string.
	  /// </summary>
	  /// <param name="actions"></param>
	  /// <returns></returns>
	  public static string ActionsToString(int actions)
	  {
		 string strActions = "";

		 for (int n = 0; n < _actions.Length; n++)
		 {
			// Each entry is reported only when all of its bits are set; VssAction.All lists every
			// action followed by "All". Trim removes only whitespace, so the last "; " keeps its
			// semicolon, e.g. 5 gives "Checked in; Copied;".
			if ((actions & _actions[n].Value) == _actions[n].Value)
			{
			   strActions += _actions[n].Name + "; ";
			}
		 }

		 return strActions.Trim();
	  }


	  /// <summary>
	  /// Convert the numerical action to human readable string.
	  /// </summary>
	  public static string ActionToString(int action)
	  {
		 string strActions = "";

		 // The check comes first because the loop would otherwise return "Checked in", whose bit
		 // is set in this mask.
		 if(action == (int)VssAction.All)
		 {
			return "All";
		 }

		 // Returns the name of the lowest set bit only, e.g. 6 gives "Rolled back"; 0 or unknown
		 // bits give "".
		 for (int n = 0; n < _actions.Length; n++)
		 {
			if ((action & _actions[n].Value) == _actions[n].Value)
			{
			   strActions = _actions[n].Name;
			   break;	
			}
		 }
		 return strActions;
	  }

	  /// <summary>
	  /// Convert human readable string to numerical identifier of action.
	  /// </summary>
	  public static int StringToAction(string action)
	  {
		 // Null or blank input gives 0, while unmatched text gives VssAction.Unknown, so callers
		 // can tell the two apart.
		 if (action == null || action.Trim() == "")
			return 0;

		 for (int n = 0; n < _actions.Length; n++)
		 {
			// Matches a case-insensitive substring in table order, so the first name contained
			// anywhere wins: "All checked in" gives 1, not the All mask.
			if (action.ToLower().IndexOf( (_actions[n].Name).ToLower() ) != -1)
			{
			   return _actions[n].Value;
			}
		 }

		 return (int)VssAction.Unknown;
	  }
   }

   /// <summary>
   /// The Entry class defines a Visual SourceSafe event entry.
   /// </summary>
   public class Entry
   {
	  private string _action;
	  private string _comment;
	  private DateTime _time;
	  private string _path;
	  private string _user;
	  private int _version;
	  private string _vssdbname;
	  private string _vsstime;

	  /// <summary>
	  /// Constructor of Entry class.
	  /// </summary>
	  public Entry()
	  {
		 _path = "";
		 // -1 marks an entry whose version has not been set.
		 _version = -1;
		 // DateTime.MinValue marks an entry whose timestamp has not been set.
		 _time = DateTime.MinValue;
		 _action = "";
		 _comment = "";
		 _user = "";
		 _vssdbname = "";
		 _vsstime = "";
	  }
	  
	  public string Action
	  {
		 set
		 {
			_action = value;
		 }
		 get
		 {
			return _action;
		 }
	  }

	  public string Comment
	  {
		 set
		 {
			_comment = value;
		 }
		 get
		 {
			return _comment;
		 }
	  }

	  public DateTime Date
	  {
		 set
		 {
			_time = value;
		 }
		 get
		 {
			return _time;
		 }
	  }

	  public string Path
	  {
		 set
		 {
			_path = value;
		 }
		 get
		 {
			return _path;
		 }
	  }

	  public string User
	  {
		 set
		 {
			_user = value;
		 }
		 get
		 {
			return _user;
		 }
	  }

	  public int Version
	  {
		 set
		 {
			_version = value;
		 }
		 get
		 {
			return _version;
		 }
	  }

	  public string VssName
	  {
		 set
		 {
			_vssdbname = value;
		 }
		 get
		 {
			return _vssdbname;
		 }
	  }

	  public string VssDateTime
	  {
		 set
		 {
			_vsstime = value;
		 }
		 get
		 {
			return _vsstime;
		 }
	  }

	  /// <returns>String</returns>
	  public override string ToString()
	  {
		 string str;
		 str = _vssdbname + " " + _path + "\r\n" +
			"Version: " + _version + "\r\n" +
			"User: " + _user +"\t"+ _vsstime + "\r\n" +
			_action + "\r\n" +
			"Comments: " + _comment + "\r\n" +
			"Server TimeStamp " + _time.ToShortDateString() + " " + _time.ToShortTimeString() + "\r\n";

		 return str;
	  }
   }

   public class ParserInfo
   {
	  private string _targetName;
	  private DateTime _lastUpdateTime;
	  private long _lastRawDataLength;

	  public ParserInfo()
	  {
		 _targetName = "";
		 _lastUpdateTime = DateTime.MinValue;
		 // Zero for both length and time means no data has been recorded yet.
		 _lastRawDataLength = 0;
	  }

	  public DateTime UpdateTime
	  {
		 set
		 {
			_lastUpdateTime = value;
		 }
		 get
		 {
			return _lastUpdateTime;
		 }
	  }

	  public long RawDataLength
	  {
		 set
		 {
			_lastRawDataLength = value;
		 }
		 get
		 {
			return _lastRawDataLength;
		 }
	  }

	  public string Name
	  {
		 set
		 {
			_targetName = value;
		 }
		 get
		 {
			return _targetName;
		 }
	  }
   }
}
