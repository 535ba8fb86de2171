/*
 * Implements the USB transport on Windows by treating each tool as a HID device, found through
 * SetupAPI and hid.dll and reached through kernel32 file handles. Find_Devices lists the present
 * devices with a given vendor and product ID and can keep handles open for those a filter chooses;
 * Find_This_Device opens the device at a given position among the matches. An opened USBDev
 * carries two handles: a synchronous read-write handle on which WriteUSB sends 65-byte packets,
 * and an overlapped read-only handle that ReadUSB polls against a one-second deadline. Each
 * direction reuses one buffer per instance, so a returned read array is overwritten by the next
 * read. Disconnect closes whatever handles a USBDev holds.
 */
using static PKCore.Common;
using infinity.helpers;
using infinity.helpers.Logging;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace PKCore
{
	internal class WinUSB : USB
    {
		#region HID-API declarations
        private const bool USE_OVERLAPPED_IO_READS = true;
        /// <summary>
        /// Deadline for the GetOverlappedResult polling loop in ReadUSBOverlapped, counted from
        /// just after ReadFile is issued.
        /// </summary>
        private const uint OVERLAPPED_READ_TIMEOUT_MS = 1000;
        /// <summary>
        /// The layout is sequential so the fields marshal in the order the Win32 struct expects;
        /// Size must be set to the struct size before HidD_GetAttributes is called, and both
        /// finders do this.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct HIDD_ATTRIBUTES
        {
            public int Size;

            public ushort VendorID;

            public ushort ProductID;

            public ushort VersionNumber;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct HIDP_CAPS
        {
            public short Usage;

            public short UsagePage;

            public short InputReportByteLength;

            public short OutputReportByteLength;

            public short FeatureReportByteLength;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public short[] Reserved;

            public short NumberLinkCollectionNodes;

            public short NumberInputButtonCaps;

            public short NumberInputValueCaps;

            public short NumberInputDataIndices;

            public short NumberOutputButtonCaps;

            public short NumberOutputValueCaps;

            public short NumberOutputDataIndices;

            public short NumberFeatureButtonCaps;

            public short NumberFeatureValueCaps;

            public short NumberFeatureDataIndices;
        }

        /// <summary>
        /// Every CreateFile here gets this struct with no descriptor and bInheritHandle set, so the
        /// device handles it opens can be inherited by child processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SECURITY_ATTRIBUTES
        {
            public uint nLength;

            public IntPtr lpSecurityDescriptor;

            public uint bInheritHandle;
        }

        /// <summary>
        /// cbSize must equal the marshalled size of this struct before SetupDiEnumDeviceInterfaces
        /// fills it; the finders set it once and reuse the struct across their loops.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVICE_INTERFACE_DATA
        {
            public uint cbSize;

            public Guid InterfaceClassGuid;

            public uint Flags;

            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            public uint cbSize;

            public string DevicePath;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVINFO_DATA
        {
            public uint cbSize;

            public Guid ClassGuid;

            public uint DevInst;

            public IntPtr Reserved;
        }

        [DllImport("hid.dll")]
        private static extern void HidD_GetHidGuid(ref Guid HidGuid);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, string Enumerator, int hwndParent, int Flags);

        [DllImport("setupapi.dll")]
        private static extern int SetupDiEnumDeviceInterfaces(IntPtr DeviceInfoSet, int DeviceInfoData, ref Guid InterfaceClassGuid, int MemberIndex, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData);

        /// <summary>
        /// Called twice per interface: first with a null buffer and size 0 to learn RequiredSize,
        /// then with a buffer of that size to receive the device path.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
        private static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr DeviceInfoSet, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData, IntPtr DeviceInterfaceDetailData, int DeviceInterfaceDetailDataSize, ref int RequiredSize, IntPtr DeviceInfoData);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, ref SECURITY_ATTRIBUTES lpSecurityAttributes, int dwCreationDisposition, uint dwFlagsAndAttributes, int hTemplateFile);

        [DllImport("hid.dll")]
        private static extern int HidD_GetAttributes(IntPtr HidDeviceObject, ref HIDD_ATTRIBUTES Attributes);

        [DllImport("hid.dll")]
        private static extern bool HidD_GetPreparsedData(IntPtr HidDeviceObject, ref IntPtr PreparsedData);

        [DllImport("hid.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool HidD_GetSerialNumberString(IntPtr HidDeviceObject, IntPtr Buffer, uint BufferLength);

        [DllImport("hid.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool HidD_GetManufacturerString(IntPtr HidDeviceObject, IntPtr Buffer, uint BufferLength);

        [DllImport("hid.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool HidD_GetProductString(IntPtr HidDeviceObject, IntPtr Buffer, uint BufferLength);

        [DllImport("hid.dll")]
        private static extern int HidP_GetCaps(IntPtr PreparsedData, ref HIDP_CAPS Capabilities);

        [DllImport("setupapi.dll")]
        private static extern int SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        [DllImport("hid.dll")]
        private static extern bool HidD_FreePreparsedData(ref IntPtr PreparsedData);

        [DllImport("kernel32.dll")]
        private static extern int CloseHandle(IntPtr hObject);

        [DllImport("kernel32")]
        private static extern uint GetLastError();

        [DllImport("kernel32", SetLastError = true)]
        private static extern void SetLastError(uint error);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WriteFile(IntPtr hFile, byte[] Buffer, int numBytesToWrite, ref int numBytesWritten, int Overlapped);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool ReadFile(IntPtr hFile, byte[] Buffer, int NumberOfBytesToRead, ref int pNumberOfBytesRead, int Overlapped);

        /// <summary>
        /// Overlapped overload: the byte-count pointer is passed as IntPtr.Zero, and the number of
        /// bytes transferred is read back from GetOverlappedResult instead.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static unsafe extern bool ReadFile(IntPtr hFile, Byte[] Buffer, int NumberOfBytesToRead, IntPtr pNumberOfBytesRead, NativeOverlapped* Overlapped);

        [DllImport("kernel32.dll")]
        private static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CancelIo(IntPtr hFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private unsafe static extern bool GetOverlappedResult(IntPtr hFile, NativeOverlapped* lpOverlapped, out uint lpNumberOfBytesTransferred, bool wait);

        /// <summary>
        /// Standard Win32 access, share, disposition and flag values for CreateFile and
        /// SetupDiGetClassDevs.
        /// </summary>
        private const uint GENERIC_READ = 2147483648u;

        private const uint GENERIC_WRITE = 1073741824u;

        private const uint FILE_SHARE_READ = 1u;

        private const uint FILE_SHARE_WRITE = 2u;

        private const short OPEN_EXISTING = 3;

        private const short DIGCF_PRESENT = 2;

        private const short DIGCF_DEVICEINTERFACE = 16;

        /// <summary>
        /// GetLastError returns this when SetupDiEnumDeviceInterfaces runs past the last interface;
        /// both finders end their loops only on this code.
        /// </summary>
        private const long ERROR_NO_MORE_ITEMS = 259L;

        /// <summary>
        /// Filler that WriteUSB writes into every packet byte the command does not use.
        /// </summary>
        private const byte END_OF_BUFFER = 173;

        /// <summary>
        /// Message bytes per packet; it is also the character count read back from string
        /// descriptors.
        /// </summary>
        protected const int USB_MSG_SIZE = 64;

        /// <summary>
        /// One leading zero byte plus USB_MSG_SIZE message bytes; every write and read moves
        /// exactly this many bytes or throws.
        /// </summary>
        protected const int PACKET_SIZE = 65;

        private const uint FILE_FLAG_OVERLAPPED = 1073741824u;

        /// <summary>
        /// GetOverlappedResult with wait false fails with this code while the read is still
        /// running; ReadUSBOverlapped keeps polling only on this code.
        /// </summary>
        private const uint ERROR_IO_INCOMPLETE = 996u;

        /// <summary>
        /// ReadFile reports this when an overlapped read has started but not yet finished.
        /// </summary>
        private const uint ERROR_IO_PENDING = 997u;
		#endregion HID-API declaration

		#region Fields
		/// <summary>
		/// Reused by every WriteUSB on this instance and rebuilt in full before each write.
		/// </summary>
		protected byte[] usb_write_array = new byte[PACKET_SIZE];
		/// <summary>
		/// The one read buffer: each ReadUSB fills and returns this same array, and USB_read_array
		/// exposes it, so its data holds only until the next read.
		/// </summary>
		protected byte[] usb_read_array = new byte[PACKET_SIZE];
		/// <summary>
		/// The base class's WriteUSB_MPLAB sizes its frame from this value.
		/// </summary>
		protected override int usb_msg_size { get; } = USB_MSG_SIZE;
		#endregion Fields

		#region Methods
		public WinUSB() {}

		/// <summary>
		/// Walks all present HID interfaces and returns one USBDev for each device with matching
		/// IDs that the filter includes. foundindex counts every ID match, included or not, so each
		/// result carries its position among all matches, the same count Find_This_Device uses for
		/// productIndex.
		/// </summary>
		public override IEnumerable<USBDev> Find_Devices(ushort vendorID, ushort productID, FindDevicesFilterCallback filterCallback = null)
        {
            var results = new List<USBDev>();
            IntPtr DeviceInfoSet = IntPtr.Zero;
            IntPtr writeHandle = IntPtr.Zero;
            // CreateFile reports failure as INVALID_HANDLE_VALUE, which is -1, not zero.
            IntPtr InvalidHandle = new IntPtr(-1);
            Guid HidGuid = Guid.Empty;
            int BufferSize = 0;
            var MyDeviceInterfaceData = new SP_DEVICE_INTERFACE_DATA {
				Flags = 0,
				InterfaceClassGuid = Guid.Empty,
				Reserved = IntPtr.Zero,
				cbSize = (uint)Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DATA))
			};
            var Security = new SECURITY_ATTRIBUTES {
				lpSecurityDescriptor = IntPtr.Zero,
				bInheritHandle = Convert.ToUInt32(true),
				nLength = (uint)Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES))
			};
            var DeviceAttributes = new HIDD_ATTRIBUTES {
				ProductID = 0,
				Size = Marshal.SizeOf(typeof(HIDD_ATTRIBUTES)),
				VendorID = 0,
				VersionNumber = 0
			};
            ushort foundindex = 0;

            // Runs once per interface on the detail buffer. It reads and writes the enclosing
            // locals BufferSize, MyDeviceInterfaceData, writeHandle, foundindex and results, so it
            // only works when called from the loop below, after the size query.
            Action<IntPtr> WorkOnBuffer = DetailDataBuffer => {
                // The first int32 of the detail buffer is its cbSize, which the API requires to be
                // the struct size for the current pointer width rather than the size of the whole
                // buffer.
                Marshal.WriteInt32(DetailDataBuffer, IntPtr.Size == 8 ? 8 : 6);
                if (!SetupDiGetDeviceInterfaceDetail(DeviceInfoSet, ref MyDeviceInterfaceData, DetailDataBuffer, BufferSize, ref BufferSize, IntPtr.Zero))
                    throw new APIErrorExitException("Failed to enumerate USB devices {SetupDiGetDeviceInterfaceDetail}");
                // The device path string begins right after the 4-byte cbSize field.
                var pDevicePathName = DetailDataBuffer + 4;
                var SingledevicePathName = Marshal.PtrToStringAuto(pDevicePathName);
                // Opened read-write without the overlapped flag; if the device is kept, this
                // handle becomes the USBDev's write handle, which WriteUSB passes to WriteFile.
                writeHandle = CreateFile(SingledevicePathName, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ | FILE_SHARE_WRITE, ref Security, OPEN_EXISTING, 0, 0);
                if (writeHandle != InvalidHandle) {
                    try {
                        // Nonzero means the attributes were read; devices whose attributes cannot
                        // be read are skipped and not counted.
                        if (HidD_GetAttributes(writeHandle, ref DeviceAttributes) != 0) {
                            if (DeviceAttributes.VendorID == vendorID && DeviceAttributes.ProductID == productID) {
                                // Reads one string descriptor into a 126-byte buffer through
                                // writeHandle. It returns null when the first character is one of
                                // the three listed values, and otherwise returns the text passed
                                // through TruncateAfterNull.
                                Func<Action<IntPtr, IntPtr, uint>, string> getStringDescriptorValue = lowlevel_fn => {
                                    return Helpers.WithAllocHGlobal(126, ptrBuffer => {
                                        lowlevel_fn(writeHandle, ptrBuffer, 126);
                                        var str = Marshal.PtrToStringUni(ptrBuffer, USB_MSG_SIZE);
                                        return str[0] != '\x09' && str[0] != '\x00' && str[0] != '\x409'
                                            ? str.TruncateAfterNull()
                                            : null;
                                        }
                                    );
                                };

                                var serialString = getStringDescriptorValue((IntPtr handle, IntPtr buffer, uint length) => HidD_GetSerialNumberString(handle, buffer, length));
                                var vendorString = getStringDescriptorValue((IntPtr handle, IntPtr buffer, uint length) => HidD_GetManufacturerString(handle, buffer, length));
                                var productString = getStringDescriptorValue((IntPtr handle, IntPtr buffer, uint length) => HidD_GetProductString(handle, buffer, length));
                                // With no filter every match is included and no handles are kept,
                                // so callers get only the serial and the index.
                                var answer = filterCallback == null
                                    ? new FindDevicesFilterAnswer(include: true, keepopen: false)
                                    : filterCallback(new FindDevicesFilterQuestion(vendorString, productString, serialString));
                                if (answer.include) {
                                    if (answer.keepopen) {
                                        // The write handle moves into the USBDev. A second,
                                        // read-only handle is opened for reads, with
                                        // FILE_FLAG_OVERLAPPED because ReadUSB issues overlapped
                                        // reads on it.
                                        var readHandle = CreateFile(SingledevicePathName, GENERIC_READ, FILE_SHARE_READ | FILE_SHARE_WRITE, ref Security, OPEN_EXISTING, FILE_FLAG_OVERLAPPED, 0);
                                        results.Add(new USBDev(serialString, foundindex, readHandle, writeHandle));
                                        writeHandle = IntPtr.Zero; // Discard handle, do not close it below.
                                    } else {
                                        // Listed but not opened: both handles are zero, so
                                        // Disconnect on this USBDev closes nothing.
                                        results.Add(new USBDev(serialString, foundindex, IntPtr.Zero, IntPtr.Zero));
                                    }
                                }
                                // Counts every ID match, even one the filter excludes, so the
                                // indices stay aligned with Find_This_Device.
                                foundindex++;
                            }
                        }
                    } finally {
                        // Closes the probe handle unless it was handed to a USBDev, which zeroed
                        // it; a handle that CreateFile failed to open never reaches this point.
                        if (writeHandle != IntPtr.Zero)
                            CloseHandle(writeHandle);
                    }
                }
                
            };

            HidD_GetHidGuid(ref HidGuid);
            // DIGCF_PRESENT limits the set to devices plugged in now; the finally below destroys
            // the set even when WorkOnBuffer throws.
            DeviceInfoSet = SetupDiGetClassDevs(ref HidGuid, null, 0, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);
            try {
                // The loop has no upper bound and ends only when enumeration reports
                // ERROR_NO_MORE_ITEMS; any other enumeration failure skips that index.
                for (int MemberIndex = 0; ; MemberIndex += 1) {
                    if (SetupDiEnumDeviceInterfaces(DeviceInfoSet, 0, ref HidGuid, MemberIndex, ref MyDeviceInterfaceData) == 0) {
                        var lastError = GetLastError();
                        if (lastError == ERROR_NO_MORE_ITEMS)
                            break;
                    } else {
                        SetupDiGetDeviceInterfaceDetail(DeviceInfoSet, ref MyDeviceInterfaceData, IntPtr.Zero, 0, ref BufferSize, IntPtr.Zero); // First call to get the required buffer size.
						// WorkOnBuffer relies on the BufferSize that the size query just set.
						Helpers.WithAllocHGlobal(BufferSize, WorkOnBuffer);
                    }
                }
            } finally {
                SetupDiDestroyDeviceInfoList(DeviceInfoSet);
            }
            return results;
        }

        /// <summary>
        /// Opens the device at position productIndex among the ID matches, counting from zero in
        /// enumeration order. Example: productIndex 1 with matches A then B. A is closed and
        /// foundindex becomes 1; then B matches, keeps its read-write handle as the write handle
        /// and gets a new overlapped read handle. If fewer than productIndex+1 devices match, a
        /// USBDev from the parameterless constructor is returned.
        /// </summary>
        public override USBDev Find_This_Device(ushort vendorID, ushort productID, ushort productIndex)
        {
			IntPtr result_handle_w = IntPtr.Zero;
			IntPtr ReadHandle = IntPtr.Zero;
			IntPtr temp_handle = IntPtr.Zero;
			IntPtr hDevInfoSet = IntPtr.Zero;                          
			Guid HidGuid = Guid.Empty;                             
			int BufferSize = 0;
			bool found = false;
			ushort foundindex = 0;
			SP_DEVICE_INTERFACE_DATA MyDeviceInterfaceData = new SP_DEVICE_INTERFACE_DATA {
				Flags = 0,
				InterfaceClassGuid = Guid.Empty,
				Reserved = IntPtr.Zero,
				cbSize = (uint) Marshal.SizeOf(typeof (SP_DEVICE_INTERFACE_DATA))
			};
			string SingledevicePathName;
			SECURITY_ATTRIBUTES Security = new SECURITY_ATTRIBUTES {
				lpSecurityDescriptor = IntPtr.Zero,
				bInheritHandle = Convert.ToUInt32(true),
				nLength = (uint) Marshal.SizeOf(typeof (SECURITY_ATTRIBUTES))
			};
			HIDD_ATTRIBUTES DeviceAttributes = new HIDD_ATTRIBUTES {
				ProductID = 0,
				Size = Marshal.SizeOf(typeof (HIDD_ATTRIBUTES)),
				VendorID = 0,
				VersionNumber = 0
			};
			string detailedSerialNumber;
        	// Stays "-" when the first character of the serial descriptor is one of the three
        	// rejected values.
        	string serialNumber = "-";

			HidD_GetHidGuid(ref HidGuid);
        	hDevInfoSet = SetupDiGetClassDevs(ref HidGuid, null, 0, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);
            try {
                for (int MemberIndex = 0; ; MemberIndex += 1) {
                    if (SetupDiEnumDeviceInterfaces(hDevInfoSet, 0, ref HidGuid, MemberIndex, ref MyDeviceInterfaceData) == 0) {
                        var lastError = GetLastError();
                        if (lastError == ERROR_NO_MORE_ITEMS)
                            break;
                    } else {
                        SetupDiGetDeviceInterfaceDetail(hDevInfoSet, ref MyDeviceInterfaceData, IntPtr.Zero, 0, ref BufferSize, IntPtr.Zero); // First call to get the required buffer size.
						// Freed in the finally below on every path, including the break on a
						// match.
						IntPtr detailDataBuffer = Marshal.AllocHGlobal (BufferSize);
						Marshal.WriteInt32 (detailDataBuffer, IntPtr.Size == 8 ? 8 : 6);
						try {
							if (!SetupDiGetDeviceInterfaceDetail (hDevInfoSet, ref MyDeviceInterfaceData, detailDataBuffer, BufferSize, ref BufferSize, IntPtr.Zero)) {
								throw new APIErrorExitException ("Failed to enumerate USB devices {SetupDiGetDeviceInterfaceDetail}");
							}
							IntPtr pDevicePathName = detailDataBuffer + sizeof(Int32);
							SingledevicePathName = Marshal.PtrToStringAuto (pDevicePathName);
							temp_handle = CreateFile (SingledevicePathName, GENERIC_READ | GENERIC_WRITE,
								FILE_SHARE_READ | FILE_SHARE_WRITE, ref Security, OPEN_EXISTING, 0, 0);
							// Interfaces that cannot be opened read-write are skipped; they are
							// not counted and leave no handle to close.
							if (temp_handle != new IntPtr (-1)) {
								if (HidD_GetAttributes (temp_handle, ref DeviceAttributes) != 0) {
									if (DeviceAttributes.VendorID == vendorID && DeviceAttributes.ProductID == productID) {
										// Earlier matches are closed and counted until the counter
										// reaches productIndex.
										if (foundindex == productIndex) {
											found = true;
											detailedSerialNumber = Helpers.WithAllocHGlobal(126, ptrBuffer => {
												HidD_GetSerialNumberString(temp_handle, ptrBuffer, 126);
												return Marshal.PtrToStringUni(ptrBuffer, USB_MSG_SIZE);
											});
											if (detailedSerialNumber[0] == '\x09' || detailedSerialNumber[0] == '\x00' ||
											detailedSerialNumber[0] == '\x409')
												serialNumber = "-";
											else
											serialNumber = detailedSerialNumber.TruncateAfterNull();
											// The probe handle is kept open, not closed, and
											// becomes the write handle.
											result_handle_w = temp_handle;
											// Opened the same way as the read handle Find_Devices
											// opens for kept devices.
											ReadHandle = CreateFile (SingledevicePathName, GENERIC_READ, FILE_SHARE_READ | FILE_SHARE_WRITE, ref Security, 
												OPEN_EXISTING, FILE_FLAG_OVERLAPPED, 0);
											// break leaves the loop with foundindex equal to
											// productIndex, and the returned USBDev carries that
											// value.
											break;
										} else {
											CloseHandle (temp_handle);
											foundindex++;
											continue;
										}
									} else {
										found = false;
										CloseHandle (temp_handle);
									}
								} else {
									found = false;
									CloseHandle (temp_handle);
									continue;
								}
							}
						} finally {
							Marshal.FreeHGlobal (detailDataBuffer);
						}
                    }
                }
            } finally {
                SetupDiDestroyDeviceInfoList(hDevInfoSet);
            }
			if (!found)
				return new USBDev ();
			return new USBDev (serialNumber, foundindex, ReadHandle, result_handle_w);
        }

		/// <summary>
		/// Reads one 65-byte packet into usb_read_array through the overlapped read handle. It
		/// polls GetOverlappedResult without waiting until the read completes, fails or passes the
		/// deadline. It throws ToolUSBCommunicationException on any error other than
		/// ERROR_IO_INCOMPLETE, on timeout, or when the byte count differs from PACKET_SIZE.
		/// </summary>
		private unsafe byte[] ReadUSBOverlapped(USBDev device)
		{
			Overlapped overlapped = new Overlapped();
            // The completion callback is empty because completion is polled below. Pack pins the
            // read array until Free, so the driver's write into it cannot land on a moved array.
            NativeOverlapped* pOverlapped = overlapped.Pack(delegate(uint _1, uint _2, NativeOverlapped* _3) { }, usb_read_array);
			bool pending = false;
			try
			{
				// Success, pending and error all surface through GetOverlappedResult. A read that
				// started is pending until GetOverlappedResult reports it done.
				pending = ReadFile(device.readHandle, usb_read_array, PACKET_SIZE, IntPtr.Zero, pOverlapped) || GetLastError() == ERROR_IO_PENDING;
				// The deadline starts after ReadFile returns, so a read that never completes
				// throws after about OVERLAPPED_READ_TIMEOUT_MS of polling.
				DateTime timeout = DateTime.Now.AddMilliseconds(OVERLAPPED_READ_TIMEOUT_MS);
				uint realSize;
				// Polls without sleeping, so the thread spins for up to the whole timeout.
				while (!GetOverlappedResult(
					device.readHandle, pOverlapped, out realSize, wait: false
				)) {
					uint lastError = GetLastError();
					if (lastError != ERROR_IO_INCOMPLETE)
						throw new ToolUSBCommunicationException($"USB read failed with an error {lastError}");
					if (DateTime.Now > timeout)
						throw new ToolUSBCommunicationException("USB read failed (timeout)");
				}
				// Cleared once completion is reported, so the finally skips CancelIo, even when
				// the size check below throws.
				pending = false;
				if (realSize != PACKET_SIZE)
					throw new ToolUSBCommunicationException("USB read failed (missing data)");
			}
			finally
			{
				// A read still pending is cancelled, and its end awaited, before its OVERLAPPED
				// and the pinned array are let go.
				if (pending) {
					CancelIo(device.readHandle);
					GetOverlappedResult(device.readHandle, pOverlapped, out _, wait: true);
				}
				// Runs on every exit, after any cancelled read has ended.
				Overlapped.Unpack(pOverlapped);
                Overlapped.Free(pOverlapped);
			}
			// Returns the shared buffer itself, not a copy.
			return usb_read_array;
		}

        /// <summary>
        /// Every read takes the overlapped path, so readHandle must have been opened with
        /// FILE_FLAG_OVERLAPPED, as both finders do.
        /// </summary>
        public override byte[] ReadUSB(USBDev device)
        {
			return ReadUSBOverlapped(device);
        }

        /// <summary>
        /// Builds one packet, with byte 0 zero, the command from index 1 and END_OF_BUFFER in every
        /// remaining byte, then writes all 65 bytes synchronously on the write handle. Example: a
        /// 3-byte command gives 0, the three bytes, then 61 filler bytes. commandList may hold at
        /// most 64 bytes, or Array.Copy throws; a 64-byte frame from WriteUSB_MPLAB fills bytes 1
        /// to 64 exactly.
        /// </summary>
        public override void WriteUSB(USBDev device, byte[] commandList)
        {
            int numBytes = 0;
            bool success;

            usb_write_array[0] = 0x00; //a "0" byte is prepended to the start of packet

            for (int i = 1; i < PACKET_SIZE; ++i)
                usb_write_array[i] = END_OF_BUFFER; //clear out buffer

            Array.Copy(commandList, 0, usb_write_array, 1, commandList.Length);
            // The final 0 is a null OVERLAPPED, matching a write handle opened without
            // FILE_FLAG_OVERLAPPED, so the call blocks until it is done.
            success = WriteFile(device.writeHandle, usb_write_array, PACKET_SIZE, ref numBytes, 0);
			// Logs only the command's bytes, capped by the count written; logging comes before the
			// failure check, so failed writes are recorded too.
			USBDebugLogger.Log(USBDebugLogger.USBDirection.OUT, usb_write_array, Math.Min(numBytes, commandList.Length), success);

            // Any write that does not move the full packet counts as a failure.
            if (!success || (numBytes != PACKET_SIZE))
                throw new ToolUSBCommunicationException("USB write failed");
        }

        /// <summary>
        /// Closes each nonzero handle. A null device, or a listed-only USBDev with zero handles, is
        /// ignored. The handle fields keep their values.
        /// </summary>
        public override void Disconnect(USBDev device)
        {
			if (device != null && device.readHandle != IntPtr.Zero)
				CloseHandle(device.readHandle);
			if (device != null && device.writeHandle != IntPtr.Zero)
				CloseHandle(device.writeHandle);
        }
		#endregion Methods

		#region Properties
		/// <summary>
		/// Exposes the same array that ReadUSB fills, so it holds the last packet read.
		/// </summary>
		public override byte[] USB_read_array {
			get { return usb_read_array; }
		}
		#endregion Properties
    }
}
