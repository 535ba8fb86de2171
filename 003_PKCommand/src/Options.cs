/*
 * Holds settings gathered from the command line. Many fields are nullable, so an unset value stays
 * distinct from any given one. pkversion is a read-only alias of allowedPKversion.
 */
using infinity.helpers;
using PKCore;

namespace PKCommand
{
	class Options
	{
		internal string part;
		internal string filename;
		internal uint? osccal_override;
		internal uint[] UserIDsOverride;
		internal PK.PICkitVersions? allowedPKversion;
		internal bool quiet = false;
		internal EExcessConfigBitsDispMode excessConfigBitsDispMode;
		internal EOnExit? onexit = null;
		internal ushort? reservebytes = null;
		internal string pknamefilter;
		internal byte? icsp_delay_us;
		internal bool noverify;
		internal bool preserveUserIDs;
		internal PK.PICkitVersions? pkversion { get => allowedPKversion; }
	}
}
