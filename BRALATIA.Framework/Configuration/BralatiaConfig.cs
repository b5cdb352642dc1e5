using System;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;

using BRALATIA.Framework;
using BRALATIA.Framework.Services;
using BRALATIA.Framework.Format;
using BRALATIA.Framework.DataStore;
using BRALATIA.Framework.Parsers;

namespace BRALATIA.Framework.Configuration
{
	/// <summary>
	/// Summary description for BralatiaConfig.
	/// </summary>
	[Serializable, XmlRootAttribute("vssaction.configuration")]
	public class BralatiaConfig
	{
		// hold the file path
		private string _configFile;
		// dirty or not
		private bool _updated;

		/// <summary>
		/// Speifies the next user id to be used.
		/// </summary>
		[XmlElement("nextuserid")] public static int NextUserID = 1000;

		/// <summary>
		/// Datastore configured.
		/// </summary>
		[XmlElement("datastore")] public DataStore[] DataStores;

		/// <summary>
		/// VSS database configured.
		/// </summary>
		[XmlElement("vssdatabase")] public Database[] VssDatabases;

		/// <summary>
		/// Users configured.
		/// </summary>
		[XmlElement("recipient")] public User[] Users;

		/// <summary>
		/// VSS users and email mapping information.
		/// </summary>
		[XmlElement("vssuser")] public VssUser[] VssUsers;

		/// <summary>
		/// Services configured.
		/// </summary>
		[XmlElement("service")] public Service[] Services;

		/// <summary>
		/// Message formats configured.
		/// </summary>
		[XmlElement("messageformat")] public MessageFormat[] MessageFormats;

		/// <summary>
		/// Reports configured.
		/// </summary>
		[XmlElement("report")] public Report[] Reports;

		/// <summary>
		/// Indicate whether the configuration has been changed or not.
		/// </summary>
		[XmlIgnore] 
		public bool Updated 
		{
			get { return _updated; }
			set { _updated = value; }
		}

		/// <summary>
		/// Return the next user id
		/// </summary>
		public static int GetNextUserID()
		{
			// Pre-increments the shared static counter, so the first id handed out after Load is
			// one above the largest loaded id plus one; with ids 1000..1005 loaded, NextUserID
			// becomes 1006 and this returns 1007. The counter is static, so every instance shares
			// it and concurrent callers are not synchronized.
			NextUserID ++;
			return NextUserID;
		}

		/// <summary>
		/// Return the largest user id in configuration
		/// </summary>
		private int GetMaxUserID()
		{
			// A missing recipient list yields 1000, so Load sets NextUserID to 1001. A present
			// list starts from 0, so ids below 1000 keep the counter below its field default.
			if( this.Users == null )
				return 1000;

			int id = 0;
			for( int i = 0; i < this.Users.Length; i ++ )
			{
				if( id < this.Users[i].ID )
					id = this.Users[i].ID;
			}

			return id;
		}

		/// <summary>
		/// Returns the email of the first recipient with a matching id, or an empty string when
		/// there is no list or no match.
		/// </summary>
		public string GetEmailFronUserId( int id )
		{
			if( this.Users == null )
				return "";

			for( int i = 0; i < this.Users.Length; i ++ )
			{
				if( id == this.Users[i].ID )
					return this.Users[i].Email;
			}
			return "";
		}

		/// <summary>
		/// Load configuration from a file
		/// </summary>
		/// <param name="configFile">configuration file path</param>
		/// <returns>BralatiaConfig object</returns>
		public static BralatiaConfig Load( string configFile )
		{
			BralatiaConfig config = null;
			XmlTextReader r = null;
			try
			{
				r = new XmlTextReader(configFile);
				// Clearing the resolver keeps the reader from fetching external DTDs or entities
				// referenced by the file.
				r.XmlResolver = null;

				XmlSerializer serializer = new XmlSerializer( typeof(BralatiaConfig) );

				// event handlers for error and warning
				serializer.UnknownAttribute += new XmlAttributeEventHandler(serializer_UnknownAttribute); 
				// Unknown XML content is only logged through these handlers; deserialization
				// carries on and the content is dropped on the next save.
				serializer.UnknownElement += new XmlElementEventHandler(serializer_UnknownElement);
				serializer.UnknownNode += new XmlNodeEventHandler(serializer_UnknownNode);

				config = (BralatiaConfig) serializer.Deserialize( r );
				// Runs before the null lists are replaced, so a file with no recipients seeds the
				// counter from the 1000 fallback.
				NextUserID = config.GetMaxUserID() + 1;
				config._configFile = configFile;
				// Replacing a null list with an empty one below marks the config dirty, so the
				// next Save() writes the normalized file back.
				config._updated = false;

				#region Init variables to empty values if they are null
				
				if( config.DataStores == null )
				{
					config.DataStores = new DataStore[0];
					config._updated = true;
				}

				if( config.VssDatabases == null )
				{
					config.VssDatabases = new Database[0];
					config._updated = true;
				}

				if( config.Users == null )
				{
					config.Users = new User[0];
					config._updated = true;
				}

				if( config.VssUsers == null )
				{
					config.VssUsers = new VssUser[0];
					config._updated = true;
				}

				if( config.Services == null )
				{
					config.Services = new Service[0];
					config._updated = true;
				}

				if( config.MessageFormats == null )
				{
					config.MessageFormats = new MessageFormat[0];
					config._updated = true;
				}

				if( config.Reports == null )
				{
					config.Reports = new Report[0];
					config._updated = true;
				}

				for( int i=0; i<config.Reports.Length; i++ )
				{
				   // Assumes each report has a non-null Policy; a null one throws here, the error
				   // is logged, and Load returns the already deserialized config with some lists
				   // still unnormalized.
				   if( config.Reports[i].Policy.Queries == null )
				   {
					  config.Reports[i].Policy.Queries = new Policy.Query[0];
					  config._updated = true;
				   }
				}

				#endregion
				
			}
			catch( Exception err )
			{
				// Any failure is only logged; the caller gets null if deserialization failed, so
				// callers must check for null.
				BRALATIADebugLog.Log( err.Message );
				BRALATIAEventLog.WriteEntry( err.Message, EventLogEntryType.Error );
			}
			finally
			{
				if( r != null )
					r.Close();
			}
			return config;
		}

		/// <summary>
		/// Save changes in configuration, return true if save successfully, else return false.
		/// </summary>
		public bool Save()
		{
			if( _updated )
			{
				// The dirty flag is cleared only on success, so a failed save is tried again on
				// the next call.
				bool result = Save( _configFile );
				if( result )
					_updated = false;
				return result;
			}
			// Nothing to write counts as success.
			return true;
		}

		/// <summary>
		/// Save a BralatiaConfig object to a file, return true if save successfully, else return false.
		/// </summary>
		/// <param name="configFile">Configuration file path</param>
		public bool Save( string configFile )
		{
			FileStream s = null;
			try
			{
				// The configuration is serialized in memory first, so a serialization error leaves
				// the file on disk as it was.
				MemoryStream m = new MemoryStream();
				XmlSerializer serializer = new XmlSerializer( typeof(BralatiaConfig) );
				serializer.Serialize( m, this );
				s = new FileStream(configFile, FileMode.Create, FileAccess.Write, FileShare.None );
				m.WriteTo( s );
			}
			catch( Exception err )
			{
				BRALATIADebugLog.Log( err.Message );
				BRALATIAEventLog.WriteEntry( err.Message, EventLogEntryType.Error );
				return false;
			}
			finally
			{
				if( s != null )
					s.Close();
			}
			return true;
		}

		/// <summary>
		/// Handler for un-known xml attribute
		/// </summary>
		public static void serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
		{
			BRALATIADebugLog.Log( "Unknown Attribute " + e.Attr.Name + " " + e.Attr.InnerXml );
			BRALATIAEventLog.WriteEntry( "Unknown Attribute " + e.Attr.Name + " " + e.Attr.InnerXml, EventLogEntryType.Error );
		}

		/// <summary>
		/// Handler for un-known xml element
		/// </summary>
		public static void serializer_UnknownElement(object sender, XmlElementEventArgs e)
		{
			BRALATIADebugLog.Log( "Unknown Element " + e.Element.Name + " " + e.Element.InnerXml );
			BRALATIAEventLog.WriteEntry( "Unknown Element " + e.Element.Name + " " + e.Element.InnerXml, EventLogEntryType.Error );
		}

		/// <summary>
		/// Handler for un-known xml node
		/// </summary>
		public static void serializer_UnknownNode(object sender, XmlNodeEventArgs e)
		{
			BRALATIADebugLog.Log( "Unknown Node " + e.NodeType + " " + e.Name );
			BRALATIAEventLog.WriteEntry( "Unknown Node " + e.NodeType + " " + e.Name, EventLogEntryType.Error );
		}

		/// <summary>
		/// Return the names of all services configured.
		/// </summary>
		/// <returns>sevices names</returns>
		public string[] GetServices()
		{
			// These name getters assume Load has replaced the null lists; on a config built any
			// other way they throw on a null array.
			string[] serviceNames = new string[this.Services.Length];
			for( int i = 0; i < this.Services.Length; i ++ )
				serviceNames[i] = this.Services[i].Name;

			return serviceNames;
		}

		/// <summary>
		/// Return the names of all formats configured.
		/// </summary>
		/// <returns>format names</returns>
		public string[] GetFormats()
		{
			string[] formatNames = new string[this.MessageFormats.Length];
			for( int i = 0; i < this.MessageFormats.Length; i ++ )
				formatNames[i] = this.MessageFormats[i].Name;

			return formatNames;
		}

		/// <summary>
		/// Return VSS database names
		/// </summary>
		public string[] GetVSSDatabases()
		{
			string[] vssNames = new string[this.VssDatabases.Length];
			for( int i = 0; i < VssDatabases.Length; i ++ )
				vssNames[i] = this.VssDatabases[i].Name;

			return vssNames;
		}

		/// <summary>
		/// Return the path of srcsafe.ini file by the alias name of VSS database
		/// </summary>
		public string GetSrciniFile( string vssName )
		{
			for( int i=0; i<this.VssDatabases.Length; i++ )
			{
				// Database names are compared ignoring case, while ValidateDataIntegraty matches
				// query database names case-sensitively.
				if( String.Compare( vssName, this.VssDatabases[i].Name, true ) == 0 )
					return this.VssDatabases[i]["Srcsafe Ini File"];
			}

			return "";
		}

		/// <summary>
		/// Search for a user with specified ID
		/// </summary>
		public User FindUser( int id )
		{
			for( int i=0; i<Users.Length; i++ )
			{
				if( Users[i].ID == id )
					return Users[i];
			}
			// Returns null when no recipient has the id; Users must not be null.
			return null;
		}

		/// <summary>
		/// Validate configuration
		/// </summary>
		public string ValidateConfiguration( string filePath )
		{
			string errorMessage = "";
			
			// The checks run in a fixed order and stop at the first non-empty message, so at most
			// one problem is reported per call.
			errorMessage = ValidateParsers( filePath );
			if( !errorMessage.Equals("") )
			  return errorMessage;

			errorMessage = ValidateDatasore( filePath );
			if( !errorMessage.Equals("") )
			  return errorMessage;

			errorMessage = ValidateServices( filePath );
			if( !errorMessage.Equals("") )
			  return errorMessage;

			errorMessage = ValidateFormats( filePath );
			if( !errorMessage.Equals("") )
			  return errorMessage;

			errorMessage = ValidateUsers();
			if( !errorMessage.Equals("") )
			  return errorMessage;

			return errorMessage;
		}

		/// <summary>
		/// Validate datastore
		/// </summary>
		private string ValidateDatasore( string filePath )
		{
			string errorMessage = "";
			bool found = false;
			BaseDataStore ds = null;

			if( this.DataStores.Length == 0 )
			{
				errorMessage = "No datastore is configured";
				return errorMessage;
			}

			// Only enabled datastores are tried. The loop stops at the first one whose creation
			// succeeds, even if its Validate returns an error, and moves on to the next enabled
			// one only when an exception is thrown.
			for( int n=0; n<this.DataStores.Length; n++ )
			{
				if( this.DataStores[n].Enabled )
				{
					found = true;
					try
					{
						// Changes the process-wide current directory, presumably so plugin
						// assemblies named by relative path resolve against filePath; this is not
						// undone afterwards.
						Directory.SetCurrentDirectory( filePath );
						ds = BaseDataStore.CreateInstance( this.DataStores[n].Assembly );
						ds.Name = this.DataStores[n].Name;
						ds.Properties = KeyPair.ToCollection( this.DataStores[n].Properties );
						errorMessage = ds.Validate();
					}
					catch( Exception err )
					{
						errorMessage = err.Message;
						continue;
					}
					break;
				}
			}

			// This message overrides any earlier one only when no datastore is enabled at all.
			if (!found)
			{
				errorMessage = "At least one datastore must be enabled.";
			}

			return errorMessage;
		}

		/// <summary>
		/// Validate parsers
		/// </summary>
		private string ValidateParsers( string filePath )
		{
			string errorMessage = "";

			if( this.VssDatabases.Length == 0 )
			{
				errorMessage = "No VSS database is configured.";
				return errorMessage;
			}

			// The loop stops at the first database whose Validate result is not empty, or at the
			// first exception.
			for( int i=0; i< this.VssDatabases.Length; i++ )
			{				
				try
				{
					Directory.SetCurrentDirectory( filePath );
					BaseParser bp = BaseParser.CreateInstance(this.VssDatabases[i].Assembly);
					bp.Name = this.VssDatabases[i].Name;
					bp.Properties = KeyPair.ToCollection( this.VssDatabases[i].Properties );
					errorMessage = bp.Validate();
					if( !errorMessage.Equals("") )
						break;
				}
				catch( Exception err )
				{
					errorMessage = err.Message;
					break;
				}
			}
			return errorMessage;
		}

		/// <summary>
		/// Validate Services
		/// </summary>
		private string ValidateServices( string filePath )
		{
			string errorMessage = "";

			if( this.Services.Length == 0 )
			{
				errorMessage = "No service is configured.";
				return errorMessage;
			}

			
			// Same rule as for parsers: the first error or exception stops the loop.
			for( int i=0; i< this.Services.Length; i++ )
			{
				try
				{
					Directory.SetCurrentDirectory( filePath );
					BaseService bs = BaseService.CreateInstance(this.Services[i].Assembly);
					bs.Name = this.Services[i].Name;
					bs.Properties = KeyPair.ToCollection( this.Services[i].Properties );
					errorMessage = bs.Validate();
					if( !errorMessage.Equals("") )
						break;
				}
				catch( Exception err )
				{
					errorMessage = err.Message;
					break;
				}
			}
			return errorMessage;
		}

		/// <summary>
		/// Validate Message Formats
		/// </summary>
		private string ValidateFormats( string filePath )
		{
			string errorMessage = "";
			if( MessageFormats.Length == 0 )
			{
				errorMessage = "No message format is configured.";
				return errorMessage;
			}

			// Same rule: the first error or exception stops the loop.
			for( int i=0; i< MessageFormats.Length; i++ )
			{	
				try
				{
					Directory.SetCurrentDirectory( filePath );
					BaseFormat bf = BaseFormat.CreateInstance(MessageFormats[i].Assembly);
					bf.Name = MessageFormats[i].Name;
					bf.Properties = KeyPair.ToCollection( MessageFormats[i].Properties );
					errorMessage = bf.Validate();
					if( !errorMessage.Equals("") )
						break;
				}
				catch( Exception err )
				{
					errorMessage = err.Message;
					break;
				}
			}
			return errorMessage;
		}

		/// <summary>
		/// Validate Users
		/// </summary>
		private string ValidateUsers()
		{
			string errorMessage = "";
			if( this.Users.Length == 0 )
			{
				errorMessage = "No recipient is configured.";
				return errorMessage;
			}

			return errorMessage;
		}


		/// <summary>
		/// Validate reports configuration, the report should include recipients, queries, and the neames of the services,
		/// VSS databases and message formats used should be match those in the configuration.
		/// </summary>
		public string ValidateDataIntegraty()
		{
			string errorMessage = "";

			string[] vssNames = GetVSSDatabases();
			string[] serviceNames = GetServices();
			string[] formatNames = GetFormats();

			// Reports is null only if Load was skipped; the name getters above would already have
			// thrown on null lists.
			if( this.Reports == null || this.Reports.Length == 0 )
			{
				errorMessage = "No report is configured.";
				return errorMessage;
			}

			for( int i=0; i<Reports.Length; i++ )
			{
				bool found = false;

				#region Check the service used in reports
				
				for( int s = 0; s < serviceNames.Length; s ++ )
				{
					// Service and format names match case-sensitively, and a null ActiveService or
					// MessageFormat throws.
					if( Reports[i].ActiveService.Equals(serviceNames[s]) )
					{
						found = true;
						break;
					}
				}
				if( !found )
				{
					errorMessage = "Invalid service name in report \"" + Reports[i].Name + "\".";
					break;
				}

				#endregion

				#region Check message formats used in reports

				found = false;
				for( int n = 0; n < formatNames.Length; n ++ )
				{
					if( Reports[i].MessageFormat.Equals(formatNames[n]) )
					{
						found = true;
						break;
					}
				}
				if( !found )
				{
					errorMessage = "Invalid message format in report \"" + Reports[i].Name + "\".";
					break;
				}

				#endregion

				#region Check Recipient ids in report
				int[] ids = Reports[i].GetRecipientIds();
				// A single id of 0 is taken to mean no recipients; ids of recipients that do not
				// exist are not checked.
				if( ids==null || ( ids.Length==1 && ids[0] == 0) )
				{
					errorMessage = "There is no recipient for report \"" + Reports[i].Name + "\".";
					break;
				}
				#endregion

				#region Check queries needed by the report

				if(  Reports[i].Policy.Queries.Length == 0 )
				{
					errorMessage = "No query is defined in report \"" + Reports[i].Name + "\".";
					break;
				}

				for( int n=0; n < Reports[i].Policy.Queries.Length; n ++ )
				{
					if( Reports[i].Policy.Queries[n].VssDatabase == "" )
					{
						errorMessage = "Empty VSS database name in report/query \"" + Reports[i].Name + "/" + Reports[i].Policy.Queries[n].Name + "\".";
						// This break leaves only the query loop; the check at the end of the
						// report loop then stops the outer loop.
						break;
					}

					found = false;
					for( int j=0; j<vssNames.Length; j++ )
					{
						if( Reports[i].Policy.Queries[n].VssDatabase.Equals(vssNames[j]) )
						{
							found = true;
							break;
						}
					}

					if( !found )
					{
						errorMessage = "Invalid VSS database name in report \"" + Reports[i].Name + "\".";
						break;
					}
				}

				#endregion

				// Propagates errors from the inner query loop, whose break cannot leave this loop.
				if( !errorMessage.Equals("") )
					break;
			}

			return errorMessage;
		}

	}  // Class BralatiaConfig
	

}  // namespace
