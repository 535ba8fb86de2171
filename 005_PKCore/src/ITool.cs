namespace PKCore
{
    /// <summary>
    /// A connected tool as seen by plugins.
    /// </summary>
    public interface ITool
    {
        string Summary(bool IncludeStatus);
		string UniqueID { get; }
		bool IsValid { get; }
        string StatusString { get; }
        IToolDescriptor Descriptor { get; }
        bool IsReady { get; }
    }
    /// <summary>
    /// Decides whether a given tool fits this descriptor.
    /// </summary>
    public interface IToolDescriptor
    {
		bool Match(ITool tool);
    }
}
namespace PKCore
{
    /// <summary>
    /// A tool that is real hardware (a PICkit or a Microchip PoB tool), as opposed to NullTool.
    /// </summary>
    public interface IRealTool : ITool
    {
    }
}
