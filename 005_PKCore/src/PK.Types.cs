using System;
using System.ComponentModel;
using System.Linq;
using infinity.helpers;

namespace PKCore
{
    public partial class PK
    {
        // generic event type
        public delegate void ProgressCallback(byte percent, int currentindex, int maxindex); // note: it serves double duty... its subsribers give it the min and max index, then
        // it is responsible for repeatedly computing a percentage value between 0 and 100 AND providing the current index, which
        // are both fired off within the same type signature, with the expectation that none of them is static

        // PICkit enums
        [Flags]
        public enum EOpMemTypes
        {
            /// <summary>
            /// The value is 0x11, so it also carries the Program bit and HasFlag(Program) is true
            /// for it. No other member uses the 0x10 bit.
            /// </summary>
            HEFSAFArea = 0x10 | Program,

            /// <summary>
            /// Each memory type is a single bit, so several can be combined in one value.
            /// </summary>
            [Helpers.CmdLineChar('P')]
            [Description("Program memory")]
            [ShortDesc("Program")]
            Program = 1 << 0,

            [Helpers.CmdLineChar('E')]
            [Description("EEPROM memory")]
            [ShortDesc("EEPROM")]
            EEPROM = 1 << 1,

            [Helpers.CmdLineChar('C')]
            [Description("Configwords")]
            [ShortDesc("Config")]
            ConfigWords = 1 << 2,

            [Helpers.CmdLineChar('S')]
            [Description("UserIDs")]
            [ShortDesc("UserIDs")]
            UserIDs = 1 << 3,
        }

        [Flags]            
        public enum EOverrides
        {
            None = 0,
            OSCCAL = 1 << 0,
            BANDGAP = 1 << 1,
            /// <summary>
            /// Enter and leave programming mode but skip the bulk erase.
            /// </summary>
            NoBulkErase = 1 << 2,
        }

        public enum EToolDescriptorType
        {
            BySerial,
            ByIndex,
            /// <summary>
            /// Neither serial nor index: the first tool of the version, as a PICkit 2 in its
            /// bootloader (which has no serial) is found again.
            /// </summary>
            bootloader,
        }

        public enum EVDDCommand
        {
            on,
            off,
        }

        public enum EVerbosity
        {
            Normal,
            High,
            EllipsesOnly,
        }

        [Flags]
        public enum EVerifyFlags            
        {
            None = 0,
            ForceEEVerify = 1 << 0,
            VerifyMinimalProgMem = 1 << 1,
            AllowTurbo = 1 << 2,
        }

        public enum EVerifyMode
        {
            BlankCheck,
            VerifyOnly,
            WriteVerify,
        }

        public enum MPLABErrorCode
        {
            NoError = 0x0,
            UnknownError,
            BootloaderNotFound,
        }

        /// <summary>
        /// Each tool is its own bit. NONE is zero, so HasFlag(NONE) is true for every value; test
        /// for no tool by equality, as IsValid does.
        /// </summary>
        [Flags]
        public enum PICkitVersions
        {
            [Description("no tool")]
            NONE = 0x00,

            [PICkitUSBDevID(0x04D8, 0x900A, "Microchip Technology Inc.", "PICkit 3")]
            [ToolBehaviour(ToolBehaviour.PK3)]
            [Description("PICkit 3")]
            [CmdlineFlag("-3")]
            PK3 = 0x02,

            /// <summary>
            /// It has its own USB IDs but PK2 behaviour, so code keyed on Behaviour treats it like
            /// a PICkit 2.
            /// </summary>
            [PICkitUSBDevID(0x1209, 0x2006, "Northwind Instruments", "PICKitPlus PK+ Programming Tool")]
            [ToolBehaviour(ToolBehaviour.PK2)]
            [Description("PK+")]
            [CmdlineFlag("-+")]
            PKPLUS = 0x04,
            
            /// <summary>
            /// 0x033 is product ID 0x0033. It is declared last but holds the lowest bit, 1.
            /// </summary>
            [PICkitUSBDevID(0x04D8, 0x033, "Microchip Technology Inc.", "PICkit 2 Microcontroller Programmer")]
            [ToolBehaviour(ToolBehaviour.PK2)]
            [Description("PICkit 2")]
            [CmdlineFlag("-2")]
            PK2 = 0x01,
        }

        public enum PICkitStatus
        {
            [Description("Ready")]
            ready = 0x00,

            [Description("Not found")]
            notFound = 0x01,

            [Description("Write error")]
            writeError = 0x02,

            [Description("Read error")]
            readError = 0x03,

            [Description("Firmware invalid")]
            firmwareInvalid = 0x04,

            /// <summary>
            /// bootloader, firmwareInvalid, firmwareOldversion and pk3mplab are the statuses
            /// PKTool.NeedsFlashing counts.
            /// </summary>
            [Description("Bootloader mode")]
            bootloader = 0x05,

            [Description("Read/write error")]
            readwriteError = 0x06,

            [Description("MPLAB mode")]
            pk3mplab = 0x7,

            [Description("Firmware is too old")]
            firmwareOldversion = 0x8,
        }

        /// <summary>
        /// These are byte-sized codes, and some share values with PKUSBCmdFlag (0xFF is also VDD_ON
        /// there), so a value only has meaning within its own enum.
        /// </summary>
        internal enum PICkitUSBCommand : byte
        {
            // bootloader commands
            READFWFLASH = 0x1,
            WRITEFWFLASH = 0x2,
            ERASEFWFLASH = 0x3,
            RESETFWDEVICE = 0xFF,

            // user api commands
            SWITCH_TO_BL = 0x24,
            TEST_BOOTLOADER = 0x2A,
            GETVERSIONS_MPLAB = 0x41,
            ENTER_BOOTLOADER = 0x42,
            FIRMWARE_VERSION = 0x76,
            SETVDD = 0xA0,
            SETVPP = 0xA1,
            READ_STATUS = 0xA2,
            READ_VOLTAGES = 0xA3,
            DOWNLOAD_SCRIPT = 0xA4,
            RUN_SCRIPT = 0xA5,
            EXECUTE_SCRIPT = 0xA6,
            CLR_DOWNLOAD_BUFFER = 0xA7,
            DOWNLOAD_DATA = 0xA8,
            CLR_UPLOAD_BUFFER = 0xA9,
            UPLOAD_DATA = 0xAA,
            CLR_SCRIPT_BUFFER = 0xAB,
            UPLOAD_DATA_NOLEN = 0xAC,
            SCRIPT_BUFFER_CHKSUM = 0xAF,
            WR_INTERNAL_EE = 0xb1, //this is old PK2 cmd set.  Seems to work okay with PK3 anyway...?!
            RESET = 0xae,
        }

        /// <summary>
        /// Sixteen bits. The low byte holds power, error and button state; the high byte holds
        /// reset, UART, bus and buffer conditions. Bit 7 has no member.
        /// </summary>
        [Flags]
        public enum PKStatusBits : ushort
        {
            None = 0,
            VDD_GND_ON = 1 << 0,
            VDD_ON = 1 << 1,
            VPP_GND_ON = 1 << 2,
            VPP_ON = 1 << 3,
            VDD_ERROR = 1 << 4,
            VPP_ERROR = 1 << 5,
            BTN_PRESSED = 1 << 6,

            // basically a "tool reset" bit, since its bootloader is able to avoid a hard NVMCON reset on its own
            WAS_RESET = 1 << 8, 

            UART_EN = 1 << 9,
            BUS_ERROR = 1 << 10,
            UPLOAD_FULL = 1 << 11,
            DOWNLOAD_EMPTY = 1 << 12,
            EMPTY_SCRIPT = 1 << 13,
            SCRIPT_BUF_OVERFLOW = 1 << 14,
            /// <summary>
            /// 1 &lt;&lt; 15 is 0x8000, the top ushort bit; any further shift would not fit the
            /// underlying type.
            /// </summary>
            DOWN_BUF_OVERFLOW = 1 << 15,
        }

        // data packets sent back from programmer of to change voltage, etc.
        internal enum PKUSBCmdFlag : byte
        {
            VDD_ON = 0xFF,
            VDD_OFF = 0xFE,
            VDD_GND_ON = 0xFD,
            VDD_GND_OFF = 0xFC,
            VPP_ON = 0xFB,
            VPP_OFF = 0xFA,
            SET_ICSP_SPEED = 0xEA,
            MCLR_GND_ON = 0xF7,
            MCLR_GND_OFF = 0xF6,
            BUSY_LED_ON = 0xF5,
            BUSY_LED_OFF = 0xF4,
            /// <summary>
            /// 0x10 | 0xF0 is 0xF0, because 0x10 already lies inside 0xF0.
            /// </summary>
            UNIT_ID = 0x10 | 0xF0, // UNIT ID
        }

        /// <summary>
        /// These are the reserved areas of the host-side script buffer.
        /// </summary>
        public enum ScriptBufferReservedLocation
        {
            /// <summary>
            /// Values follow declaration order, so inserting a member before ROW_ERASE shifts every
            /// later slot.
            /// </summary>
            PROG_ENTRY = 0,                 //  0
            PROG_EXIT,                      //  1
            RD_DEVID,                       //  2
            PROGMEM_RD,                     //  3
            ERASE_CHIP_PREP,                //  4
            PROGMEM_ADDRSET,                //  5
            PROGMEM_WR_PREP,                //  6
            PROGMEM_WR,                     //  7
            EE_RD_PREP,                     //  8
            EE_RD,                          //  9
            EE_WR_PREP,                     // 10
            EE_WR,                          // 11
            CONFIG_RD_PREP,                 // 12
            CONFIG_RD,                      // 13
            CONFIG_WR_PREP,                 // 14
            CONFIG_WR,                      // 15
            USERID_RD_PREP,                 // 16
            USERID_RD,                      // 17
            USERID_WR_PREP,                 // 18
            USERID_WR,                      // 19
            OSCCAL_RD,                      // 20
            OSCCAL_WR,                      // 21
            ERASE_CHIP,                     // 22
            ERASE_PROGMEM,                  // 23
            ERASE_EE,                       // 24
            //reserved                      // 25
            ROW_ERASE = 26,                 // 26
            TESTMEM_RD,                     // 27
            EEROW_ERASE,                    // 28
        }

        private struct ScriptRedirect
        {            
            internal byte redirectToScriptLocation; // to script area (256th char in each "message")
            internal int deviceFileScriptNumber;             // to device file, offset from 0x5000 because of response bytes ("PEM+-" etc. is 0x5, always), multiply by two, must take two's complement
        };

        public enum TargetPower
        {
            providing_power,
            selfpowered,
            unpowered,
        }

        internal enum ToolBehaviour
        {
            PK2,
            PK3,
        }

        public struct VerificationFailure
        {
            public EOpMemTypes memtype;
            public string detail;
        }
    }
}
