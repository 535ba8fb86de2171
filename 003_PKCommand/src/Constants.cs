/*
 * Shared enumerations; only ArgType is public, the other two are internal.
 */
namespace PKCommand
{
	internal enum EOperation { Read, Write, Verify, BlankCheck }

	public enum ArgType { Option, Literal, KeyValue }

	internal enum EExcessConfigBitsDispMode { As_0, As_1 }
}
