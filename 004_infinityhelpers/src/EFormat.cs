/*
 * Output formats, each with a Description holding its lowercase text name.
 */
using System.ComponentModel;

namespace infinity.helpers
{
	public enum EFormat
	{
		[Description("raw")]
		raw,
		[Description("hex")]
		hex,
	}
}
