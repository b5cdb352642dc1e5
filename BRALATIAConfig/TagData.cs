namespace BRALATIAConfig
{
	/// <summary>
	/// The kind of configuration item that a tree node stands for.
	/// </summary>
	public enum TagType
	{
		Databases,
		Database,
		DataStores,
		DataStore,
		Services,
		Service,
		MessageFormats,
		MessageFormat,
		Users,
		User,
		Reports,
		Report,
		Query
	}

	/// <summary>
	/// The tag of every node in the configuration tree: its kind, the configuration object it
	/// shows, and the plug-in instance that edits it (or null).
	/// </summary>
	public class TagData
	{
		public TagType TagType;
		public object ConfigData;
		public object ObjectData;

		public TagData()
		{
		}

		public TagData(TagType tagType, object configData, object objectData)
		{
			TagType = tagType;
			ConfigData = configData;
			ObjectData = objectData;
		}
	}
}
