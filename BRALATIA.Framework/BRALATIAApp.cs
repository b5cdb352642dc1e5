/*
 * Hosts a change-reporting service. Init loads and validates the config and license, connects one
 * data store, and builds the parsers, delivery services and message formats named in the config.
 * It also prepares a timer per scheduled report and a suspended worker thread. Parsers raise
 * NewData, whose handler caches entries in the data store and queues real-time reports, while
 * timers query the data store and queue daily or weekly reports. The worker thread drains that
 * shared queue whenever _moreReportEvent is set, sending each report through its named service and
 * format. Calls go BaseDirectory and MagicArray, then Init, Start, Stop and UnInit, with AppState
 * turning repeated calls into early returns.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Diagnostics;
using System.Threading;

using BRALATIA.Framework.Configuration;
using BRALATIA.Framework.Parsers;
using BRALATIA.Framework.Services;
using BRALATIA.Framework.Format;
using BRALATIA.Framework.DataStore;
using System.Reflection;
namespace BRALATIA.Framework
{
	public class BralatiaApp
	{

		#region DataMembers
		/// <summary>
		/// These paths are relative to the process's current directory until BaseDirectory is set,
		/// which rebuilds both paths.
		/// </summary>
		static string _configFile = "VSSActionConfig.xml";
		static string _licenseFile = "VSSActionLicense.xml";
		static string _currentPath = ".";

		BRALATIA.Framework.Configuration.BralatiaConfig _config;
		NameObjectCollection _vssDatabases;
		NameObjectCollection _serviceProviders;
		NameObjectCollection _formatProviders;
		/// <summary>
		/// Holds the first enabled data store that connects; parsers, timers and the new-data
		/// handler all read and write through it.
		/// </summary>
		BaseDataStore _dataStore = null;
		/// <summary>
		/// Shared between producers (timer callbacks and the parser event) and the single consumer,
		/// ServiceThread; _moreReportEvent signals that items are waiting.
		/// </summary>
		SafeQueue _reportQueue;
		Thread _serviceThread;
		ManualResetEvent _moreReportEvent;
		/// <summary>
		/// Indexed in step with _config.Reports; slots for real-time reports stay null.
		/// </summary>
		System.Threading.Timer[] _reportTimers;
		/// <summary>
		/// Must be set through MagicArray before Init, which hands it to the license manager.
		/// </summary>
		byte[] _magicArray;
		LicenseMgr _licenseMgr;
		/// <summary>
		/// Lower-cased user ids allowed into reports; seeded from the config and grown by
		/// IsValidVssUser up to the license count.
		/// </summary>
		StringCollection _vssUserList;
		AppState _appState = AppState.UnInited;
		#endregion

		
		#region enum AppState
		/// <summary>
		/// Lifecycle state that makes Init, Start, Stop and UnInit return early when repeated or
		/// called out of order.
		/// </summary>
		enum AppState
		{
			UnInited = 1,
			Inited,
			Started,
			Stopped
		}
		#endregion

		#region Constructor

		public BralatiaApp()
		{

		}

		#endregion

		#region Properties

		/// <summary>
		/// Must be set before Init, since Init reads the config and license paths from it and makes
		/// it the current directory.
		/// </summary>
		public static string BaseDirectory
		{
			set
			{
				_currentPath = value;
				_configFile = Path.Combine(_currentPath, "VSSActionConfig.xml");
				_licenseFile = Path.Combine(_currentPath, "VSSActionLicense.xml");
			}
		}

		#endregion

		/// <summary>
		/// Returns false and logs on the first failure, leaving the state UnInited; a call after a
		/// successful Init returns true without doing any work.
		/// </summary>
		public bool Init()
		{
			if( _appState != AppState.UnInited) return true;
			BRALATIAEventLog.WriteEntry("Start initialization...", EventLogEntryType.Information);
			#region Load Config Files
			//load config file
			try
			{
				_config = BralatiaConfig.Load(_configFile);
			}
			catch( Exception ex )
			{
				BRALATIADebugLog.Log(ex.Message);
				BRALATIAEventLog.WriteEntry( ex.Message, EventLogEntryType.Error );
				return false;
			}
			#endregion

			#region Validate configuration and Vss Database
			// Each validator returns an empty string on success; integrity is checked only when
			// the configuration check passes, so only the first error is logged.
			string error = _config.ValidateConfiguration(_currentPath) ;
			if( error.Equals(""))error = _config.ValidateDataIntegraty();
			if( !error.Equals(""))
			{
				BRALATIADebugLog.Log(error);
				BRALATIAEventLog.WriteEntry( error, EventLogEntryType.Error);
				return false;
			}
			#endregion
			
			#region validate license
			_licenseMgr = new LicenseMgr(_licenseFile);
			_licenseMgr.MagicArray = _magicArray;
			if( !_licenseMgr.ValidLicense )
			{
				BRALATIADebugLog.Log("Invalid license file. Please import valid license file.");
				BRALATIAEventLog.WriteEntry("Invalid license file. Please import valid license file.", EventLogEntryType.Error );
				return false;
			}
			// An expired evaluation only logs a warning; Init continues, and
			// FilterDataEntryWithLicensedVssUserList later adds a notice to each report.
			if(_licenseMgr.EvalVersion && _licenseMgr.DayLeft <= 0)
			{
				BRALATIADebugLog.Log("Your evaluation has expired.");
				BRALATIAEventLog.WriteEntry("Your VSSAction evaluation has expired", EventLogEntryType.Warning );
			}
			#endregion

			#region Adjust VssUsers according to license file
			_vssUserList = new StringCollection();
			if( _config.VssUsers != null )
			{
				// Keeps only the first LicenseNumber configured users: with 8 users and a license
				// of 5, users 0 to 4 remain in the config.
				if(_licenseMgr.LicenseNumber < _config.VssUsers.Length)
				{
					BRALATIADebugLog.Log("The VSS user number is over license limit " 
						+ _licenseMgr.LicenseNumber);
					BRALATIAEventLog.WriteEntry("The VSS user number is over license limit " 
						+ _licenseMgr.LicenseNumber, 
						EventLogEntryType.Warning );
					VssUser[] temp = new VssUser[_licenseMgr.LicenseNumber];
					for( int i = 0; i < _licenseMgr.LicenseNumber; i++)
					{
						temp[i] = _config.VssUsers[i];
					}
					_config.VssUsers = temp;
				}
				// Ids are lower-cased so IsValidVssUser matches them without regard to case.
				for( int i = 0; i < _config.VssUsers.Length; i++)
				{
					_vssUserList.Add(_config.VssUsers[i].UserId.ToLower());
				}				
			}
			
			#endregion

			#region Init BRALATIA.Framework

			//Init Vss Databases
			_vssDatabases = new NameObjectCollection();
			_serviceProviders = new NameObjectCollection();
			_formatProviders = new NameObjectCollection();

			//data store
			for( int i = 0; i < _config.DataStores.Length; i ++)
			{
				if( _config.DataStores[i].Enabled == false )continue;
				try
				{
					// Each plugin is created with the current directory set to the base directory.
					System.IO.Directory.SetCurrentDirectory(_currentPath);
					_dataStore = BaseDataStore.CreateInstance(_config.DataStores[i].Assembly);					
					_dataStore.Name = _config.DataStores[i].Name;
					_dataStore.Properties = KeyPair.ToCollection(_config.DataStores[i].Properties);
					if( _dataStore.Connect() == false)
					{
						error = "Failed to connect to data store: " + _config.DataStores[i].Name;
						BRALATIADebugLog.Log(error);
						BRALATIAEventLog.WriteEntry( error , EventLogEntryType.Error);
						return false;
					}
				}
				catch( Exception ex )
				{
					_dataStore = null;
					BRALATIADebugLog.Log(ex.Message);
					BRALATIAEventLog.WriteEntry( ex.Message, EventLogEntryType.Error );
					return false;
				}
				break;
			}

			for( int i = 0; i < _config.VssDatabases.Length; i ++)
			{
				try
				{
					System.IO.Directory.SetCurrentDirectory(_currentPath);
					BaseParser parser = BaseParser.CreateInstance( _config.VssDatabases[i].Assembly);
					parser.Name = _config.VssDatabases[i].Name;
					parser.Properties = KeyPair.ToCollection(_config.VssDatabases[i].Properties);
					// Needs _dataStore, so the data store loop must run first; it replaces the
					// parser's saved position with what the data store recorded for this database
					// name.
					UpdateParserProperties(parser.Properties, parser.Name);
					_vssDatabases.Add( _config.VssDatabases[i].Name, parser );
					// Subscribed before parser.Init so the handler is in place for any entries the
					// parser raises from then on.
					parser.NewData += new NewDataEventHandler (this.NewDataEventHandler);
					parser.Init();
				}
				catch( Exception ex )
				{
					BRALATIADebugLog.Log(ex.Message);
					BRALATIAEventLog.WriteEntry( ex.Message, EventLogEntryType.Error );
					return false;
				}
			}

			for( int i = 0; i < _config.Services.Length; i ++)
			{
				try
				{
					System.IO.Directory.SetCurrentDirectory(_currentPath);
					BaseService service = BaseService.CreateInstance( _config.Services[i].Assembly );
					service.Name = _config.Services[i].Name;
					service.Properties = KeyPair.ToCollection(_config.Services[i].Properties);
					_serviceProviders.Add( _config.Services[i].Name, service );
				}
				catch( Exception ex )
				{
					BRALATIADebugLog.Log(ex.Message);
					BRALATIAEventLog.WriteEntry( ex.Message, EventLogEntryType.Error );
					return false;
				}
			}

			for( int i = 0; i < _config.MessageFormats.Length; i++)
			{
				try
				{
					System.IO.Directory.SetCurrentDirectory(_currentPath);
					BaseFormat format = BaseFormat.CreateInstance( _config.MessageFormats[i].Assembly );
					format.Name = _config.MessageFormats[i].Name;
					format.Properties = KeyPair.ToCollection(_config.MessageFormats[i].Properties);
					_formatProviders.Add( _config.MessageFormats[i].Name, format );					
				}
				catch( Exception ex )
				{
					BRALATIADebugLog.Log(ex.Message);
					BRALATIAEventLog.WriteEntry( ex.Message, EventLogEntryType.Error );
					return false;
				}
			}

			for( int i = 0; i < _config.Reports.Length; ++i )
			{
				// Addresses are joined with semicolons and the trailing separator is trimmed, so
				// two users give "a;b;", which becomes "a;b"; ids that FindUser cannot resolve are
				// skipped.
				string Recipients = "";
				int[] recp = _config.Reports[i].GetRecipientIds();
				if( recp != null)
				{
					for( int j = 0; j < recp.Length; j++)
					{
						User user = _config.FindUser(recp[j]);
						if( user != null) Recipients += (user.DisplayEmail() + ";");
					}
				}
				_config.Reports[i].Recipients = Recipients.TrimEnd(' ', ';');
				// Daily and weekly policies get a window that ends at EndTime and starts one or
				// seven days earlier; real-time reports keep their policy window as configured.
				if( _config.Reports[i].Frequency == ReportFrequency.Daily)
				{
					_config.Reports[i].Policy.StartTime = _config.Reports[i].Policy.EndTime.AddDays(-1.0);
				}
				else if( _config.Reports[i].Frequency == ReportFrequency.Weekly)
				{
					_config.Reports[i].Policy.StartTime = _config.Reports[i].Policy.EndTime.AddDays(-7.0);
				}
			}

			_reportQueue = new SafeQueue();
			_moreReportEvent = new ManualResetEvent(false);
			_reportTimers = new Timer[ _config.Reports.Length ];
			for ( int i = 0; i < _reportTimers.Length; i++)
			{
				if( _config.Reports[i].Frequency == ReportFrequency.RealTime) continue;
				// Created disarmed, with infinite due time and period; Start arms each timer
				// through ResetReportTimer. The report index is passed as the callback state.
				_reportTimers[i] =  new Timer( new TimerCallback(this.ProcessReport), i, Timeout.Infinite, Timeout.Infinite);
			}

			_serviceThread = new Thread( new ThreadStart( this.ServiceThread ) );
			// The worker is started and immediately suspended so it already exists when Start
			// resumes it.
			_serviceThread.Start();
			_serviceThread.Suspend();

			#endregion

			BRALATIAEventLog.WriteEntry("Initialization finished", EventLogEntryType.Information);
			_appState = AppState.Inited;
			return true;
		}

		/// <summary>
		/// Releases the parsers, disposes the timers and ends the worker thread without calling
		/// Stop, so no data store Update happens here.
		/// </summary>
		public bool UnInit()
		{
			if( _appState == AppState.UnInited) return true;
			for ( int i = 0; i < _vssDatabases.Count; i ++ )
			{
				BaseParser parser = (BaseParser)_vssDatabases.Get(i);
				parser.UnInit();
			}
			for ( int i = 0; i < _reportTimers.Length; i++)
			{
				if( _reportTimers[i] != null )_reportTimers[i].Dispose();
				_reportTimers[i] = null;
			}
			StopThreads();			
			_config = null;
			_appState = AppState.UnInited;
			return true;
		}

		private void StopThreads()
		{
			// Acts only on a worker that has started and is not already stopping; the thread is
			// first woken by Resume, the event or Interrupt, then aborted.
			if( ((_serviceThread.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
				&& ((_serviceThread.ThreadState & (System.Threading.ThreadState.Stopped | System.Threading.ThreadState.StopRequested)) == 0) )
			{
				if(((_serviceThread.ThreadState & (System.Threading.ThreadState.Suspended | System.Threading.ThreadState.SuspendRequested)) != 0) )
				{
					_serviceThread.Resume();
					_moreReportEvent.Set();
					_serviceThread.Interrupt();
					_serviceThread.Abort();
				}
				else if( ((_serviceThread.ThreadState & System.Threading.ThreadState.AbortRequested) == 0) ) 
				{
					if(((_serviceThread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) != 0) )
					{
						_serviceThread.Interrupt();
						_serviceThread.Abort();
					} 
					else
					{
						_moreReportEvent.Set();
						_serviceThread.Interrupt();
						_serviceThread.Abort();
					}
				}
			}
			// Waits at most ten seconds for the worker to end and carries on whether or not it
			// has.
			_serviceThread.Join(10* 1000);
		}

		public bool Start()
		{
			// Requires a successful Init; from Inited or Stopped it resumes the worker, arms the
			// scheduled timers and starts each parser.
			if( _appState == AppState.UnInited) return false;
			if( _appState == AppState.Started) return true;
			BRALATIAEventLog.WriteEntry("Starting service...", EventLogEntryType.Information );
			bool error = false;
			_serviceThread.Resume();
			for ( int i = 0; i < _reportTimers.Length; i++)
			{
				this.ResetReportTimer(i);
			}
			
			for ( int i = 0; i < _vssDatabases.Count; i ++ )
			{
				BaseParser parser = (BaseParser)_vssDatabases.Get(i);
				if(!parser.Start())
				{
					BRALATIAEventLog.WriteEntry("Failed to parse journal file for vss: " + parser.Name, EventLogEntryType.Error );
					error = true;
				}
			}
			// If any parser fails, Stop rolls back the timers and other parsers that were already
			// started. The state is set to Started first, since Stop does nothing while it is Inited.
			if(error)
			{
				this._appState = AppState.Started;
				this.Stop();
				BRALATIAEventLog.WriteEntry("Service stopped since error occurred", EventLogEntryType.Error );
				return false;
			}
			
			this._appState = AppState.Started;			
			BRALATIAEventLog.WriteEntry("Service started", EventLogEntryType.Information );
			return true;
		}

		public bool Stop()
		{
			if( _appState == AppState.UnInited) return false;
			// Stopping from Inited has nothing to undo, so it returns true without work.
			if( _appState == AppState.Stopped || _appState == AppState.Inited)return true;
			BRALATIAEventLog.WriteEntry("Stopping service...", EventLogEntryType.Information );
			for ( int i = 0; i < _vssDatabases.Count; i ++ )
			{
				BaseParser parser = (BaseParser)_vssDatabases.Get(i);
				parser.Stop();
			}
			// Flushes the data store once all parsers have been stopped.
			_dataStore.Update();
			//stop timers			
			for ( int i = 0; i < _reportTimers.Length; i++)
			{
				if( _reportTimers[i] != null )_reportTimers[i].Change(Timeout.Infinite, Timeout.Infinite);
			}
			//stop service thread
			if( (_serviceThread.ThreadState & (System.Threading.ThreadState.Unstarted | System.Threading.ThreadState.Stopped | System.Threading.ThreadState.Suspended | System.Threading.ThreadState.SuspendRequested)) == 0)
			{
				_serviceThread.Suspend();
			}			
			BRALATIAEventLog.WriteEntry("Service stopped", EventLogEntryType.Information );
			this._appState = AppState.Stopped;
			return true;
		}
		
		/// <summary>
		/// Must be assigned before Init, which passes it to LicenseMgr to check the license file.
		/// </summary>
		public byte[] MagicArray
		{
			set { _magicArray = value;}
		}
		

		#region private helpers
		/// <summary>
		/// DueTimeFromNow is used as seconds and raised to at least 10, so a value of 3 arms the
		/// timer for 10000 ms. With an infinite period the timer fires once, and ProcessReport
		/// re-arms it. Real-time slots have no timer and return true.
		/// </summary>
		private bool ResetReportTimer(int index)
		{
			if( _reportTimers[index] != null)				
			{
				int l = _config.Reports[index].DueTimeFromNow();
				if( l < 10 ) l = 10;
				return _reportTimers[index].Change(1000 * l, Timeout.Infinite);
			}
			return true;
		}

		private void ProcessReport( object state)
		{
			// The state is the report index given when the timer was created; an out-of-range
			// index returns without re-arming the timer.
			int index = (int)state;
			if ( index < 0 || index > _config.Reports.Length - 1 )return;
			Report report = _config.Reports[index];
			report.ResetTimeInterval();
			Entry[] entries = this.FilterDataEntryWithLicensedVssUserList(_dataStore.QueryData(report.Policy));
			// An empty result queues nothing, but the timer is still re-armed below.
			if( entries != null && entries.Length > 0)
			{
				ReportQueueData data = new ReportQueueData( report, entries);
				_reportQueue.Enqueue(data);
				_moreReportEvent.Set();
			}			
			this.ResetReportTimer(index);
		}

		/// <summary>
		/// Runs on the parser event's thread; each real-time report filters the same new entries by
		/// its own policy, and the event is set once after all matches are queued.
		/// </summary>
		private void ProcessRealTimeReports(Entry[] data)
		{
			bool moreReport = false;
			for ( int i = 0; i < _config.Reports.Length; ++i )
			{
				if( _config.Reports[i].Frequency == ReportFrequency.RealTime )
				{
					_config.Reports[i].ResetTimeInterval();
					Entry[] EntriesToReport = this.FilterDataEntryWithLicensedVssUserList(BaseDataStore.FilteData( data , _config.Reports[i].Policy ));
					if( EntriesToReport != null && EntriesToReport.Length > 0)
					{
						ReportQueueData queueData = new ReportQueueData(_config.Reports[i], EntriesToReport);
						_reportQueue.Enqueue(queueData);
						moreReport = true;
					}
				}
			}
			if( moreReport )_moreReportEvent.Set();
		}

		/// <summary>
		/// Entries are cached and persisted before real-time reports are queued, so later scheduled
		/// queries on the data store already include them.
		/// </summary>
		private bool NewDataEventHandler(object sender, NewDataEventArgs e)
		{
			Entry[] data = e.EntryData;
			ParserInfo parserInfo = e.Info;			
			_dataStore.CacheData( data, parserInfo );
			_dataStore.Update();
			ProcessRealTimeReports(e.EntryData);			
			return true;
		}

		/// <summary>
		/// The only consumer of _reportQueue; it loops until StopThreads aborts it.
		/// </summary>
		private void ServiceThread()
		{
			while( true )
			{
				_moreReportEvent.WaitOne();
				// Reset comes before the drain, so an item enqueued while draining sets the event
				// again and is sent on the next pass.
				_moreReportEvent.Reset();
				ReportQueueData data = null;
				while( (data = (ReportQueueData)_reportQueue.Dequeue() ) != null)
				{
					// Services and formats are looked up by the names the report gives; if either
					// is missing, the item is dropped without being sent.
					BaseService sp = ((BaseService)_serviceProviders.Get( data.report.ActiveService));
					BaseFormat fp = ((BaseFormat)_formatProviders.Get( data.report.MessageFormat));
					if( sp != null && fp != null)
					{
						sp.SendReport( data.report, data.data, fp );
					}
				}	
			}
		}

		/// <summary>
		/// When the data store holds info for this database name, its update time and raw data
		/// length replace any configured LastModificationTime and LastFileLength; otherwise the
		/// configured values stay.
		/// </summary>
		private void  UpdateParserProperties( NameValueCollection Properties,string VssName)
		{
			ParserInfo info = _dataStore.GetParserInfo( VssName);
			if( info.Name == VssName )
			{
				Properties.Remove( "LastModificationTime");
				Properties.Remove( "LastFileLength");
				Properties.Add( "LastModificationTime", info.UpdateTime.ToString());
				Properties.Add( "LastFileLength", info.RawDataLength.ToString());
			}
		}


		/// <summary>
		/// With an expired evaluation the result starts with one placeholder entry whose fields are
		/// masked and whose comment carries the expiry notice; each other entry is kept only if its
		/// user passes IsValidVssUser.
		/// </summary>
		Entry[] FilterDataEntryWithLicensedVssUserList(Entry[] data)
		{
			ArrayList result = new ArrayList();
			if( _licenseMgr.EvalVersion && _licenseMgr.DayLeft <= 0 )
			{
				Entry expired = new Entry();
				expired.User = "***";
				expired.Action = "***";
				expired.Version = 0;
				expired.Date = DateTime.Now;
				expired.VssDateTime= DateTime.Now.ToShortDateString();
				expired.Path = "***";
				expired.VssName = "***";
				expired.Comment = "(Your VSSAction evaluation has expired, please go to http://www.vendor.example to purchase valid licenses)";
				result.Add( expired );
			}
			for( int i = 0; i < data.Length; i ++)
			{
				Entry entry = data[i];
				if( IsValidVssUser(entry.User) )result.Add( entry );
			}
			return (Entry[])result.ToArray(typeof(Entry));		
		}

		/// <summary>
		/// Known ids pass, and an unknown id is admitted and remembered while fewer ids than
		/// LicenseNumber are stored. With a license of 5 and 3 configured users, the next two new
		/// ids pass and a sixth distinct id is rejected.
		/// </summary>
		bool IsValidVssUser(string UserId)
		{
			if( _vssUserList.Contains(UserId.ToLower()))return true;
			if( _vssUserList.Count < _licenseMgr.LicenseNumber )
			{
				_vssUserList.Add(UserId.ToLower());
				return true;
			}
			return false;
		}

		#endregion
	}
}
