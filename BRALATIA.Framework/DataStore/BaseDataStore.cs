using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Text.RegularExpressions;

using BRALATIA.Framework.Configuration;
using BRALATIA.Framework;

namespace BRALATIA.Framework.DataStore
{
	/// <summary>
	/// This class serves as the abstract base type for all data store.
	/// </summary>
	public abstract class BaseDataStore
	{
		protected string _description = "This is the base type for datastore.";
		protected string _name = "";

        /// <summary>
        /// Properties
        /// </summary>
        protected NameValueCollection _properties;

		protected BaseDataStore(){}

        /// <summary>
        /// Connect with a datastore
        /// </summary>
        /// <returns>TRUE if success; FALSE if fail</returns>
        public abstract bool Connect();

        /// <summary>
        /// Update cached datastore. Called before querying.
        /// </summary>
        /// <returns></returns>
        public abstract bool Update();

        /// <summary>
        /// Disconnect from a datastore
        /// </summary>
        public abstract void DisConnect();

        /// <summary>
        /// CacheData
        /// </summary>
        /// <param name="entryData"></param>
        public abstract void CacheData(Entry[] entryData, ParserInfo info);

        /// <summary>
        /// Query the local cache for data. This function is for datasource that want to handle
        /// local caches by itself.
        /// </summary>
        /// <returns></returns>
		public abstract Entry[] QueryData(Policy policy);

        /// <summary>
        /// GetParserInfo
        /// </summary>
        /// <param name="VssName"></param>
        /// <returns></returns>
        public abstract ParserInfo GetParserInfo(string VssName);

        /// <summary>
        /// Data source configuration. Override if necessary.
        /// </summary>
        public virtual bool ConfigProperties(object owner)
        {
            return true;
        }

        /// <summary>
        /// Validate datastore config. Override if necessary.
        /// </summary>
        public virtual string Validate()
        {
            return "";
        }

        /// <summary>
        /// Filte the data according the polity.
        /// </summary>
        /// <param name="data">all entry data</param>
        /// <param name="policy">the filter criteria</param>
        /// <returns></returns>
        public static Entry[] FilteData(Entry[] data, Policy policy)
        {
            ArrayList arr = new ArrayList();
            
            // verify time interval first
            if (policy.StartTime > policy.EndTime)
            {
                return null;
            }
            
            // create regular expressions for every query
            Regex[] exps = new Regex[policy.Queries.Length];
            for (int i = 0; i < policy.Queries.Length; i++)
            {
                exps[i] = new Regex(__BuildRegularExpressString(policy.Queries[i]), RegexOptions.IgnoreCase);
            }
            
            // filte data according the policy
            for (int i = 0; i < data.Length; i++)
            {
                Entry dr = data[i];
                if (__IsWantedDataEntry(dr, policy, exps))
                {
                    arr.Add(dr);
                }
            }
            
            return (Entry[])arr.ToArray(typeof(Entry));
        }

        /// <summary>
        /// Returns true if this data entry is wanted.
        /// </summary>
        /// <param name="dr">Data to be tested</param>
        /// <param name="policy">The filter criteria</param>
        /// <param name="exps">Regular expressions</param>
        /// <returns></returns>
        private static bool __IsWantedDataEntry(Entry dr, Policy policy, Regex[] exps)
        {
            DateTime time = dr.Date;
            if (time < policy.StartTime || time > policy.EndTime)
            {
                return false;
            }

            for (int i = 0; i < policy.Queries.Length; i++)
            {       
                if (__IsWantedDataEnryForQuery(dr, policy.Queries[i], exps[i]))
                {
                    return true;
                }    
            }

            return false;
        }

        /// <summary>
        /// Returns true if this data entry is wanted.
        /// </summary>
        /// <param name="dr">Data to be tested</param>
        /// <param name="q">A query</param>
        /// <param name="exp">Regular expression</param>
        /// <returns></returns>
        private static bool __IsWantedDataEnryForQuery(Entry dr, Policy.Query q, Regex exp)
        {
            string path = dr.Path.ToLower();
            string action = dr.Action.ToLower();
            string VssName = dr.VssName.ToLower();

            // event filter
            if (VssName != q.VssDatabase.ToLower())
            {
                return false;
            }

            int actionNumber = VssActionString.StringToAction(action);
            if ((actionNumber & q.Event) == 0)
            {
                return false;
            }

            //project
            if (path == q.Project.ToLower())
            {
                return true;
            }
        
            //Recursive
            return exp.IsMatch(path);
        }

        /// <summary>
        /// Build a regular expression string according to the query.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        protected static string __BuildRegularExpressString(Policy.Query query)
        {
            // Anchored at the start and ended by a separator, so only the project's own items and
            // subprojects match, and not a sibling whose name begins with the same text.
            return "^" + Regex.Escape(query.Project.TrimEnd('/')) + "/";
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
        /// Create an instance of datastore given an assambly.
        /// </summary>
        public static BaseDataStore CreateInstance(string assemblyName)
        {
            string BaseDataStoreFullName = "BRALATIA.Framework.DataStore.BaseDataStore";
            Assembly assembly = null;
            BaseDataStore instance = null;
            try
            {
                // get the type to be instanced
                assembly = Assembly.LoadFrom(assemblyName);
                Type[] types = assembly.GetTypes();
                foreach (Type t in types)
                {
                    if (BaseDataStoreFullName != t.FullName
                        && t.BaseType != null && t.BaseType.FullName == BaseDataStoreFullName)
                    {
                        instance = (BaseDataStore)Activator.CreateInstance(t);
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
