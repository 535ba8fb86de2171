/*
 * Stands for no tool: one shared Instance (the constructor is private) that is invalid and not
 * ready, has a null ID and descriptor, and equals any NullTool.
 */
using infinity.helpers;

namespace PKCore
{
    public class NullTool : ITool
    {
        public string UniqueID => null;

        public bool IsValid => false;


        public string StatusString => "";

        public IToolDescriptor Descriptor => null;

        public bool IsReady => false;

        public string Summary(bool IncludeStatus)
        {
            return "(no tool)";
        }

        public bool Equals(ITool other) => other is NullTool;

        public static NullTool Instance = new NullTool();

        private NullTool() { }
    }
}
