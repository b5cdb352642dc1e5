using System;

using BRALATIA.Framework.DataStore;

namespace BRALATIA.Framework.Parsers
{
	#region EventArgs and Delegate

	/// <summary>
	/// Raised by a parser when new entries arrive. BralatiaApp's handler always returns true.
	/// </summary>
	public delegate bool NewDataEventHandler(object sender, NewDataEventArgs e);
	#endregion
}
