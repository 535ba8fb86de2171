/*
 * Records which tool to select: always the version, plus the serial only for BySerial and the
 * index only for ByIndex, so a bootloader descriptor holds the version alone. Match compares all
 * three fields with the tool's own descriptor, and GenerateCommandlineParams turns the descriptor
 * into command-line arguments.
 */
using System.Collections.Generic;
using infinity.helpers;
using PKCore;

namespace PKCore
{
    /// <summary>
    /// Portable descriptor class for a particular kind of tool.
    /// </summary>
    public struct PKToolDescriptor : IToolDescriptor
    {
        public PKToolDescriptor(string serial, PK.PICkitVersions version, ushort index, PK.EToolDescriptorType type)
        {            
            this.serial = type == PK.EToolDescriptorType.BySerial ? serial : null;
            this.version = version;
            this.index = type == PK.EToolDescriptorType.ByIndex ? index : default(ushort?);
        }

        public readonly string serial;
        public readonly PK.PICkitVersions version;
        public ushort? index;

        internal PK.ToolBehaviour? Behaviour => version.GetAttr<PK.ToolBehaviourAttribute>()?.behaviour;

        public IEnumerable<string> GenerateCommandlineParams()
        {
            var l = new List<string>();
            // The version's CmdlineFlag, such as -2 for PK2, comes first; a version without that
            // attribute adds nothing, and -n with the serial follows only when a serial was kept.
            if (version.GetAttr<PK.CmdlineFlagAttribute>()?.flag is string tool)
                l.Add(tool);
            if (serial != null) {
                l.Add("-n");
                l.Add(serial);
            }
            return l;
        }

        public bool Match(ITool tool)
        {
            return tool.Descriptor is PKToolDescriptor s &&
                   s.serial == serial &&
                   s.version == version &&
                   s.index == index;
        }

    }
}
