/*
 * Turns Windows device-change notifications into three static events that every instance raises.
 * When its window handle is created, the control registers for USB device-interface notifications
 * with RegisterDeviceNotification. WndProc then decodes each arrival or removal into vendor ID,
 * product ID and serial, and raises ToolAddedOrRemoved when the IDs match a PICkitVersions
 * attribute and OtherDeviceAddedOrRemoved otherwise. A separate WMI watcher, started in the
 * constructor, raises VolumeAddedOrRemoved with the drive name. USB events arrive only while an
 * instance has a live handle on Windows.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Management;
using System.Linq;
using static PKCore.PK;
using infinity.helpers;
using System.Globalization;

namespace GUICore
{
    public class HotplugWatcher : Control
    {
        public class AddedOrRemovedEventArgs : EventArgs
        {
            /// <summary>
            /// Added or Removed, whichever was chosen from the notification; None is only the value
            /// WndProc starts with.
            /// </summary>
            public readonly Cause cause;

            internal AddedOrRemovedEventArgs(Cause cause)
            {
                this.cause = cause;
            }

            public enum Cause
            {
                None,
                Added,
                Removed,
            }
        }

        public class USBAddedOrRemovedEventArgs : AddedOrRemovedEventArgs
        {
            /// <summary>
            /// The three fields are copied from a DecodedDevStruct parsed out of the device
            /// interface path.
            /// </summary>
            public readonly ushort vendorId;
            public readonly ushort productId;
            public readonly string serial;

            internal USBAddedOrRemovedEventArgs(Cause cause, DecodedDevStruct devStruct) : base(cause)
            {
                this.vendorId = devStruct.vendorId;
                this.productId = devStruct.productId;
                this.serial = devStruct.serial;
            }
        }

        /// <summary>
        /// Adds no data; the separate type and event are what mark the device as a recognised tool.
        /// </summary>
        public class ToolAddedOrRemovedEventArgs : USBAddedOrRemovedEventArgs
        {
            internal ToolAddedOrRemovedEventArgs(Cause cause, DecodedDevStruct devStruct) : base(cause, devStruct)
            {
            }
        }

        public class VolumeAddedOrRemovedEventArgs : AddedOrRemovedEventArgs
        {
            public readonly string driveLetter;

            internal VolumeAddedOrRemovedEventArgs(Cause cause, string driveLetter) : base(cause)
            {
                this.driveLetter = driveLetter;
            }
        }

        /// <summary>
        /// Standard WM_DEVICECHANGE message and its wParam codes for device arrival and removal
        /// complete.
        /// </summary>
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// The standard device-interface class GUID for USB devices; the registration filter asks
        /// only for this class.
        /// </summary>
        private static readonly Guid GuidDevinterfaceUSBDevice = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");
        public static event EventHandler<ToolAddedOrRemovedEventArgs> ToolAddedOrRemoved;
        public static event EventHandler<USBAddedOrRemovedEventArgs> OtherDeviceAddedOrRemoved;
        public static event EventHandler<VolumeAddedOrRemovedEventArgs> VolumeAddedOrRemoved;

        // You don't need to understand this.
        // It's just windows pringlepooping crud.

        private enum EDeviceType : uint
        {
            /// <summary>
            /// Values of the dbch_devicetype header field: 2 for a volume, 5 for a device
            /// interface.
            /// </summary>
            Volume = 2,
            DeviceInterface = 5
        }

        /// <summary>
        /// Mirrors the Win32 device-interface broadcast structure; Marshal.SizeOf includes the
        /// 255-character name buffer, so the size field covers the whole filter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DevBroadcastDeviceinterface
        {
            internal int size;
            internal EDeviceType DeviceType;
            internal int Reserved;
            internal Guid ClassGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string dbcc_name;
        }

        public enum EventType
        {
            /// <summary>
            /// Win32_VolumeChangeEvent codes; the WMI query keeps only these two.
            /// </summary>
            Inserted = 2,
            Removed = 3
        }

        public HotplugWatcher()
        {
            // Registration needs a window handle, so it waits for HandleCreated and is undone when
            // that handle is destroyed. Off Windows (Mono has no RegisterDeviceNotification)
            // nothing registers, so no WM_DEVICECHANGE arrives.
            if (Meta.Platform == Meta.EPlatform.Windows)
            HandleCreated += (s, e) => {
                var dbcc = new DevBroadcastDeviceinterface
                {
                    size = Marshal.SizeOf(typeof(DevBroadcastDeviceinterface)),
                    DeviceType = EDeviceType.DeviceInterface,
                    Reserved = 0,
                    ClassGuid = GuidDevinterfaceUSBDevice,
                };
                var notificationFilter = Marshal.AllocHGlobal(dbcc.size);
                Marshal.StructureToPtr(dbcc, notificationFilter, true);
                // Flags of 0 send the notifications as window messages to this control's handle,
                // where WndProc receives them.
                var notificationHandle = RegisterDeviceNotification(this.Handle, notificationFilter, 0);
                // The filter is only read during the call.
                Marshal.FreeHGlobal(notificationFilter);
                // The lambda captures the returned handle, so each registration is undone when the
                // handle that received it is destroyed.
                this.HandleDestroyed += (s2, e2) => UnregisterDeviceNotification(notificationHandle);
            };

            // On XP, and off Windows (Mono has no WMI), no WMI volume watcher starts, so
            // VolumeAddedOrRemoved never fires there.
            if (Meta.Platform == Meta.EPlatform.Windows && !Meta.IsRunningOnXP)
            {
                // USB volumes
                var watcher = new ManagementEventWatcher();
                watcher.Query = new WqlEventQuery("SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = 2 or EventType = 3");
                watcher.EventArrived += (s, e) => {
                    // DriveName carries the drive, such as "E:", and is passed on unchanged.
                    var driveLetter = e.NewEvent.Properties["DriveName"].Value.ToString();
                    // Any code other than 2 or 3 matches no case and raises nothing.
                    switch ((EventType)Convert.ToInt16(e.NewEvent.Properties["EventType"].Value))
                    {
                        case EventType.Inserted: VolumeAddedOrRemoved.Raise(new VolumeAddedOrRemovedEventArgs(AddedOrRemovedEventArgs.Cause.Added, driveLetter)); break;
                        case EventType.Removed: VolumeAddedOrRemoved.Raise(new VolumeAddedOrRemovedEventArgs(AddedOrRemovedEventArgs.Cause.Removed, driveLetter)); break;
                    }
                };
                watcher.Start();
            }
        }

        internal struct DecodedDevStruct
        {
            public readonly ushort vendorId;
            public readonly ushort productId;
            public readonly string serial;

            public DecodedDevStruct(ushort vendorId, ushort productId, string serial)
            {
                this.vendorId = vendorId;
                this.productId = productId;
                this.serial = serial;
            }
        }

        /// <summary>
        /// Reads the common header first to learn the device type, then reads the same pointer
        /// again as the full device-interface structure. For example,
        /// "\\?\USB#VID_1234&amp;PID_ABCD#XYZ#{guid}" gives vendorId 0x1234 (4660), productId
        /// 0xABCD (43981) and serial "XYZ". A name that does not match the pattern returns null,
        /// and any device type other than a device interface throws CaseElseException.
        /// </summary>
        private DecodedDevStruct? DecodeDevStruct(IntPtr lParam)
        {
            var devBroadcastHdr = (DevBroadcastHDR)Marshal.PtrToStructure(lParam, typeof(DevBroadcastHDR));
            var devType = devBroadcastHdr.dbch_DeviceType;
            switch (devType)
            {
                case EDeviceType.DeviceInterface:
                    DevBroadcastDeviceinterface devInterface = (DevBroadcastDeviceinterface)Marshal.PtrToStructure(lParam, typeof(DevBroadcastDeviceinterface));
                    var m = Regex.Match(devInterface.dbcc_name, @"^\\\\\?\\USB#VID_([\da-fA-F]+)&PID_([\da-fA-F]+)#([^#]+)#{([\da-fA-F-]+)}$");
                    if (m.Success)
                    {
                        // found USB device
                        return new DecodedDevStruct(ushort.Parse(m.Groups[1].Value, NumberStyles.HexNumber),
                                                    ushort.Parse(m.Groups[2].Value, NumberStyles.HexNumber),
                                                    m.Groups[3].Value);
                    }
                    else
                        return null;
                default: throw new CaseElseException();
            }
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so normal message processing is unchanged whatever
            // happens below.
            base.WndProc(ref m);
            var added_or_removed = AddedOrRemovedEventArgs.Cause.None;
            if (m.Msg == WM_DEVICECHANGE)
            {
                // Other wParam codes leave the cause at None, so no event is raised for them.
                switch ((int)m.WParam)
                {
                    case DBT_DEVICEARRIVAL: added_or_removed = AddedOrRemovedEventArgs.Cause.Added; break;
                    case DBT_DEVICEREMOVECOMPLETE: added_or_removed = AddedOrRemovedEventArgs.Cause.Removed; break;
                }
                if (added_or_removed != AddedOrRemovedEventArgs.Cause.None)
                {
                    var devStruct = DecodeDevStruct(m.LParam);
                    if (devStruct != null)
                    {
                        var d = devStruct.GetValueOrDefault();
                        // Goes through every PICkitVersions value, skips values with no
                        // PICkitUSBDevIDAttribute, and needs both vendor and product ID to match
                        // before the device counts as a tool.
                        if (infinity.helpers.Helpers.EnumerateEnum<PICkitVersions>().Select(v => v.GetAttr<PICkitUSBDevIDAttribute>()).FirstOrDefault(devID => devID != null && d.vendorId == devID.vendorID && d.productId == devID.productID) != null)
                            ToolAddedOrRemoved.Raise(this, new ToolAddedOrRemovedEventArgs(added_or_removed, d));
                        else
                            OtherDeviceAddedOrRemoved.Raise(this, new USBAddedOrRemovedEventArgs(added_or_removed, d));
                    }
                }
            }
        }

        #region extern Win32 BS

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        [DllImport("user32.dll")]
        static extern bool UnregisterDeviceNotification(IntPtr handle);

        /// <summary>
        /// The header shared by every device broadcast structure; its type field decides how
        /// DecodeDevStruct reads the rest.
        /// </summary>
        struct DevBroadcastHDR
        {
            public uint dbch_Size;
            public EDeviceType dbch_DeviceType;
            public uint dbch_Reserved;
        }

        struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr _reserved;
        }

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint property, out UInt32 propertyRegDataType, IntPtr propertyBuffer, uint propertyBufferSize, out UInt32 requiredSize);

        #endregion
    }
}
