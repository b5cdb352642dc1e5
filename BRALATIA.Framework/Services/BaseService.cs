using System;
using System.Reflection;
using System.Collections.Specialized;

using BRALATIA.Framework.DataStore;
using BRALATIA.Framework.Format;
using BRALATIA.Framework.Configuration;

namespace BRALATIA.Framework.Services
{
	/// <summary>
	/// This class serves as the abstract base type for all report services.
	/// </summary>
	public abstract class BaseService
	{
		protected string _description = "This is the base type for report service.";
		protected string _name = "";

        /// <summary>
        /// Properties
        /// </summary>
        protected NameValueCollection _properties;

        /// <summary>
        /// Constructor
        /// </summary>
		protected BaseService(){}

        /// <summary>
        /// Send the entry data via mail in the specific format.
        /// </summary>
        /// <param name="entryData"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public abstract bool SendReport(Report report, Entry[] entryData, BaseFormat format);

        /// <summary>
        /// Custom Configuration. Override if necessary.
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
        /// Create an instance of BaseParser given an assembly.
        /// </summary>
        public static BaseService CreateInstance(string assemblyName)
        {
            string BaseFullName = "BRALATIA.Framework.Services.BaseService";
            Assembly assembly = null;
            BaseService instance = null;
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
                        instance = (BaseService)Activator.CreateInstance(t);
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
