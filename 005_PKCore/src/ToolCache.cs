using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using infinity.helpers;

namespace PKCore
{
    /// <summary>
    /// Robust class to manage scanning, detecting, and providing handles and descriptors to tools to perform operations on them.
    /// Perhaps it would be more accurate to say it provides identifying descriptors unique to each type of tool, and promises
    /// to resolve them into live reference pointers as soon as they are needed.
    /// This is as opposed to previous versions of this library in its predecessors, which were susceptible to various race conditions
    /// when enumerating tools, which were only valid until some other method call cleared the times up.
    /// </summary>
    public static class ToolCache
    {
        /// <summary>
        /// A single PK instance, created with a null argument, serves every Scan.
        /// </summary>
        private static readonly PK pk = new PK(null);
        private static readonly List<ITool> tools = new List<ITool>();

        public static void Clear()
        {
            tools.Clear();
        }

        // interface for user to request tool enumerations
        public static void Scan()
        {
            // The list is cleared first, so a scan replaces it; tools unplugged since the last
            // scan drop out.
            tools.Clear();

            // OfType keeps only the results that implement ITool. PICkits are only looked for
            // when Pickit is set.
            if (supportedTools_.HasFlag(ESupportedTools.Pickit))
                tools.AddRange(pk.DetectAll().OfType<ITool>().ToList());

            // Removable-drive boards are only looked for when MChipPoB is set; the default is
            // Pickit alone.
            if (supportedTools_.HasFlag(ESupportedTools.MChipPoB))
                tools.AddRange(DetectMChipPoBTools());

            // Raised only after the list has been fully rebuilt.
            Scanned.Raise();
        }

        // Microchip Plug-and-Play Devkit enumeration
        private static IEnumerable<ITool> DetectMChipPoBTools()
        {
            // IsReady comes first because DriveInfo throws IOException when the label or free
            // space is read on a drive that is not ready. Labels must match exactly, case
            // included. A drive with free space at or above its limit is skipped; 1048576 is 1024
            // × 1024 bytes.
            return from d in DriveInfo.GetDrives()
                   where d.IsReady &&
                         d.DriveType == DriveType.Removable &&
                         (d.VolumeLabel == "CURIOSITY" && d.AvailableFreeSpace < 1110016 ||
                          d.VolumeLabel == "XPRESS" && d.AvailableFreeSpace < 1048576)
                   select new MChipPoBTool(d);
        }

        /// <summary>
        /// This exposes the list itself, so enumerating it while Scan or Clear runs makes List
        /// throw.
        /// </summary>
        public static IEnumerable<ITool> Tools => tools;

        [Flags]
        public enum ESupportedTools
        {
            Pickit = 1 << 0,
            MChipPoB = 1 << 1, // MicrochipPoB Plug-and-Play Devkit
        }

        /// <summary>
        /// Specifies the types of tools to include in enumerations; allows e.g., PoB-enabled
        /// XPRESS application to avoid scanning for PICkit (otherwise there is a noticeable delay).
        /// </summary>
        public static ESupportedTools SupportedTools
        {
            get => supportedTools_;
            set {
                // Setting this does not rescan; Tools keeps its contents until the next Scan.
                supportedTools_ = value;
                SupportedToolsChanged.Raise();
            }
        }
        private static ESupportedTools supportedTools_ = ESupportedTools.Pickit;

        public static event EventHandler Scanned;
        public static event EventHandler SupportedToolsChanged;
    }
}
