using BRALATIA.Framework;
using BRALATIA.Framework.DataStore;

namespace BRALATIA.DataStore
{
	/// <summary>
	/// Specifies object's public properties should be referenced by the application.
	/// </summary>
	public sealed class XmlDataStoreProperties
	{
		/// <summary>
		/// This object property specifies the xml file path
		/// </summary>
		public const string XmlFilePath = "Datastore File Path";
		
		public XmlDataStoreProperties()
		{

		}
	}
	/* end for class*/
}
/* end for namespace*/
