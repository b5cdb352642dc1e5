using System;
using System.Reflection;
using System.Collections.Specialized;

using BRALATIA.Framework.DataStore;
using BRALATIA.Framework.Configuration;

namespace BRALATIA.Framework.Format
{
	/// <summary>
	/// This class serves as the abstract base type for all report format.
	/// </summary>
	public abstract class BaseFormat
	{
		protected string _description = "This is the base type for report format.";
		protected string _name = "";

        /// <summary>
        /// Properties
        /// </summary>
        protected NameValueCollection _properties;

        /// <summary>
        /// TextStyles
        /// </summary>
        protected StringCollection _textStyles;

        /// <summary>
        /// Constructor
        /// </summary>
		protected BaseFormat(){}

        /// <summary>
        /// Create a report in specific format.
        /// </summary>
        /// <param name="entryData"></param>
        /// <returns></returns>
        public abstract string WriteReport(Report report, Entry[] entryData);

        /// <summary>
        /// Called before report generation if neccessary.
        /// </summary>
        /// <returns></returns>
        public virtual bool PrepareTemplate()
        {
            return true;
        }

        /// <summary>
        /// Format configuration. Override if necessary.
        /// </summary>
        public virtual bool ConfigProperties(object owner)
        {
            return true;
        }

        /// <summary>
        /// Validate
        /// </summary>
        /// <returns></returns>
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
        /// TextStyles
        /// </summary>
        public StringCollection TextStyles
        {
            get { return _textStyles; }
        }

        /// <summary>
        /// Create an instance of BaseParser given an assembly.
        /// </summary>
        public static BaseFormat CreateInstance(string assemblyName)
        {
            string BaseFullName = "BRALATIA.Framework.Format.BaseFormat";
            Assembly assembly = null;
            BaseFormat instance = null;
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
                        instance = (BaseFormat)Activator.CreateInstance(t);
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
