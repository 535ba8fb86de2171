/*
 * Declares the transport contract a platform layer implements to find tool devices by vendor and
 * product ID, hold them as USBDev handles and move fixed-size messages. Find_Devices lets a
 * FindDevicesFilterCallback see each match's vendor, product and serial strings and decide whether
 * to list it and whether to keep it open. Find_This_Device picks one match by its index.
 * WriteUSB_MPLAB frames a command list into one usb_msg_size message before WriteUSB sends it.
 */
using static PKCore.Common;
using System;
using System.Collections.Generic;

namespace PKCore
{
    public abstract class USB
    {
		#region Constants
		protected const int COMM_TIMEOUT_MILLISECONDS = 1000;
		#endregion Constants

		#region Properties
		public abstract byte[] USB_read_array { get; }
		protected abstract int usb_msg_size { get; }
		#endregion Properties

		#region Types
		/// <summary>
		/// Any of these strings is null when WinUSB rejects the first character of that descriptor.
		/// </summary>
		public struct FindDevicesFilterQuestion
		{
			public readonly string vendorName;
			public readonly string productName;
			public readonly string serial;
			public FindDevicesFilterQuestion(string vendorName, string productName, string serial)
			{
				this.vendorName = vendorName;
				this.productName = productName;
				this.serial = serial;
			}
		}

		/// <summary>
		/// keepopen only matters when include is true; it makes the listed USBDev hold open
		/// handles.
		/// </summary>
		public struct FindDevicesFilterAnswer
		{
			public readonly bool include;
			public readonly bool keepopen;
			public FindDevicesFilterAnswer(bool include, bool keepopen)
			{
				this.include = include;
				this.keepopen = keepopen;
			}
		}

		public delegate FindDevicesFilterAnswer FindDevicesFilterCallback(FindDevicesFilterQuestion question);
		#endregion Types

		#region Methods
		/// <summary>
		/// Copies the commands to the start of a zeroed frame and stores their count little-endian
		/// in bytes 60 to 63. For example, 37 commands give 37, 0, 0, 0. A commandList longer than
		/// usb_msg_size makes Array.Copy throw.
		/// </summary>
		public void WriteUSB_MPLAB(USBDev device, byte[] commandList)
		{
			int commandListLength = commandList.Length;
			byte[] array = new byte[usb_msg_size];
			Array.Copy(commandList, 0, array, 0, commandList.Length);
			//tack on length
			array[60] = (byte)(commandListLength & 0xFF);
			array[61] = (byte)((commandListLength >> 8) & 0xFF);
			array[62] = (byte)((commandListLength >> 16) & 0xFF);
			array[63] = (byte)((commandListLength >> 24) & 0xFF);
			WriteUSB(device, array);
		}

		public abstract USBDev Find_This_Device(ushort vendorID, ushort productID, ushort productIndex);
        public abstract IEnumerable<USBDev> Find_Devices(ushort vendorID, ushort productID, FindDevicesFilterCallback filterCallback = null);
        public abstract byte[] ReadUSB(USBDev device);
        public abstract void WriteUSB(USBDev device, byte[] commandList);
        public abstract void Disconnect(USBDev dev);
		#endregion Methods
    }
}
