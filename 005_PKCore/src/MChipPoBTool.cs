/*
 * Represents a mounted drive as a tool: its ID, summary and descriptor all come from the drive's
 * name, and it always reports itself valid and ready. A PoBToolDescriptor keeps only that name, so
 * a tool matches it when its own descriptor carries the same name.
 */
using System;
using System.IO;
using infinity.helpers;
using PKCore;

namespace PKCore
{
    /// <summary>
    /// A tool defined mainly by its DriveInfo.
    /// </summary>
    public class MChipPoBTool : IRealTool
    {
        public readonly DriveInfo drive;

        public MChipPoBTool(DriveInfo d)
        {
            drive = d;
        }

        public string Summary(bool IncludeStatus) => $"{drive.Name} {drive.VolumeLabel}";

        public string UniqueID => drive.Name;

        public bool IsValid => true;

        public string StatusString => "Ready";

        public IToolDescriptor Descriptor => new PoBToolDescriptor(drive.Name);

        public bool IsReady => true;

        /// <summary>
        /// The target file sits at the drive's root, so a root of E:\ gives E:\code.hex.
        /// </summary>
        public string Filename => Path.Combine(drive.RootDirectory.FullName, "code.hex");

        public override int GetHashCode() => drive.GetHashCode();

        public bool Equals(ITool other) => other is MChipPoBTool o ? o.drive.Equals(drive) : false;
    }

    public struct PoBToolDescriptor : IToolDescriptor
    {
        public readonly string name;
        public PoBToolDescriptor(string name) => this.name = name;

        public bool Match(ITool tool)
        {
            return tool.Descriptor is PoBToolDescriptor d && d.name == name;
        }
    }
}
