/*
 * Source-control actions as bit flags: each named action from CheckedIn to Recovered has its own
 * bit, so actions combine with bitwise OR, and None is zero.
 */
using BRALATIA.Framework.Parsers;
using BRALATIA.Framework.Format;
using BRALATIA.Framework.Configuration;

namespace BRALATIA.Framework.DataStore
{
	public enum VssAction
	{
		None		= 0,
		CheckedIn	= (1 << 0),
		Rolledback	= (1 << 1),
		Copied		= (1 << 2),
		Moved		= (1 << 3),
		Renamed		= (1 << 4),
		Shared		= (1 << 5),
		Labeled		= (1 << 6),
		Added		= (1 << 7),
		Created		= (1 << 8),
		Deleted		= (1 << 9),
		Destroyed	= (1 << 10), 
		Purged		= (1 << 11),
		Recovered	= (1 << 12),
		Unknown = 1073741824,			
		All = 1342177279
	}
}
