using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Runtime.CompilerServices;

using BRALATIA.Framework.DataStore;

namespace BRALATIA.Framework.Parsers
{
    /// <summary>
    /// Summary description for NewDataEventArgs.
    /// </summary>
    public class NewDataEventArgs : System.EventArgs
    {
        public Entry[] EntryData;
        public ParserInfo Info;
    }

    /// <summary>
	/// This class serves as the abstract base type for all log parsers.
	/// </summary>
	public abstract class BaseParser
	{
		protected string _description = "This is the base type for log parser.";
		protected string _name = "";

        /// <summary>
        /// Properties
        /// </summary>
        protected NameValueCollection _properties;

        /// <summary>
        /// parserinfo
        /// </summary>
        protected ParserInfo _info;

        /// <summary>
        /// NewData event
        /// </summary>
		public event NewDataEventHandler NewData;

        /// <summary>
        /// Constructor
        /// </summary>
		protected BaseParser(){}

        /// <summary>
        /// Initialize parser internally.
        /// </summary>
        public abstract bool Init();

        /// <summary>
        /// Uninitialize parser.
        /// </summary>
        public abstract void UnInit();

        /// <summary>
        /// Start the parser to watch and send data.
        /// </summary>
        /// <returns></returns>
        public abstract bool Start();

        /// <summary>
        /// Stop the parser.
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// Send new data to data store.
        /// </summary>
        protected bool FireNewData(Entry[] entryData)
        {
            if (NewData != null)
            {
                NewDataEventArgs e = new NewDataEventArgs();
                e.EntryData = entryData;
                e.Info = _info;
                return NewData(this, e);
            }

            return true;
        }

        /// <summary>
        /// Parser configration. Override if necessary.
        /// </summary>
        public virtual bool ConfigProperties(object owner)
        {
            return true;
        }

        /// <summary>
        /// Validate
        /// </summary>
        public virtual string Validate()
        {
            return "";
        }
        
        /// <summary>
        /// GetVSSUsers
        /// </summary>
        public virtual string[] GetVSSUsers()
        {
            return new string[0];
        }

        public string Description
		{
			get { return _description; }
		}
		
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

        /// <summary>
        /// Properties
        /// </summary>
        public NameValueCollection Properties
        {
            get { return _properties; }
            set { _properties = value; }
        }

        /// <summary>
        /// ParserInfo
        /// </summary>
        public ParserInfo Info
        {
            get { return _info; }
            set { _info = value; }
        }

        /// <summary>
        /// Create an instance of BaseParser given an assembly.
        /// </summary>
        public static BaseParser CreateInstance(string assemblyName)
        {
            string BaseFullName = "BRALATIA.Framework.Parsers.BaseParser";
            Assembly assembly = null;
            BaseParser instance = null;
            try
            {
                // get the type to be instanced
                assembly = Assembly.LoadFrom(assemblyName);
                Type[] types = assembly.GetTypes();
                foreach (Type t in types)
                {
                    if (BaseFullName != t.FullName
                        && t.BaseType != null && t.BaseType.FullName == BaseFullName)
                    {
                        instance = (BaseParser)Activator.CreateInstance(t);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                BRALATIAEventLog.WriteEntry("Failed to load " + assemblyName + ". " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return instance;
        }

    }
}
