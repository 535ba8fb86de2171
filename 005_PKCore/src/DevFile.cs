/*
 * Loads a binary device database into static tables and answers queries over the loaded parts.
 * ReadDeviceFile reads a header, then the counted family records, part records and script records
 * in strict sequence. It fills Info, Families, PartsList and Scripts, and builds a table from each
 * family's search priority to its index. The nested structs each hold one record and derive flags
 * and counts from their raw fields, mostly from the family ID or from substrings of the part name.
 * Every static member shares these tables, so ReadDeviceFile must run before SupportedParts,
 * IsPartSupported or FamilySearchTable are used, and each call replaces what an earlier call
 * loaded.
 */
namespace PKCore
{
    using static Common;
    using infinity.helpers;
    using static PK;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Declared abstract, with only static members and nested types, so the loaded tables are
    /// shared across the whole process and hold one device file at a time.
    /// </summary>
    public abstract class DevFile
    {
        /// <summary>
        /// Number of config-mask words and config-blank words stored for each part in the file; the
        /// reader reads exactly this many of each.
        /// </summary>
        internal const ushort MaxReadCfgMasks = 8;
        /// <summary>
        /// The arrays get twice the stored count, 16 slots, so index 8 can take the ninth mask and
        /// blank read later in each part record; slots 9 to 15 stay zero.
        /// </summary>
        internal const ushort ConfigMasksArraySize = MaxReadCfgMasks * 2;

        // Holds the main device file info
        public static DeviceFileParams Info;
        /// <summary>
        /// Indexed by position in the file; a part's family field is used as an index into this
        /// array, not matched against FamilyID.
        /// </summary>
        public static DeviceFamilyParams[] Families;
        public static DevicePartParams[] PartsList;
        /// <summary>
        /// Script records in file order; nothing here maps ScriptNumber to a position.
        /// </summary>
        public static DeviceScripts[] Scripts;

        /// <summary>
        /// Raised only after a complete read has succeeded and the file has been closed; an
        /// exception partway leaves the fields assigned so far in place and the event unraised.
        /// </summary>
        public static event EventHandler DevFileRead;

        /// <summary>
        /// Parses the whole file in one forward pass, and the sequence of reads is the file layout,
        /// so moving, adding or removing any read shifts every later field. BinaryReader reads
        /// numbers little-endian and strings with a length prefix.
        /// </summary>
        public static void ReadDeviceFile(string filename)
        {
            // Set before the existence check, so it names the requested file even when the read
            // then fails.
            deviceFilename = filename;
            // A missing file ends the call with an ExitException carrying FileNotFoundError before
            // any table is touched.
            if (!File.Exists(filename)) { throw new ExitException(EExitCode.FileNotFoundError, "Could not find file " + filename); }
            //*******************************************************
            // Open the binary file and extract the GOODIES
            using (FileStream DeviceFile = File.OpenRead(filename))
            using (BinaryReader DeviceFileBin = new BinaryReader(DeviceFile))
            {
                //***********************
                // Overall File Info
                Info = new DeviceFileParams()
                {
                    Version = new DeviceFileVersion
                    {
                        VersionMajor = DeviceFileBin.ReadInt32(),
                        VersionMinor = DeviceFileBin.ReadInt32(),
                        VersionDot = DeviceFileBin.ReadInt32()
                    },
                    VersionNotes = DeviceFileBin.ReadString(),
                    NumberFamilies = DeviceFileBin.ReadInt32(),
                    NumberParts = DeviceFileBin.ReadInt32(),
                    NumberScripts = DeviceFileBin.ReadInt32(),
                    Compatibility = DeviceFileBin.ReadByte(),
                    UNUSED1A = DeviceFileBin.ReadByte(),
                    UNUSED1B = DeviceFileBin.ReadUInt16(),
                    UNUSED2 = DeviceFileBin.ReadUInt32()
                };
                // The three header counts size the arrays; a count larger than the data present
                // makes a later read hit the end of the stream.
                Families = new DeviceFamilyParams[Info.NumberFamilies];
                PartsList = new DevicePartParams[Info.NumberParts];
                Scripts = new DeviceScripts[Info.NumberScripts];

                //*******************************************************
                // Now Extract the Main Lists
                for (int x = 0; x < Info.NumberFamilies; x++)
                {
                    // Each family is built as a new struct with an object initializer, whose
                    // assignments run in written order and so stay in step with the file layout.
                    Families[x] = new DeviceFamilyParams()
                    {
                        FamilyID = DeviceFileBin.ReadUInt16(),
                        FamilyType = DeviceFileBin.ReadUInt16(),
                        SearchPriority = DeviceFileBin.ReadUInt16(),
                        FamilyName = DeviceFileBin.ReadString(),
                        ProgEntryScript = DeviceFileBin.ReadUInt16(),
                        ProgExitScript = DeviceFileBin.ReadUInt16(),
                        ReadDevIDScript = DeviceFileBin.ReadUInt16(),
                        DeviceIDMask = DeviceFileBin.ReadUInt32(),
                        BlankValue = DeviceFileBin.ReadUInt32(),
                        BytesPerLocation = DeviceFileBin.ReadByte(),
                        AddressIncrement = DeviceFileBin.ReadByte(),
                        PartDetect = DeviceFileBin.ReadBoolean(),
                        ProgEntryVPPScript = DeviceFileBin.ReadUInt16(),
                        UNUSED1 = DeviceFileBin.ReadUInt16(),
                        EEMemBytesPerWord = DeviceFileBin.ReadByte(),
                        EEMemAddressIncrement = DeviceFileBin.ReadByte(),
                        UserIDHexBytes = DeviceFileBin.ReadByte(),
                        UserIDBytes = DeviceFileBin.ReadByte(),
                        ProgMemHexBytes = DeviceFileBin.ReadByte(),
                        EEMemHexBytes = DeviceFileBin.ReadByte(),
                        ProgMemShift = DeviceFileBin.ReadByte(),
                        TestMemoryStart = DeviceFileBin.ReadUInt32(),
                        TestMemoryLength = DeviceFileBin.ReadUInt16(),
                        Vpp = (decimal)DeviceFileBin.ReadSingle()
                    };
                }

                // The table is one longer than the highest SearchPriority, so every priority is a
                // valid index; with no families at all, Max throws InvalidOperationException.
                familySearchTable = new int[Families.Max(f => f.SearchPriority) + 1];
                for (int i = 0; i < Info.NumberFamilies; i++)
                {
                    // Maps priority to family index. Priorities 2, 0, 1 on families 0, 1, 2 give
                    // the table {1, 2, 0}. A priority shared by two families keeps the later
                    // index, and an unused priority keeps the default 0.
                    familySearchTable[Families[i].SearchPriority] = i;
                }

                // Next get the Part Parameters
                for (int x = 0; x < Info.NumberParts; x++)
                {
                    string partName = DeviceFileBin.ReadString();
                    // Keeps only the text after the last asterisk, so "A*B" becomes "B" and a name
                    // without an asterisk is kept whole.
                    PartsList[x].PartName = partName.Split("*").Last();
                    // PartsList holds structs, so each PartsList[x].Field assignment writes
                    // straight into the array element and no per-part instance has to be created
                    // first.
                    PartsList[x].family = DeviceFileBin.ReadUInt16();
                    PartsList[x].DeviceID = DeviceFileBin.ReadUInt32();
                    PartsList[x].ProgramMem = DeviceFileBin.ReadUInt32();
                    PartsList[x].EEMem = DeviceFileBin.ReadUInt16();
                    PartsList[x].EEAddr = DeviceFileBin.ReadUInt32();
                    PartsList[x].ConfigWords = DeviceFileBin.ReadByte();
                    PartsList[x].ConfigAddr = DeviceFileBin.ReadUInt32();
                    PartsList[x].UserIDWords = DeviceFileBin.ReadByte();
                    PartsList[x].UserIDAddr = DeviceFileBin.ReadUInt32();
                    PartsList[x].BandGapMask = DeviceFileBin.ReadUInt32();
                    // Fresh arrays for each part; both must exist before the mask loops and the
                    // writes to index 8 below.
                    PartsList[x].ConfigMasks = new ushort[ConfigMasksArraySize];
                    PartsList[x].ConfigBlank = new ushort[ConfigMasksArraySize];
                    // Masks and blanks are stored as two separate runs of eight words, masks
                    // first.
                    for (int i = 0; i < MaxReadCfgMasks; i++) PartsList[x].ConfigMasks[i] = DeviceFileBin.ReadUInt16(); //Parsed to Words
                    for (int i = 0; i < MaxReadCfgMasks; i++) PartsList[x].ConfigBlank[i] = DeviceFileBin.ReadUInt16(); //Parsed to Words
                    PartsList[x].CPMask = DeviceFileBin.ReadUInt16();
                    PartsList[x].CPConfig = DeviceFileBin.ReadByte();
                    PartsList[x].OSCCALSave = DeviceFileBin.ReadBoolean();
                    PartsList[x].IgnoreAddress = DeviceFileBin.ReadUInt32();

                    // Voltages are stored as single-precision floats; casting to decimal rounds
                    // them to at most seven significant digits.
                    PartsList[x].VddMin = (decimal)DeviceFileBin.ReadSingle();
                    PartsList[x].VddMax = (decimal)DeviceFileBin.ReadSingle();
                    PartsList[x].VddErase = (decimal)DeviceFileBin.ReadSingle();
                    PartsList[x].CalibrationWords = DeviceFileBin.ReadByte();
                    PartsList[x].ChipEraseScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].ProgMemAddrSetScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].ProgMemAddrBytes = DeviceFileBin.ReadByte();
                    PartsList[x].ProgMemRdScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].ProgMemRdWords = DeviceFileBin.ReadUInt16();
                    PartsList[x].EERdPrepScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].EERdScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].EERdLocations = DeviceFileBin.ReadUInt16();
                    PartsList[x].UserIDRdPrepScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].UserIDRdScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].ConfigRdPrepScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].ConfigRdScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].ProgMemWrPrepScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].ProgMemWrScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].ProgMemWrWords = DeviceFileBin.ReadUInt16();
                    PartsList[x].ProgMemPanelBufs = DeviceFileBin.ReadByte();
                    PartsList[x].ProgMemPanelOffset = DeviceFileBin.ReadUInt32();
                    PartsList[x].EEWrPrepScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].EEWrScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].EEWrLocations = DeviceFileBin.ReadUInt16();
                    PartsList[x].UserIDWrPrepScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].UserIDWrScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].ConfigWrPrepScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].ConfigWrScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].OSCCALRdScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].OSCCALWrScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].DPMask = DeviceFileBin.ReadUInt16();
                    PartsList[x].WriteCfgOnErase = DeviceFileBin.ReadBoolean();
                    PartsList[x].BlankCheckSkipUsrIDs = DeviceFileBin.ReadBoolean();
                    PartsList[x].IgnoreBytes = DeviceFileBin.ReadUInt16();
                    PartsList[x].ChipErasePrepScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].BootFlash = DeviceFileBin.ReadUInt32();

                    PartsList[x].Config9Mask = DeviceFileBin.ReadUInt16();
                    // The ninth config word's mask and blank come much later in the record;
                    // copying them into slot 8 lets code that walks ConfigMasks and ConfigBlank
                    // see all nine words in one array.
                    PartsList[x].ConfigMasks[8] = PartsList[x].Config9Mask;
                    PartsList[x].Config9Blank = DeviceFileBin.ReadUInt16();
                    PartsList[x].ConfigBlank[8] = PartsList[x].Config9Blank;
                    PartsList[x].ProgMemEraseScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].EEMemEraseScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].ConfigMemEraseScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].ProgMemAddressScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].reserved2EraseScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].TestMemoryRdScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].TestMemoryRdWords = DeviceFileBin.ReadUInt16();
                    PartsList[x].EERowEraseScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].EERowEraseWords = DeviceFileBin.ReadUInt16();
                    PartsList[x].ExportToMPLAB = DeviceFileBin.ReadBoolean();
                    PartsList[x].DebugHaltScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].DebugRunScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].DebugStatusScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].DebugReadExecVerScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].DebugSingleStepScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].DebugBulkWrDataScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].DebugBulkRdDataScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].DebugWriteVectorScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].DebugReadVectorScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].DebugRowEraseScript = DeviceFileBin.ReadUInt16();
                    PartsList[x].DebugRowEraseSize = DeviceFileBin.ReadUInt16();
                    PartsList[x].DebugReserved5Script_DebugBitConfig = DeviceFileBin.ReadUInt16();
                    PartsList[x].DebugReserved6Script_DebugBitMask = DeviceFileBin.ReadUInt16();
                    PartsList[x].HEFSAFPageSizeWords = DeviceFileBin.ReadUInt16();
                    PartsList[x].HEFSAFFlashWords = DeviceFileBin.ReadUInt16();
                    // Last field of a part record; the next read belongs to the next part or,
                    // after the final part, to the first script.
                    PartsList[x].LVPScript = DeviceFileBin.ReadUInt16();
                }

                // Scripts come after all parts, so a wrong count or field size anywhere above
                // throws off every script.
                for (int x = 0; x < Info.NumberScripts; x++)
                {
                    //read in the script
                    Scripts[x].ScriptNumber = DeviceFileBin.ReadUInt16();
                    Scripts[x].ScriptName = DeviceFileBin.ReadString();
                    Scripts[x].ScriptVersion = DeviceFileBin.ReadUInt16();
                    Scripts[x].UNUSED1 = DeviceFileBin.ReadUInt32();
                    // The length is a 16-bit word count stored just before the words, so a script
                    // holds at most 65535 words and a zero length gives an empty array.
                    int ln = DeviceFileBin.ReadUInt16();
                    Scripts[x].Script = new ushort[ln];
                    for (int i = 0; i < ln; i++)
                    {
                        Scripts[x].Script[i] = DeviceFileBin.ReadUInt16();
                    }
                    // Each record's comment string follows its script body.
                    Scripts[x].Comment = DeviceFileBin.ReadString();

                }
            }

            // inform the listeners
            DevFileRead.Raise();
        }

        //-----------------------------------------------------------------------
        public struct DeviceFileParams
        {
            public DeviceFileVersion Version;
            public string VersionNotes;
            /// <summary>
            /// These header counts alone decide how many records of each kind ReadDeviceFile reads.
            /// </summary>
            public int NumberFamilies;
            public int NumberParts;
            public int NumberScripts;
            public byte Compatibility;
            public byte UNUSED1A;
            public ushort UNUSED1B;
            public uint UNUSED2;

        } // End DeviceFileParams

        //-----------------------------------------------------------------------
        public struct DeviceFileVersion
        {
            public int VersionMajor;
            public int VersionMinor;
            public int VersionDot;

            /// <summary>
            /// The major number gets at least one digit, and minor and dot get two with zero
            /// padding: 1, 12, 2 gives "1.12.02". The lowercase name means it doesn't override
            /// object.ToString.
            /// </summary>
            public string toString()
            {
                return string.Format("{0:D1}.{1:D2}.{2:D2}", VersionMajor, VersionMinor, VersionDot);
            }

            /// <summary>
            /// Parses the dotted form that toString produces. A part that isn't a number gives 0,
            /// because TryParse sets its out value to 0 on failure. A string with fewer than three
            /// parts throws IndexOutOfRangeException, and parts after the third are ignored.
            /// </summary>
            public DeviceFileVersion(string versionstring) // "1.12.02"
            {
                string[] ds = versionstring.Split('.');
                int.TryParse(ds[0], out VersionMajor);
                int.TryParse(ds[1], out VersionMinor);
                int.TryParse(ds[2], out VersionDot);
            }

            /// <summary>
            /// Compares all three numbers, so "1.12.02" and "1.12.2" parse to equal versions.
            /// </summary>
            public bool IsEqualTo(DeviceFileVersion other)
            {
                return VersionMajor == other.VersionMajor && VersionMinor == other.VersionMinor && VersionDot == other.VersionDot;
            }

        } // End DeviceFileVersion

        //-----------------------------------------------------------------------
        public struct DeviceFamilyParams
        {

            public ushort FamilyID;
            public ushort FamilyType;
            /// <summary>
            /// ReadDeviceFile uses this as the index into FamilySearchTable.
            /// </summary>
            public ushort SearchPriority;
            private string familyName;
            public ushort ProgEntryScript;
            [ScriptLocation(ScriptBufferReservedLocation.PROG_EXIT)]
            public ushort ProgExitScript;
            [ScriptLocation(ScriptBufferReservedLocation.RD_DEVID)]
            public ushort ReadDevIDScript;
            public uint DeviceIDMask;
            public uint BlankValue;
            public byte BytesPerLocation;
            public byte AddressIncrement;
            public bool PartDetect;
            public ushort ProgEntryVPPScript;
            public ushort UNUSED1;
            public byte EEMemBytesPerWord;
            public byte EEMemAddressIncrement;
            public byte UserIDHexBytes;
            public byte UserIDBytes;
            public byte ProgMemHexBytes;
            public byte EEMemHexBytes;
            public byte ProgMemShift;
            public uint TestMemoryStart;
            public ushort TestMemoryLength;
            public decimal Vpp;

            public string FamilyName
            {
                get
                {
                    return familyName;
                }
                set
                {
                    familyName = value;
                }
            }

            // Write/Read Fuse/Config/Calibration Test
            public bool RequiresWRTCWorkaround1
            {
                get
                {
                    // Matches on the numeric FamilyID from the device file, not on FamilyName, so
                    // renaming a family in the file doesn't change the result.
                    return FamilyID.EqualsAny<ushort>(3, 4, 6, 19);
                    //IDs: 10F: 3, 12F: 4, 16F: 6, 12L: 19
                }
            }

            // Write/Read Fuse/Config/Calibration Test
            public bool RequiresWRTCWorkaround2
            {
                get
                {
                    // Only family ID 22 selects the second workaround; IsMSB also counts 22.
                    return FamilyID == 22; // 12H
                }
            }

            public bool WritingUserIDsRequiresWritingEE
            {
                get
                {
                    // string.Contains compares ordinally and case-sensitively, so only names
                    // containing upper-case PIC18 qualify; a null FamilyName throws
                    // NullReferenceException.
                    return FamilyName.Contains("PIC18");
                }
            }


            public uint UserIDMask
            {
                // Reuses BlankValue as the user ID mask, since no separate mask is stored for the
                // family.
                get { return BlankValue; }
            }

            public EWordSize UserIDWordLength
            {
                // Casts the raw byte count to EWordSize, so the enum's values must line up with
                // the byte counts stored in the file.
                get { return (EWordSize)UserIDBytes; }
            }

            public bool IsMSB
            {
                get
                {
                    // Families 21 and 22 count as MSB; 22 is also the family that needs the second
                    // WRTC workaround.
                    return FamilyID == 21 || FamilyID == 22;
                }
            }

        } // End DeviceFamilyParams

        //-----------------------------------------------------------------------
        public struct DevicePartParams
        {
            private string partName;
            /// <summary>
            /// Index into DevFile.Families, as IsPartSupported uses it, so it must be below the
            /// family count read from the header.
            /// </summary>
            public ushort family;
            public uint DeviceID;
            public uint ProgramMem;
            public ushort EEMem;
            public uint EEAddr;
            public byte ConfigWords;
            public uint ConfigAddr;
            public byte UserIDWords;
            public uint UserIDAddr;
            public uint BandGapMask;
            /// <summary>
            /// ReadDeviceFile sizes this to 16: indices 0 to 7 come from the file, 8 comes from
            /// Config9Mask and the rest are zero.
            /// </summary>
            public ushort[] ConfigMasks;
            public ushort[] ConfigBlank;
            public ushort CPMask;
            public byte CPConfig;
            public bool OSCCALSave;
            /// <summary>
            /// PertinentConfigByteCount uses this to cut the config byte range short when it lies
            /// above ConfigAddr.
            /// </summary>
            public uint IgnoreAddress;
            public decimal VddMin;     // norm Vdd min
            public decimal VddMax;     // norm Vdd max
            public decimal VddErase;   // Vdd for erase
            public byte CalibrationWords;
            [ScriptLocation(ScriptBufferReservedLocation.ERASE_CHIP)]
            public ushort ChipEraseScript;
            [ScriptLocation(ScriptBufferReservedLocation.PROGMEM_ADDRSET)]
            public ushort ProgMemAddrSetScript;
            public byte ProgMemAddrBytes;
            [ScriptLocation(ScriptBufferReservedLocation.PROGMEM_RD)]
            public ushort ProgMemRdScript;
            public ushort ProgMemRdWords;
            [ScriptLocation(ScriptBufferReservedLocation.EE_RD_PREP)]
            public ushort EERdPrepScript;
            [ScriptLocation(ScriptBufferReservedLocation.EE_RD)]
            public ushort EERdScript;
            public ushort EERdLocations;
            [ScriptLocation(ScriptBufferReservedLocation.USERID_RD_PREP)]
            public ushort UserIDRdPrepScript;
            [ScriptLocation(ScriptBufferReservedLocation.USERID_RD)]
            public ushort UserIDRdScript;
            [ScriptLocation(ScriptBufferReservedLocation.CONFIG_RD_PREP)]
            public ushort ConfigRdPrepScript;
            [ScriptLocation(ScriptBufferReservedLocation.CONFIG_RD)]
            public ushort ConfigRdScript;
            [ScriptLocation(ScriptBufferReservedLocation.PROGMEM_WR_PREP)]
            public ushort ProgMemWrPrepScript;
            [ScriptLocation(ScriptBufferReservedLocation.PROGMEM_WR)]
            public ushort ProgMemWrScript;
            public ushort ProgMemWrWords;
            public byte ProgMemPanelBufs;
            public uint ProgMemPanelOffset;
            [ScriptLocation(ScriptBufferReservedLocation.EE_WR_PREP)]
            public ushort EEWrPrepScript;
            [ScriptLocation(ScriptBufferReservedLocation.EE_WR)]
            public ushort EEWrScript;
            public ushort EEWrLocations;
            [ScriptLocation(ScriptBufferReservedLocation.USERID_WR_PREP)]
            public ushort UserIDWrPrepScript;
            [ScriptLocation(ScriptBufferReservedLocation.USERID_WR)]
            public ushort UserIDWrScript;
            [ScriptLocation(ScriptBufferReservedLocation.CONFIG_WR_PREP)]
            public ushort ConfigWrPrepScript;
            [ScriptLocation(ScriptBufferReservedLocation.CONFIG_WR)]
            public ushort ConfigWrScript;
            [ScriptLocation(ScriptBufferReservedLocation.OSCCAL_RD)]
            public ushort OSCCALRdScript;
            [ScriptLocation(ScriptBufferReservedLocation.OSCCAL_WR)]
            public ushort OSCCALWrScript;
            public ushort DPMask;
            public bool WriteCfgOnErase;
            public bool BlankCheckSkipUsrIDs;
            public ushort IgnoreBytes;
            [ScriptLocation(ScriptBufferReservedLocation.ERASE_CHIP_PREP)]
            public ushort ChipErasePrepScript;
            public uint BootFlash;
            /// <summary>
            /// Also copied into ConfigMasks[8] during the read; setting one later doesn't update
            /// the other.
            /// </summary>
            public ushort Config9Mask;
            public ushort Config9Blank;
            [ScriptLocation(ScriptBufferReservedLocation.ERASE_PROGMEM)]
            public ushort ProgMemEraseScript;
            [ScriptLocation(ScriptBufferReservedLocation.ERASE_EE)]
            public ushort EEMemEraseScript;
            public ushort ConfigMemEraseScript;
            /// <summary>
            /// A nonzero value makes SupportsTurboMode true.
            /// </summary>
            public ushort ProgMemAddressScript;
            /// <summary>
            /// A nonzero value adds a second entry to EraseScripts.
            /// </summary>
            public ushort reserved2EraseScript;
            [ScriptLocation(ScriptBufferReservedLocation.TESTMEM_RD)]
            public ushort TestMemoryRdScript;
            public ushort TestMemoryRdWords;
            [ScriptLocation(ScriptBufferReservedLocation.EEROW_ERASE)]
            public ushort EERowEraseScript;
            public ushort EERowEraseWords;
            public bool ExportToMPLAB;
            public ushort DebugHaltScript;
            public ushort DebugRunScript;
            public ushort DebugStatusScript;
            public ushort DebugReadExecVerScript;
            public ushort DebugSingleStepScript;
            public ushort DebugBulkWrDataScript;
            public ushort DebugBulkRdDataScript;
            public ushort DebugWriteVectorScript;
            public ushort DebugReadVectorScript;
            [ScriptLocation(ScriptBufferReservedLocation.ROW_ERASE)]
            public ushort DebugRowEraseScript;
            public ushort DebugRowEraseSize;
            public ushort DebugReserved5Script_DebugBitConfig;
            public ushort DebugReserved6Script_DebugBitMask;
            public ushort HEFSAFPageSizeWords;
            public ushort HEFSAFFlashWords;
            public ushort LVPScript;

            public string PartName
            {
                get
                {
                    return partName;
                }
                set
                {
                    partName = value;
                }
            }

            public bool IsK42OrK83
            {
                get
                {
                    // OrdinalIgnoreCase is passed, so "k42" and "K42" both match, and the
                    // substring can appear anywhere in the name.
                    return PartName.ContainsAny(StringComparison.OrdinalIgnoreCase, "K42", "K83");
                }
            }

            public int ConfigWordWRTCMask
            {
                get
                {
                    // K42, K83, Q83 and Q84 parts use 0x200 as the WRTC mask and all other parts
                    // use 0x100, so a name such as PIC18F26K42 gives 0x200.
                    return (IsK42OrK83 || IsPIC18FxxQ83Q84) ? 0x200 : 0x100;
                }
            }

            public bool IsPIC18FxxQ43Q41Q40
            {
                get
                {
                    // Upper-cases the name before each test, so matching ignores case; any name
                    // containing Q40, Q41 or Q43 anywhere qualifies.
                    return PartName.ToUpper().Contains("Q43") || PartName.ToUpper().Contains("Q41") || PartName.ToUpper().Contains("Q40");
                }
            }

            public bool IsPIC18FxxQ83Q84
            {
                get
                {
                    // Same case-insensitive substring test, for Q83 or Q84.
                    return PartName.ToUpper().Contains("Q83") || PartName.ToUpper().Contains("Q84");
                }
            }

            public bool IsConfigSwapByteOrder
            {
                get
                {
                    // Same condition as IsRevisionMSB: true for the Q40, Q41, Q43, Q83 and Q84
                    // groups.
                    return IsPIC18FxxQ43Q41Q40 || IsPIC18FxxQ83Q84;
                }
            }

            public bool IsRevisionMSB
            {
                get
                {
                    return IsPIC18FxxQ43Q41Q40 || IsPIC18FxxQ83Q84;   
                }
            }

            public bool SupportsTurboMode
            {
                get
                {
                    // Depends only on whether the file gives the part a nonzero
                    // ProgMemAddressScript.
                    return ProgMemAddressScript > 0;

                }
            }

            /// <summary>
            /// Milliseconds to wait after a bulk erase. The device file carries no such time, so
            /// none is added.
            /// </summary>
            public uint TerBulkErase => 0;

            /// <summary>
            /// The part's chip-erase scripts; a second one means a second erase pass (PIC32).
            /// </summary>
            public List<ushort> EraseScripts => new List<ushort> { ChipEraseScript, reserved2EraseScript }.FindAll(s => s > 0);

            public byte PertinentConfigByteCount
            {
                get
                {
                    // Counts two bytes per config word, but stops at IgnoreAddress when that lies
                    // above ConfigAddr. With ConfigWords 7, ConfigAddr 0x300000 and IgnoreAddress
                    // 0x30000C the result is min(14, 12) = 12; with IgnoreAddress 0 it stays 14.
                    // The byte cast keeps only the low eight bits.
                    return (byte)((ConfigAddr < IgnoreAddress) ? Math.Min(ConfigWords * 2, IgnoreAddress - ConfigAddr) : (ConfigWords * 2));
                }
            }

            public byte PertinentConfigBytePairCount
            {
                get
                {
                    // Rounds the byte count up to whole pairs: 12 bytes give 6 pairs and 13 give
                    // 7, because the float division keeps the odd byte from being dropped.
                    return (byte)Math.Ceiling(PertinentConfigByteCount / 2F);
                }
            }

            public override string ToString()
            {
                // Lets a part show as its trimmed name in lists and string formatting.
                return PartName;
            }

            /// <summary>
            /// A nullable part with no value converts to a null reference; otherwise its value goes
            /// into a new PICChipRef.
            /// </summary>
            public static implicit operator PICChipRef(DevicePartParams? dpp)
            {
                if (!dpp.HasValue) { return null; }
                return new PICChipRef(dpp.Value);
            }
        } // End DevicePartParams

        //-----------------------------------------------------------------------
        public struct DeviceScripts
        {
            public ushort ScriptLength
            {
                // Array length cast to ushort; a default DeviceScripts whose array was never set
                // throws NullReferenceException here.
                get { return (ushort)Script.Length; }
            }

            public ushort ScriptNumber;
            public string ScriptName;
            public ushort ScriptVersion;
            public uint UNUSED1;
            /// <summary>
            /// Raw script words as read; the stored length prefix isn't kept apart from the array
            /// length.
            /// </summary>
            public ushort[] Script;
            public string Comment;
        } //End DeviceScripts

        //-----------------------------------------------------------------------
        private static int[] familySearchTable;

        /// <summary>
        /// Null until ReadDeviceFile runs; each read builds a new array.
        /// </summary>
        public static int[] FamilySearchTable
        {
            get { return familySearchTable; }
        }

        /// <summary>
        /// Only ReadDeviceFile sets this.
        /// </summary>
        public static string deviceFilename { get; private set; }

        public static IEnumerable<DevicePartParams> SupportedParts
        {
            // Filtered lazily, so each enumeration reads PartsList as it is at that moment. It
            // drops device IDs 0 and 0xFFFFFFFF and any part that IsPartSupported rejects.
            get { return PartsList.Where(p => p.DeviceID != 0x00000000 && p.DeviceID != 0xFFFFFFFF && IsPartSupported(p)); }
        }

        public static IEnumerable<IChipRef> SupportedPICChipRefs
        {
            get
            {
                // Wraps each supported part in a new PICChipRef and sorts by its name; every
                // enumeration creates new objects.
                return SupportedParts.Select(p => new PICChipRef(p)).OrderBy(p => p.name);
            }
        }

        public static bool IsPartSupported(DevicePartParams p)
        {
            // Looks up the family by p.family as an array index, so a family value outside
            // Families throws IndexOutOfRangeException.
            DeviceFamilyParams fp = Families[p.family];
            // Rejects device ID 0, part names starting with EEPROM or PIC32, and families whose
            // names start with MCP or contain KEELOQ; each of these tests is case-sensitive.
            return p.DeviceID > 0 && !p.PartName.StartsWith("EEPROM") && !p.PartName.StartsWith("PIC32") &&
                    !fp.FamilyName.StartsWith("MCP") && !fp.FamilyName.Contains("KEELOQ");
        }
    }
}
