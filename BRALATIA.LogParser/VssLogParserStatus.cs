namespace BRALATIA.LogParser
{
	/// <summary>
	/// Summary description for VssLogParserStatus.
	/// </summary>
	public enum VssLogParserStatus
	{
		/// <summary>
		/// States move from Created to Inited to Started to Stopped. Invalid is set when the
		/// journal or the interval cannot be used.
		/// </summary>
		Created,
		Inited,
		Started,
		Stopped,
		Invalid
	}
}
