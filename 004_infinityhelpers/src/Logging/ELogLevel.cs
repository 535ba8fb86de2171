/*
 * Logger levels as distinct bits; Progress is Inline, so it can continue an unfinished line.
 */
namespace infinity.helpers.Logging
{
	public enum ELogLevel
	{
		Info = 0x001,
		Warn = 0x002,
		Important = 0x004,
		Error = 0x008,
		[Inline] Progress = 0x010,
		Content = 0x020,
		Console = 0x040,
		File = 0x080,
		Separator = 0x100,
	}
}
