/*
 * Finds, opens and checks programmer tools over USB, and reads or writes a target part's program
 * memory, EEPROM, user IDs and configuration words. DetectAll and OpenTool store the chosen tool
 * in the tool field, which every later USB call targets, while Init and Reinitialise reset version
 * fields, flags and buffers. Reads and writes need a selected part (CurrentPart, CurrentFamily)
 * and device buffers built by InitBuffers. They run inside WithMCLRAndPower and
 * WithProgEntryAndExitScript, run stored scripts, and unpack 64-byte reports into word buffers
 * using the family's byte count, bit reversal and shift. DeviceWrite hands its pipeline to
 * DeviceWriteOperation and then clears the erased flags for the types it wrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using infinity.helpers;
using infinity.helpers.Logging;
using static infinity.helpers.Extensions;

namespace PKCore
{
    public partial class PK
    {
        #region Internal constants
        internal const string BLFileNamePK3 = "PK3BLV011405.hex";
        internal const string OSFileNamePK3 = "PK3OSV020005.hex";
        internal const string FWFileNamePK2 = "PK2V023200.hex";

        // PICkit 3: Required version to download firmware
        internal const int Pk3MagicKey = 3369808;
        /// <summary>
        /// CheckFirmware compares this with ap_typ only when the key does not match Pk3MagicKey and
        /// the download flag is set; a match there gives the bootloader status.
        /// </summary>
        internal const byte MPLAB_BOOTLOADERTYPE = 0x99;

        // Required runtime version (read only current version):
        // PICkit 2
        internal const byte FWVerMajorReq = 2;
        /// <summary>
        /// CheckFirmware treats the three PK2 values as a minimum: the major must equal 2 exactly,
        /// then a minor above 32 passes, or minor 32 with a dot of at least 0.
        /// </summary>
        internal const byte FWVerMinorReq = 32;
        internal const byte FWVerDotReq = 0;
        // PICkit 3
        internal const byte FWVerMajorReqPk3 = 2;
        /// <summary>
        /// These are checked against bytes 34 to 36 of the version reply: the major must equal 2; a
        /// minor above 0 passes, and minor 0 needs a dot of at least 5, so 2.00.04 is too old.
        /// </summary>
        internal const byte FWVerMinorReqPk3 = 0;
        internal const byte FWVerDotReqPk3 = 5;

        // Slow ICSP speed
        internal const byte slowSpeedICSP = 0x04;
        internal const int SEARCH_ALL_FAMILIES = 0x00FFFFFF;

        // Delay durations    (9-bits encoded)
        internal const byte _DELAY_LONG = 0xE8; // 2000uS 11101000

        internal const int OSCCAL_MASK = 0x7;

        // USB reporting
        // HID packet for the PICKitX is 64.
        internal const uint USB_REPORTLENGTH = 64;
        // Two USB transfers for uploads (reads), each 1 HID report in size.
        internal const int UPLOAD_BUFFER_SIZE = 128;
        // download(write) buffer holds 4 transfers of 64 bytes
        internal const int DOWNLOAD_BUFFER_SIZE = 256;
        #endregion


        #region Public constants

        // Config (all specific)
        public const int PROTOCOL_CFG = 0;
        public const int ADR_MASK_CFG = 1;
        public const int ADR_BITS_CFG = 2;
        public const int CS_PINS_CFG = 3;

        // BUS
        public const int I2C_BUS = 1;
        public const int SPI_BUS = 2;
        public const int MICROWIRE_BUS = 3;
        public const int UNIO_BUS = 4;

        // Read-Write Operation
        public const bool READ_BIT = true;
        /// <summary>
        /// Read is true and write is false, so a single bool can carry the direction.
        /// </summary>
        public const bool WRITE_BIT = false;
        #endregion

        #region Private fields
        /// <summary>
        /// Init sets this to 0; CheckFirmware compares it with Pk3MagicKey after GetVersions_MPLAB,
        /// and only an exact match leads to the OS version check.
        /// </summary>
        internal int MagicKey;

        /// <summary>
        /// Init sets this to false; when the key does not match, a false value makes CheckFirmware
        /// return firmwareInvalid before it tests for a bootloader.
        /// </summary>
        internal bool fwdownloadsuccess;

        // PICkit OS version
        internal byte os_typ;
        internal byte os_maj;
        internal byte os_min;
        internal byte os_rev;

        // AP1 bootloader version
        internal byte ap_typ;
        internal byte ap_maj;
        internal byte ap_min;
        internal byte ap_rev;
        internal byte LastICSPSpeed;
        /// <summary>
        /// Null until a part is selected; GetReservedProgramMemoryBytes reads .Value directly, so
        /// calling it with no part throws InvalidOperationException.
        /// </summary>
        internal DevFile.DevicePartParams? currentpart;
        internal DevFile.DeviceFamilyParams? currentfamily;
        // Are Low Voltage Programming Mode (LVP) enabled?
        internal bool lvpEnabled;

        /// <summary>
        /// Every Reinitialise replaces this with a new Config, so code must not hold an old
        /// reference across a reset.
        /// </summary>
        public Config config;
        #endregion

        /// <summary>
        /// Init sets this to null rather than 0, so an unread revision stays distinct from revision
        /// 0.
        /// </summary>
        internal uint? lastDeviceRev;
        internal uint lastDeviceID;
        /// <summary>
        /// Reinitialise sets this to null and InitBuffers rebuilds it from the current part; every
        /// read and write indexes into it, so InitBuffers must run after a part is chosen and
        /// before any transfer.
        /// </summary>
        internal DeviceData deviceBuffers;
        uint scriptBufferChecksum;

        PartFoundStatus partFoundStatus;
        /// <summary>
        /// DeviceWrite removes the memory types it wrote from these flags once the write pipeline
        /// returns.
        /// </summary>
        EOpMemTypes? erasedMemories;

        /// <summary>
        /// Created once when the instance is built and kept across Init, so DetectAll and every
        /// OpenTool overload share the same USB layer.
        /// </summary>
        protected USB usb = CreateUSBInstance();

        #region Progress reporting plugin
        /// <summary>
        /// Never null after construction, because the constructor falls back to a new Logger.
        /// </summary>
        readonly Logger Log;
        #endregion

        public event EventHandler Feedback;

        /// <summary>
        /// Both this initializer and Init set 3.3, so a new instance and a reset one start from the
        /// same value.
        /// </summary>
        internal decimal vddLastSet = 3.3M;
        /// <summary>
        /// Starts as N/A, but Init runs from the constructor and sets it to null; only
        /// CheckFirmware fills in a formatted version.
        /// </summary>
        public string FirmwareVersion = "N/A";
        /// <summary>
        /// Holds the selected tool. Every OpenTool call replaces it, and USB writes and reads such
        /// as those in CheckFirmware target it. A default PKTool is what the serial overload
        /// returns when nothing matches.
        /// </summary>
        PKTool tool = new PKTool();

        /// <summary>
        /// Fixed at 32 entries; Init allocates a fresh array, so earlier redirects are dropped.
        /// </summary>
        ScriptRedirect[] scriptRedirectTable = new ScriptRedirect[32];

        /// <summary>
        /// Reinitialise sets both to true; AllowTurboProgramming gates the turbo paths in
        /// ReadHEFSAF and MultiChunkWrite.
        /// </summary>
        public bool FastProgramming = true;
        public bool AllowTurboProgramming = true;

        /// <summary>
        /// Init runs here and also calls Reinitialise, so a new instance has no version data, no
        /// part and no device buffers.
        /// </summary>
        public PK(Logger log)
        {
            Log = log ?? new Logger();
            Init();
        }

        /// <summary>
        /// Variables initialization function
        /// </summary>
        public void Init()
        {
            FirmwareVersion = null;

            MagicKey = 0;
            fwdownloadsuccess = false;
            os_typ = 0;
            os_maj = 0;
            os_min = 0;
            os_rev = 0;
            ap_typ = 0;
            ap_maj = 0;
            ap_min = 0;
            ap_rev = 0;
            LastICSPSpeed = 0;

            vddLastSet = 3.3M;
            currentpart = null;
            currentfamily = null;
            lvpEnabled = false;

            lastDeviceRev = null;
            lastDeviceID = 0;
            // Reinitialise also resets Config, both programming flags, the part-found status and
            // the device buffers.
            Reinitialise();

            // A new array is allocated instead of clearing entries, so an earlier reference to the
            // table keeps its old contents.
            scriptRedirectTable = new ScriptRedirect[32];
            scriptBufferChecksum = 0;
        }


        /// <summary>
        /// Work variables initialization function
        /// </summary>
        public void Reinitialise()
        {
            // PICkit 2 flags.
            config = new Config();
            // Both programming flags return to true, undoing any change a caller made.
            FastProgramming = true;
            AllowTurboProgramming = true;
            config.Init();

            // Misc control
            partFoundStatus = 0;

            // With the buffers gone, InitBuffers must run again before any read or write.
            deviceBuffers = null;
        }

        /// <summary>
        /// Static so the usb field initializer can call it; every call returns the same kind of USB
        /// object.
        /// </summary>
        static USB CreateUSBInstance() => new WinUSB();

        #region Device detection, selection and identification

        /// <summary>
        /// Find and validate all PICkits compatible with this program.
        /// </summary>
        /// <returns>A list of all PICkits found.</returns>
        public IEnumerable<PKTool> DetectAll(PICkitVersions? version = null,
            Func<string, (bool firstfilter, bool secondfilter)> predicate = null)
        {
            // The default filter accepts every serial and sets the second answer flag to false, so
            // every device of the right type is listed.
            if (predicate == null)
            {
                predicate = s => (true, false);
            }

            // Close the current open device
            DisconnectTool();

            // Look for all devices, using their custom device IDs.
            return Helpers.EnumerateEnum<PICkitVersions>()
                .Except(PICkitVersions.NONE)
                .Where(v => !version.HasValue || (v == version.Value))
                .SelectMany(v =>
                {
                    // Each version value carries its USB vendor and product IDs and its expected
                    // strings in a PICkitUSBDevIDAttribute.
                    var devIds = v.GetAttr<PICkitUSBDevIDAttribute>();
                    USB.FindDevicesFilterCallback filter = (question) =>
                    {
                        // Devices whose vendor or product string differ from the attribute are
                        // rejected before the caller's predicate runs, so the predicate only sees
                        // serials of the right tool type.
                        if (question.vendorName != devIds.vendorString || question.productName != devIds.productString)
                            return new USB.FindDevicesFilterAnswer(false, false);
                        (bool first, bool second) = predicate(question.serial);
                        return new USB.FindDevicesFilterAnswer(first, second);
                    };
                    // Each device found becomes a ready PKTool with its serial, version, handles
                    // and index. ToArray runs the whole search now, after DisconnectTool, rather
                    // than when the caller enumerates, so stateful predicates run exactly once per
                    // device.
                    return usb.Find_Devices(devIds.vendorID, devIds.productID, filter).Select(dev => new PKTool(dev.serial, v,
                        PICkitStatus.ready, dev.readHandle, dev.writeHandle, dev.index));
                })
                .ToArray();
        }

        /// <summary>
        /// Connect to the specified tool.
        /// </summary>
        /// <param name="tool">The tool to connect to.</param>
        /// <returns></returns>
        public PKTool OpenTool(PKTool tool) => OpenTool(tool.serial, tool.version, 0);

        /// <summary>
        /// Connect to the specified tool.
        /// </summary>
        /// <param name="descriptor">The tool to connect to.</param>
        /// <returns></returns>
        public PKTool OpenTool(PKToolDescriptor descriptor) => OpenTool(descriptor.serial,
            descriptor.version, descriptor.index ?? 0);

        /// <summary>
        /// Open (connect to) the PICkit device, and set the PictKitFlags.
        /// </summary>
        public PKTool OpenTool(string serial, PICkitVersions? version = null,
            ushort pkIndex = 0)
        {
            // Guarantees that only the first matching serial is taken, even when several devices
            // match.
            var found = false;
            DisconnectTool();
            // The predicate keeps state and is called once per device that passes the string
            // check, in order. With pkIndex 2, the first two devices are skipped with (false,
            // false), and the third one is taken if its serial matches, or whatever it is when
            // serial is null. FirstOr returns an empty PKTool when nothing was taken.
            tool = DetectAll(version, s =>
                {
                    if (pkIndex > 0)
                    {
                        pkIndex--;
                        return default;
                    }
                    // The serial comparison ignores case, and a null device serial never matches a
                    // non-null requested serial.
                    var take = (serial == null || s?.Equals(serial,
                        StringComparison.OrdinalIgnoreCase) == true) && !found;
                    found |= take;
                    return (take, take);
                }).FirstOr(new PKTool());
            return tool;
        }

        /// <summary>
        /// Open (connect to) the PICkit device, and set the PictKitFlags.
        /// </summary>
        public PKTool OpenTool(PICkitVersions? version = null, ushort pkIndex = 0)
        {
            DisconnectTool();

            // A specific version looks up one device by vendor ID, product ID and index; an
            // invalid device gives a tool with version NONE and status notFound.
            if (version is PICkitVersions ver && ver != PICkitVersions.NONE)
            {
                var devIds = ver.GetAttr<PICkitUSBDevIDAttribute>();
                Common.USBDev dev = usb.Find_This_Device(devIds.vendorID, devIds.productID, pkIndex);
                PICkitVersions validPKVer = dev.IsValid ? ver : PICkitVersions.NONE;
                PICkitStatus ret = (validPKVer != PICkitVersions.NONE) ? PICkitStatus.ready : PICkitStatus.notFound;
                tool = new PKTool(dev, validPKVer, ret);
            }
            else
            {
                // Try to find either PICkit
                foreach (PICkitVersions v in Helpers.EnumerateEnum<PICkitVersions>().Except(PICkitVersions.NONE))
                {
                    // The recursive call with a concrete version overwrites tool, so the loop
                    // stops at the first version whose device at pkIndex is valid; otherwise tool
                    // keeps the last failed attempt.
                    OpenTool(v, pkIndex);
                    if (tool.IsValid)
                    {
                        break;
                    }
                }
            }

            return tool;
        }

        /// <summary>
        /// Check the Firmware version, and set the needed global vars.
        /// </summary>
        /// <returns>The status of the PICkit.</returns>
        public PICkitStatus CheckFirmware()
        {
            // Any behaviour other than the two handled here falls through to notFound.
            switch (tool.Behaviour)
            {
                case ToolBehaviour.PK2:
                    // The one-byte command is written and the reply is read back from the same
                    // tool; bytes 1 to 3 of the reply hold the version.
                    byte[] writebuffer = { 0x76 };
                    USBDebugLogger.SetOperationHint("Check Firmware");
                    // Write USB buffers
                    usb.WriteUSB(tool, writebuffer);
                    // Log USB buffers - write and request read
                    USBDebugLogger.SetOperationHint("Check Firmware");

                    // Read 8 bytes PICkit status
                    byte[] status;
                    // A null reply means the read failed, which gives readError below.
                    if ((status = usb.ReadUSB(tool)) != null)
                    {
                        // Get device version in every mode
                        FirmwareVersion = $"{status[1]:D1}.{status[2]:D2}.{status[3]:D2}";
                        // The major must match exactly: 2.31.99 fails on the minor, 2.32.00 and
                        // 2.33.00 pass, and 3.00.00 fails because its major differs.
                        if (status[1] == FWVerMajorReq)
                        {
                            if (status[2] == FWVerMinorReq && status[3] >= FWVerDotReq ||
                                status[2] > FWVerMinorReq)
                            {
                                return PICkitStatus.ready;
                            }
                        }
                        else if (status[1] == 0x76)
                        {
                            // When byte 1 equals the command byte itself, the reply is read as a
                            // bootloader one and its version comes from bytes 7 and 8.
                            FirmwareVersion = $"BL {status[7]:D1}.{status[8]:D1}";
                            return PICkitStatus.bootloader;
                        }
                        // A wrong major or too old a minor or dot ends here.
                        return PICkitStatus.firmwareInvalid;
                    }
                    // Notify that we got some read USB error and are not able even to get
                    //  status info
                    return PICkitStatus.readError;

                case ToolBehaviour.PK3:
                    // The checks below read MagicKey, fwdownloadsuccess, ap_typ and the USB read
                    // array after this call.
                    GetVersions_MPLAB();

                    // With a mismatched key the order of tests matters: a false download flag
                    // gives firmwareInvalid first, then a bootloader type gives bootloader, and
                    // anything else gives pk3mplab.
                    if (MagicKey != Pk3MagicKey)
                    {
                        //  FIRMWARE HAS EXPLICITLY FAILED TO DOWNLOAD > we are in operational FW > Download BL + OS
                        if (!fwdownloadsuccess)
                        {
                            return PICkitStatus.firmwareInvalid;
                        }
                        //  BOOTLOADER IS RUNNING
                        if (ap_typ == MPLAB_BOOTLOADERTYPE)
                        {
                            return PICkitStatus.bootloader;
                        }
                        // PROGRAMMER IS READY (WITH APPLICATION FW)
                        return PICkitStatus.pk3mplab;
                    }
                    // Get running OS version
                    byte[] versions = usb.USB_read_array;
                    // The version bytes sit at indexes 34 to 36 of the last read array; e.g. 2, 0,
                    // 5 formats as 2.00.05 and passes.
                    FirmwareVersion = $"{versions[34]:D1}.{versions[35]:D2}.{versions[36]:D2}";
                    if (versions[34] == FWVerMajorReqPk3)
                    {
                        if (versions[35] == FWVerMinorReqPk3 && versions[36] >= FWVerDotReqPk3 ||
                            versions[35] > FWVerMinorReqPk3)
                        {
                            return PICkitStatus.ready;
                        }
                    }
                    // A wrong major, or 2.00.04 and below, ends here.
                    return PICkitStatus.firmwareOldversion;
            }

            return PICkitStatus.notFound;
        }
        #endregion

        #region Program, EEPROM, and Config memory read and write

        /// <summary>
        /// Allocate device buffers if they aren't already allocated.
        /// </summary>
        /// <param name="memtypes">Only init memory buffers for these flagged types.</param>
        public void InitBuffers(EOpMemTypes? memtypes = null)
        {
            // The old buffers are kept so their contents can be carried into the new ones.
            var oldbuffers = deviceBuffers;

            // The buffers are always rebuilt with the current part's sizes and blank values, so a
            // part must be selected. The last argument is config mask index 7, so ConfigMasks
            // needs at least eight entries.
            deviceBuffers = new DeviceData(
                CurrentPart.ProgramMem,
                CurrentPart.EEMem,
                CurrentPart.ConfigWords,
                CurrentPart.UserIDWords,
                CurrentFamily.BlankValue,
                CurrentFamily.EEMemAddressIncrement,
                CurrentFamily.UserIDBytes,
                CurrentPart.ConfigBlank,
                CurrentPart.ConfigMasks[7]);

            // With memtypes given, every type not in the flags is copied from the old buffers, so
            // only the named types start blank; e.g. passing Program keeps EEPROM and config. With
            // null, nothing is copied.
            if (memtypes is EOpMemTypes m)
            {
                deviceBuffers.CopyFrom(oldbuffers, (EOpMemTypes)~m);
            }
        }

        /// <summary>
        /// Read the Program Memory.
        /// </summary>
        public IEnumerable<byte> ReadProgramMemory()
        {
            // The family checks run first, so unsupported parts fail before power or program mode
            // is touched.
            if (FamilyIsKeeloq)
            {
                throw new ExitException(EExitCode.NotSupported, "Read not supported for this device type");
            }
            if (FamilyIsPIC32)
            {
                throw new ExitException(EExitCode.NotImplemented, "PIC32 parts are not currently supported");
            }
            if (FamilyIsEEPROM)
            {
                throw new ExitException(EExitCode.NotImplemented, "Reading from EEPROMs is not implemented");
            }

            // The read runs inside program-mode entry and exit, which in turn run inside the MCLR
            // and power wrapper.
            WithMCLRAndPower(() => WithProgEntryAndExitScript(() =>
            {
                // if this is the first time or greater than block 0, then the address was not set
                // set the address
                if (CurrentPart.ProgMemAddrSetScript != 0 && CurrentPart.ProgMemAddrBytes != 0)
                {
                    // Parts with an address-set script start reading at address 0.
                    DownloadAddress3(0);
                    RunScript(ScriptBufferReservedLocation.PROGMEM_ADDRSET, 1);
                }
                // each time we read MEMBLOCK_X words of ProgMemRdWords *BytesPerLocation
                var bytesPerLocation = CurrentFamily.BytesPerLocation;
                // Script runs needed to fill the 128-byte upload area: e.g. 32 words per run at 2
                // bytes each is 64 bytes, so 2 runs and 64 words per loop, which makes 8192 / 64 =
                // 128 loops.
                var scriptRunsToFillUpload = UPLOAD_BUFFER_SIZE / (CurrentPart.ProgMemRdWords * bytesPerLocation);
                var loopCount = scriptRunsToFillUpload * CurrentPart.ProgMemRdWords;
                MultiChunkRead(ProgramMemory, ScriptBufferReservedLocation.PROGMEM_RD,
                    (int)CurrentPart.ProgramMem / loopCount, loopCount, bytesPerLocation,
                    scriptRunsToFillUpload, UPLOAD_BUFFER_SIZE, afterEachLoopCallback: wordsRead =>
                    {
                        // 64K word boundary crossed? Addressing changes every 32768 instruction words
                        if (wordsRead % 32768 == 0 && CurrentPart.ProgMemAddrSetScript != 0 &&
                            CurrentPart.ProgMemAddrBytes != 0 && CurrentFamily.BlankValue > 0xFFFF)
                        {
                            // Only families whose blank value exceeds 16 bits re-address at each
                            // 32768-word boundary: after 32768 words the address becomes 65536,
                            // after 65536 words 131072. Returning true ends that chunk's inner
                            // loop.
                            DownloadAddress3(65536 * (wordsRead / 32768));
                            RunScript(ScriptBufferReservedLocation.PROGMEM_ADDRSET, 1);
                            return true;
                        }
                        return false;
                    });
            }));

            // Each word becomes its low BytesPerLocation bytes, most significant first: 0x3FFF
            // with 2 bytes gives 0x3F, 0xFF on little-endian hosts. The sequence is lazy, so it
            // reflects the buffer when enumerated.
            return deviceBuffers.ProgramMemory.SelectMany((m) =>
                BitConverter.GetBytes(m).Take(CurrentFamily.BytesPerLocation).Reverse(), (m, b) => b);
        }

        /// <summary>
        /// Read the Hex End-of-Flash Storage Area or Static Address Storage.
        /// Prefers turbo mode if available.
        /// </summary>
        public IEnumerable<byte> ReadHEFSAF(ushort bytes)
        {
            // The turbo path needs both this flag and the part's support; otherwise all of program
            // memory is read the normal way.
            if (AllowTurboProgramming)
            {
                if (CurrentPart.SupportsTurboMode)
                {
                    // The area is the last bytes locations of program memory: e.g. 8192 words with
                    // 128 reserved starts at 8064.
                    var address = CurrentPart.ProgramMem - bytes;
                    Action turboread = () => WithProgEntryAndExitScript(() =>
                    {
                        // The page count is bytes divided by the page size, e.g. 128 over 32 gives
                        // 4 pages.
                        TurboReadProgMem(address,
                            bytes / CurrentPart.HEFSAFPageSizeWords,
                            CurrentPart.HEFSAFPageSizeWords);
                    });
                    WithMCLRAndPower(turboread);
                    // The result covers the whole program memory buffer, flattened as in
                    // ReadProgramMemory.
                    return deviceBuffers.ProgramMemory.SelectMany((m) =>
                        BitConverter.GetBytes(m).Take(CurrentFamily.BytesPerLocation).Reverse(),
                        (m, b) => b);
                }
            }
            return ReadProgramMemory();
        }

        /// <summary>
        /// Read the EEPROM.
        /// </summary>
        public IEnumerable<byte> ReadEEPROM()
        {
            byte[] upload_buffer = new byte[UPLOAD_BUFFER_SIZE];

            WithMCLRAndPower(() => WithProgEntryAndExitScript(() =>
            {
                if (CurrentPart.EERdPrepScript > 0)
                {
                    // Families with 4 EEPROM hex bytes start at half of EEAddr; all others start
                    // at 0.
                    if (CurrentFamily.EEMemHexBytes == 4) // 32 bit
                    {
                        DownloadAddress3(CurrentPart.EEAddr / 2);
                    }
                    else
                    {
                        DownloadAddress3(0);
                    }
                    RunScript(ScriptBufferReservedLocation.EE_RD_PREP);
                }
                // bytes per EEPROM word
                var bytesPerWord = CurrentFamily.EEMemBytesPerWord;
                // each time we read MEMBLOCK_X words of ProgMemRdWords *BytesPerLocation
                var scriptRunsToFillUpload = UPLOAD_BUFFER_SIZE /
                                             (CurrentPart.EERdLocations * bytesPerWord);
                // E.g. 32 locations per run at 1 byte per word gives 128 / 32 = 4 runs and 128
                // words per loop.
                var loopCount = scriptRunsToFillUpload * CurrentPart.EERdLocations;
                int wordsRead = 0;
                uint blank = GetEEBlank();
                // Progress is reported once per loop, EEMem / loopCount times in total.
                var report = CreateProgressReporter(CurrentPart.EEMem / loopCount);
                do
                {
                    RunScriptUploadNoLen(ScriptBufferReservedLocation.EE_RD,
                        scriptRunsToFillUpload);
                    // Byte 0 of each report is skipped; the next 64 bytes fill the first half, and
                    // a second report without a length fills the second half.
                    Array.Copy(usb.USB_read_array, 1, upload_buffer, 0, 64);

                    UploadDataNoLen();
                    Array.Copy(usb.USB_read_array, 1, upload_buffer, 64, 64);

                    int loopedBufferIndex = 0;
                    for (int i = 0; i < loopCount; i++)
                    {
                        // each BD_ReadOpBlockBytes of BytesPerLocation
                        int bi = 0;
                        // A word is built least significant byte first from one or two bytes, so
                        // EEPROM words here never exceed 16 bits.
                        uint mask = upload_buffer[loopedBufferIndex + bi++];
                        if (bi < bytesPerWord)
                            mask |= (uint)(upload_buffer[loopedBufferIndex + bi++] << 8);
                        loopedBufferIndex += bi;

                        if (CurrentFamily.IsMSB)
                            mask = mask.Reverse16Bits();

                        // Same reversal and shift as for program memory, but masked with the
                        // EEPROM blank value instead of the family's.
                        if (CurrentFamily.ProgMemShift > 0)
                        {
                            mask = (mask >> 1) & blank;
                        }

                        deviceBuffers.EEPromMemory[wordsRead++] = mask;
                        // Stops once EEMem words are stored, so a final loop with more room than
                        // words left does not overrun the buffer.
                        if (wordsRead >= CurrentPart.EEMem)
                            break;
                    }

                    report();
                } while (wordsRead < CurrentPart.EEMem);
            }));

            // Only the low byte of each word is returned, e.g. 0x1A5 gives 0xA5.
            return deviceBuffers.EEPromMemory.SelectMany((m) =>
                BitConverter.GetBytes(m & 0xFF).Take(1).Reverse(),
                (m, b) => b);
        }

        /// <summary>
        /// Read the user id memory.
        /// </summary>
        public uint[] ReadUserIDs(uint[] buffer = null)
        {
            // With no buffer given, results go into the device buffers; a supplied array must hold
            // at least UserIDWords entries.
            if (buffer is null)
            {
                buffer = deviceBuffers.UserIDs;
            }

            // Parts with no user ID words skip all device access and return the buffer unchanged.
            if (CurrentPart.UserIDWords > 0)
            {
                WithMCLRAndPower(() =>
                {
                    byte[] upload_buffer = new byte[UPLOAD_BUFFER_SIZE];
                    int wordsRead = 0, bufferIndex = 0, bytesPerWord = 0;

                    WithProgEntryAndExitScript(() =>
                    {
                        if (CurrentPart.UserIDRdPrepScript > 0)
                        {
                            RunScript(ScriptBufferReservedLocation.USERID_RD_PREP);
                        }

                        bytesPerWord = CurrentFamily.UserIDBytes;
                        // Parts with 64 or more words use the chunked reader; fewer words are read
                        // in one script run with at most two reports.
                        if (CurrentPart.UserIDWords >= 64)
                        {
                            // The chunk size follows ProgMemRdWords: 32 words at 2 bytes gives 2
                            // runs and 64 words per loop, so 128 user ID words take 2 loops.
                            var scriptRunsToFillUpload = UPLOAD_BUFFER_SIZE /
                                                        (CurrentPart.ProgMemRdWords * bytesPerWord);
                            var loopCount = scriptRunsToFillUpload *
                                            CurrentPart.ProgMemRdWords;
                            MultiChunkRead(buffer, ScriptBufferReservedLocation.USERID_RD,
                                CurrentPart.UserIDWords / loopCount, loopCount,
                                CurrentFamily.UserIDBytes, scriptRunsToFillUpload,
                                UPLOAD_BUFFER_SIZE);
                        }
                        else
                        {
                            RunScriptUploadNoLen(ScriptBufferReservedLocation.USERID_RD);

                            Array.Copy(usb.USB_read_array, 1, upload_buffer, 0, 64);
                            // A second report is fetched only when the words need more than 64
                            // bytes: 8 words of 4 bytes fit in one report, while 20 do not.
                            if (CurrentPart.UserIDWords * bytesPerWord > 64)
                            {
                                UploadDataNoLen();
                                Array.Copy(usb.USB_read_array, 1, upload_buffer, 64, 64);
                            }

                            // The do-while runs at least once, which is sound because the outer
                            // check guarantees UserIDWords is above 0.
                            do
                            {
                                int i = 0;
                                // Up to four bytes, least significant first, make one word, so 1
                                // to 4 bytes per word are handled.
                                uint mask = upload_buffer[bufferIndex + i++];
                                if (i < bytesPerWord)
                                    mask |= (uint)(upload_buffer[bufferIndex + i++] << 8);
                                if (i < bytesPerWord)
                                    mask |= (uint)(upload_buffer[bufferIndex + i++] << 16);
                                if (i < bytesPerWord)
                                    mask |= (uint)(upload_buffer[bufferIndex + i++] << 24);
                                bufferIndex += i;

                                if (CurrentFamily.IsMSB)
                                    mask = mask.Reverse16Bits();

                                if (CurrentFamily.ProgMemShift > 0)
                                {
                                    mask = (mask >> 1) & CurrentFamily.BlankValue;
                                }

                                buffer[wordsRead++] = mask;
                            } while (wordsRead < CurrentPart.UserIDWords);
                        }
                    });
                });
            }

            return buffer;
        }

        /// <summary>
        /// Read Configuration fuses.
        /// </summary>
        public IEnumerable<byte> ReadFuses()
        {
            // The actual map of config memory must
            // be loaded into ConfigWords from the device.
            if (CurrentPart.ConfigWords > 0)
            {
                // Config words at or past the end of program memory are read with their own
                // script. Otherwise they are copied from program memory, which must already have
                // been read into the buffers.
                if (ConfigLocation >= CurrentPart.ProgramMem)
                {
                    deviceBuffers.SetConfigWords(GetConfigFromOutsideProgmem());
                    // A non-zero band gap mask pulls the band gap bits out of the first config
                    // word.
                    if (CurrentPart.BandGapMask > 0)
                    {
                        deviceBuffers.BandGap = deviceBuffers.ConfigWords[0] &
                                            CurrentPart.BandGapMask;
                    }
                }
                else
                {
                    // Copy the raw data over from the program memory cells at CONFIG_FUSE_BLOCK
                    for (int i = 0; i < CurrentPart.ConfigWords; i++)
                        deviceBuffers.ConfigWords[i] =
                            deviceBuffers.ProgramMemory[ConfigLocation + i];
                }
            }

            // Returns the stored config words as bytes whether or not anything was read; a part
            // with no config words gives an empty sequence.
            return deviceBuffers.ConfigWords.Take(CurrentPart.ConfigWords).AsBytes();
        }

        /// <summary>
        /// Read the config words from outside the program memory.
        /// </summary>
        uint[] GetConfigFromOutsideProgmem() => WithMCLRAndPower<uint[]>(() =>
        {
            // The decoding below reads usb.USB_read_array as UploadData left it.
            WithProgEntryAndExitScript(() =>
            {
                RunScript(ScriptBufferReservedLocation.CONFIG_RD);
                UploadData();
            });

            var bufferIndex = 2; // byte 1 of return message always is length
            return Enumerable
                .Range(0, CurrentPart.ConfigWords)
                .Select(word =>
                {
                    // Get the next USB config word
                    uint mask = usb.USB_read_array.GetMultibyteWord(bufferIndex,
                        CurrentPart.IsConfigSwapByteOrder ? EByteOrder.MSBFirst : EByteOrder.LSBFirst,
                        2);
                    // Two bytes per word: word 0 starts at index 2, word 1 at 4, and so on; each
                    // result is then masked by ConfigMasks at its own index, so there must be one
                    // mask per config word.
                    bufferIndex += 2;

                    // bitflip all bytes for mid range parts
                    if (CurrentFamily.IsMSB)
                        mask = mask.Reverse16Bits();
                    // shift for 16bit and 24bit parts, but blank match works either way
                    if (CurrentFamily.ProgMemShift > 0)
                        mask = (mask >> 1) & CurrentFamily.BlankValue;

                    // mask the resulting word
                    mask &= CurrentPart.ConfigMasks[word];

                    // assign raw data to device buffer
                    return mask;
                })
                .ToArray();
        });
        #endregion


        /// <summary>
        /// Get reserved HEF/SAF bytes from program memory
        /// </summary>
        public uint[] GetReservedProgramMemoryBytes(ushort reservebytes)
        {
            // A part without HEF/SAF pages (page size 0) puts no page constraint on the amount.
            if (currentpart.Value.HEFSAFPageSizeWords > 0 && !((int)reservebytes).DivisibleBy((int)currentpart.Value.HEFSAFPageSizeWords))
            {
                // E.g. with 32-word pages, 96 is accepted and 100 ends here.
                throw new ExitException(EExitCode.ArgumentError,
                    $"Cannot reserve {reservebytes} HEF/SAF words. Amount must be a multiple of {currentpart.Value.HEFSAFPageSizeWords} words.");
            }
            // ToArray returns a new array, so changing the result does not touch program memory.
            return ProgramMemory.Last((int)reservebytes).ToArray();
        }

        /// <summary>
        /// Set reserved HEF/SAF bytes into program memory
        /// </summary>
        public void SetReservedProgramMemoryBytes(uint[] bytes)
        {
            // Propagate HEF/SAF bytes to be written by using the HEX file
            // contents or by reading from the part.
            var reservebytes = bytes.Length;
            var hefsafIndex = 0;
            // Values land at the tail: 8192 words and 128 values fill indexes 8064 to 8191. An
            // array longer than program memory gives a negative start and throws on the first
            // store.
            var bufferIndex = ProgramMemory.Length - reservebytes;

            while (hefsafIndex < reservebytes)
            {
                ProgramMemory[bufferIndex] = bytes[hefsafIndex];
                hefsafIndex++;
                bufferIndex++;
            }
            // Program memory counts as loaded afterwards, even when only its tail was set here.
            deviceBuffers.MarkLoaded(EOpMemTypes.Program);
        }

        /// <summary>
        /// Write the calibration memory.
        /// </summary>
        void WriteOSCCAL(ushort? value = null)
        {
            // With no value, the OSCCAL already held in the device buffers is written.
            if (value is ushort oscval)
            {
                deviceBuffers.OSCCAL = oscval;
            }

            // OSCCAL is written to the last program memory address
            uint packedOSCCAL = deviceBuffers.OSCCAL;
            // A 1024-word part targets address 1023, sent as bytes 0xFF, 0x03, 0x00.
            uint flashaddr = CurrentPart.ProgramMem - 1;
            // Same encoding as program writes: shift left for shifted families, then reverse for
            // MSB families; e.g. 0x0C25 shifted becomes 0x184A.
            if (CurrentFamily.ProgMemShift > 0)
                packedOSCCAL <<= 1;

            if (CurrentFamily.IsMSB)
                packedOSCCAL = packedOSCCAL.Reverse16Bits();

            // Three address bytes and then two data bytes, each least significant first.
            var addressData = new byte[] {
                unchecked((byte)(flashaddr)),
                unchecked((byte)(flashaddr >> 8)),
                unchecked((byte)(flashaddr >> 16)),
                // We always do 3 bytes regardless of family. 3rd is always zero for other families.
                unchecked((byte)(packedOSCCAL)),
                unchecked((byte)(packedOSCCAL >> 8))
            };

            WithMCLRAndPower(() => WithProgEntryAndExitScript(() =>
            {
                // All five bytes reach the tool's data buffer before the write script runs.
                DataClrAndDownload(addressData);
                RunScript(ScriptBufferReservedLocation.OSCCAL_WR);
            }));
        }

        /// <summary>
        /// Multi-chunk read script, reassembles buffer values
        ///  with family masking and offsets.
        /// </summary>
        void MultiChunkRead(uint[] buffer, ScriptBufferReservedLocation readScript,
            int loopCount, int wordsPerLoop, int bytesPerWord, int scriptRunsToFillUpload,
            int bufferSize, uint bufIndex = 0, Func<uint, bool> afterEachLoopCallback = null)
        {
            // bufIndex is where the first word lands; wordsRead counts only words from this call,
            // and the callback receives that count.
            var report = CreateProgressReporter(loopCount);
            uint wordsRead = 0;

            for (int i = 0; i < loopCount; i++)
            {
                // script buffer results for read script will be returned 64 bytes at a time
                // so buffer from program memory may not capture all of those bytes
                byte[] upload_buffer = new byte[bufferSize];

                // bufferSize must be at least 128, because two 64-byte reports are copied in per
                // chunk.
                RunScriptUploadNoLen(readScript, scriptRunsToFillUpload);

                Array.Copy(usb.USB_read_array, 1, upload_buffer, 0, 64);

                UploadDataNoLen();

                Array.Copy(usb.USB_read_array, 1, upload_buffer, 64, 64);

                /* Masking, reversing and bit shifting */
                int loopBufferIndex = 0;
                for (int j = 0; j < wordsPerLoop; j++)
                {
                    int bi = 0;

                    uint mask = upload_buffer[loopBufferIndex + bi++];
                    if (bi < bytesPerWord)
                        mask |= (uint)(upload_buffer[loopBufferIndex + bi++] << 8);

                    if (bi < bytesPerWord)
                        mask |= (uint)(upload_buffer[loopBufferIndex + bi++] << 16);

                    if (bi < bytesPerWord)
                        mask |= (uint)(upload_buffer[loopBufferIndex + bi++] << 24);

                    loopBufferIndex += bi;

                    // MSB => flip bits
                    if (CurrentFamily.IsMSB)
                        mask = mask.Reverse16Bits();

                    // 16-bits and 24-bits parts => shift right
                    if (CurrentFamily.ProgMemShift > 0)
                    {
                        mask = (mask >> 1) & CurrentFamily.BlankValue;
                    }

                    // Copy data
                    buffer[bufIndex + wordsRead++] = mask;

                    // A chunk ends at the buffer's end or when the callback returns true; e.g. a
                    // 100-word buffer with 64 words per loop fills 64 words, then 36, and the rest
                    // of the second chunk is ignored.
                    if (bufIndex + wordsRead == buffer.Length || afterEachLoopCallback?.Invoke(wordsRead) == true)
                    {
                        break;
                    }
                }

                report();
            }
        }

        void MultiChunkWrite(uint[] buffer, ScriptBufferReservedLocation writeScript,
            int loopCount, int wordsPerLoop, int bytesPerWord, int scriptRunsToUseDownload,
            int bufferSize, int? endOfBuffer = null, Action<uint> afterEachLoopCallback = null)
        {
            // The outer loop runs until every word up to endOfBuffer, or the buffer length, is
            // sent; loopCount only sizes the progress reporting.
            var report = CreateProgressReporter(loopCount);
            // One array is reused for every chunk, and only its first dataIndex bytes count each
            // time.
            byte[] data = new byte[bufferSize];
            uint wordsWritten = 0;

            do
            {
                int dataIndex = 0;
                var allblanks = true;
                int j;
                for (j = 0; j < wordsPerLoop; j++)
                {
                    if (wordsWritten == (endOfBuffer ?? buffer.Length))
                        break;
                    uint mask = buffer[wordsWritten++];
                    // A chunk counts as blank only if every word in it equals the blank value.
                    if (mask != CurrentFamily.BlankValue)
                    {
                        allblanks = false;
                    }

                    // shift for 16bit and 24bit parts
                    if (CurrentFamily.ProgMemShift > 0)
                        mask <<= 1;

                    // bitflip all bytes for mid range parts
                    if (CurrentFamily.IsMSB)
                        mask = mask.Reverse16Bits();

                    // Encoding reverses the read: shift left, bit-reverse, then emit bytesPerWord
                    // bytes least significant first; e.g. 0x1234, shifted, in 3 bytes gives 0x68,
                    // 0x24, 0x00.
                    data[dataIndex++] = (byte)(mask);
                    for (int extraByte = 1; extraByte < bytesPerWord; extraByte++)
                    {
                        mask >>= 8;
                        data[dataIndex++] = (byte)(mask);
                    }
                }

                if (AllowTurboProgramming)
                {
                    if (CurrentPart.SupportsTurboMode && writeScript == ScriptBufferReservedLocation.PROGMEM_WR &&
                        !allblanks)
                    {
                        // Unshifted families use twice the words written minus this chunk's bytes
                        // (64 words and 128 bytes gives 0); shifted ones use the chunk's starting
                        // word (128 written with 64 per loop gives 64).
                        TurboDownloadAddress((uint)
                            (CurrentFamily.ProgMemShift == 0 ? wordsWritten * 2 - dataIndex : wordsWritten - wordsPerLoop));
                    }
                }

                // Blank chunks are skipped only on the turbo path for program memory; every other
                // chunk is downloaded and written.
                if (!AllowTurboProgramming || !CurrentPart.SupportsTurboMode
                        || writeScript != ScriptBufferReservedLocation.PROGMEM_WR || !allblanks)
                {
                    // The first download clears the tool's data buffer; later calls continue from
                    // the returned position until all dataIndex bytes are sent, and a null result
                    // aborts the whole operation.
                    int dataDownloaded = DataClrAndDownload(data);
                    while (dataDownloaded < dataIndex)
                    {
                        if (DataDownload(data, dataDownloaded,
                            dataIndex) is int done)
                        {
                            dataDownloaded = done;
                        }
                        else
                        {
                            // Possible tool failure that should kill the whole thing.
                            throw new ExitException(EExitCode.CommunicationError,
                                "Failed to download data from target");
                        }
                    }
                    RunScript(writeScript, scriptRunsToUseDownload);
                }

                // The callback receives the running total of words written so far.
                afterEachLoopCallback?.Invoke(wordsWritten);

                report();
            } while (wordsWritten < (endOfBuffer ?? buffer.Length));
        }

        #region Main Programming Functions
        /// <summary>
        /// Do a device write.
        /// </summary>
        public void DeviceWrite(EOpMemTypes memtypes, EOverrides overrides,
            EDeviceWriteFlags deviceWriteFlags, EVerbosity verbosity)
        {
            // if we're not going to write the memory type, ease the verification logic.
            EOpMemTypes? writememtypes = memtypes & MemoriesLoaded;
            // These checks run before the target is powered, so unsupported families fail without
            // touching the device.
            if (FamilyIsEEPROM)
            {
                throw new ExitException(EExitCode.NotImplemented,
                    "Writing to EEPROMs is not implemented");
            }
            if (FamilyIsPIC32)
            {
                throw new ExitException(EExitCode.NotImplemented,
                    "Writing to PIC32 chips is not implemented");
            }
            // The write pipeline (erase mode, OSCCAL and band gap, program memory, EEPROM, user
            // IDs, verify, config) is DeviceWriteOperation.
            WithMCLRAndPower(() => new DeviceWriteOperation
            {
                owner = this, memtypes = memtypes, writememtypes = writememtypes, overrides = overrides,
                deviceWriteFlags = deviceWriteFlags, verbosity = verbosity
            }.Run());
            // Runs only after the operation returns; if it throws, the erased flags are left
            // unchanged.
            erasedMemories.RemoveFlags(writememtypes);
        }
        #endregion
    }
}
