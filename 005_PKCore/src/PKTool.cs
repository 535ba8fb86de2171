/*
 * Represents a detected programmer as a USB device with a version and a status. Its identity is
 * the serial: Equals and GetHashCode look only at it, and the default descriptor selects by
 * serial. A static alias lookup, shared by all tools, turns the serial into a friendly name for
 * summaries, and setting it raises an event so listeners can refresh. Power changes go out through
 * a static event that any instance can raise.
 */
using System;
using infinity.helpers;
using PKCore;

namespace PKCore
{
    public class PKTool : Common.USBDev, IRealTool
    {
        public class PowerChangedEventArgs : EventArgs {
            public readonly PK.EVDDCommand vddCommand;
            public PowerChangedEventArgs(PK.EVDDCommand cmd) { vddCommand = cmd; }
        };
        public static event EventHandler<PowerChangedEventArgs> PowerChanged;
        internal void NotifyPowerChanged(PK.EVDDCommand cmd) => PowerChanged.Raise(this, new PowerChangedEventArgs(cmd));


        public readonly PK.PICkitVersions version;
        public PK.PICkitStatus status = PK.PICkitStatus.notFound;

        public PKToolDescriptor descriptor(PK.EToolDescriptorType type) => new PKToolDescriptor(serial, version, index, type);
        public string Summary(bool IncludeStatus) => !IncludeStatus ? version.GetDescription() + (FriendlySerial.IsNotEmpty() ? $" <{FriendlySerial}>" : "")
            : $"{version.GetDescription()} <{FriendlySerial}> ({status.GetDescription()})";

        /// <summary>
        /// Only NONE counts as invalid; the parameterless constructor leaves version at its default
        /// of zero, which is NONE.
        /// </summary>
        public bool IsValid => version != PK.PICkitVersions.NONE;

        public static Func<string, string> ToolAliasLookupCallback
        {
            get => toolAliasLookupCallback__;
            set {
                toolAliasLookupCallback__ = value;
                ToolAliasLookupCallbackChanged.Raise();
            }
        }
        /// <summary>
        /// Falls back to the raw serial when no callback is set or the callback returns null.
        /// </summary>
        public string FriendlySerial => toolAliasLookupCallback__?.Invoke(serial) ?? serial;
        public static event EventHandler ToolAliasLookupCallbackChanged;
        private static Func<string, string> toolAliasLookupCallback__;

        public IToolDescriptor Descriptor => descriptor(PK.EToolDescriptorType.BySerial);

        // for UI binding
        public string UniqueID => serial;
        public string StatusString => status.GetDescription();
        public bool IsReady => status == PK.PICkitStatus.ready;
        /// <summary>
        /// True for the four statuses where the firmware is in the bootloader, invalid, too old or
        /// in MPLAB mode.
        /// </summary>
        public bool NeedsFlashing => status.EqualsAny(PK.PICkitStatus.bootloader, PK.PICkitStatus.firmwareInvalid, PK.PICkitStatus.firmwareOldversion, PK.PICkitStatus.pk3mplab);

        internal PK.ToolBehaviour? Behaviour => version.GetAttr<PK.ToolBehaviourAttribute>()?.behaviour;

        public PKTool()
        {
        }

        internal PKTool(Common.USBDev usbdev, PK.PICkitVersions version, PK.PICkitStatus status) : base(usbdev)
        {
            this.version = version;
            this.status = status;
        }

        internal PKTool(string serial, PK.PICkitVersions version, PK.PICkitStatus status, IntPtr readHandle, IntPtr writeHandle, ushort devindex) : this (new Common.USBDev(serial, devindex, readHandle, writeHandle), version, status)
        {
        }

        public override string ToString()
        {
            return $"{version} \"{serial}\" ({status.GetDescription()})";
        }

        public override bool Equals(object obj) => obj is PKTool o ? (serial == o.serial) : false;
        public override int GetHashCode()
        {
            unchecked {
                // A null serial hashes like an empty string, and equal serials give equal hashes,
                // which keeps this consistent with Equals.
                return 920598352 * -1521134295 + (this.serial ?? "").GetHashCode();
            }
        }
    }
}
