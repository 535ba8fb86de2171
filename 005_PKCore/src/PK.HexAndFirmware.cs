/*
 * Converts the current part's device buffers to and from Intel hex text, flashes PICkit 2 firmware
 * through its USB bootloader, and exposes the part, family, voltage, power and buffer state the
 * rest of PK works with. ExportHexFile and ImportHexFile map program memory, EEPROM, config words
 * and user IDs to hex addresses using the family's hex byte widths, and both rely on
 * ComputeChecksum. Firmware flashing runs as FlashPKFirmware, then DownloadNewFirmwarePK2, which
 * enters the bootloader, erases, writes 32-byte blocks from the hex file, verifies them by reading
 * 16-byte chunks, writes the loaded key, resets and reopens the tool. These steps share the open
 * `tool`, the `usb` read array, `deviceBuffers`, `config` and the current part and family.
 */
namespace PKCore
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using infinity.helpers;
    using infinity.helpers.Logging;
    using static DevFile;
    using System.Runtime.CompilerServices;
	
	public partial class PK {
	    /// <summary>
	    /// Writes one 04 record up front, then the requested memory sections in the order program,
	    /// EEPROM, config words, user IDs, each guarded by its flag, and closes with the 01
	    /// end-of-file record. Each data word is written low byte first, using as many bytes as the
	    /// family's hex width for that memory.
	    /// </summary>
	    public void ExportHexFile(string filePath, EOpMemTypes memtypes) 
	    {
	        var sw = new StreamWriter(filePath);

	        if (CurrentFamily.BlankValue > 0xFFFFFF)
	            throw new ExitException(EExitCode.NotSupported, "PIC32 devices are not supported");
	        // Extended linear address record that sets the upper address half to 0. Its checksum
	        // FA is the two's complement of 02+00+00+04+00+00 = 06.
	        sw.WriteLine(":020000040000FA");
	        // headerAddr holds the upper 16 address bits last written in a 04 record; addr holds
	        // the low 16 bits placed in each data record.
	        int headerAddr = 0;
	        int addr = 0;
		    int progMemSize = ProgramMemory.Length;
	        if (CurrentFamily.BlankValue > 0xFFFFFF)
	            throw new ExitException(EExitCode.NotSupported, "PIC32 devices are not supported");
	        int i = 0;
		    int bytes = CurrentFamily.ProgMemHexBytes;
	        // Words per 16-byte record. For example, 2 hex bytes per word gives 8 words per
	        // record.
	        int wordsPerLine = (16/bytes);
	        //Program memory
	        if (memtypes.HasFlag(EOpMemTypes.Program))
	        {
		        // Being a do-while, this writes at least one record even when program memory is
		        // empty, filled with zero words.
		        do
		        {
		            // Every program record declares 0x10 data bytes at the current low 16-bit
		            // address.
		            string str = string.Format(":10{0:X4}00", addr);
		            for (int j = 0; j < wordsPerLine; j++)
			        {
						// Positions past the end of program memory are padded with zero words so
						// the last record still holds wordsPerLine words.
						string ws = "00000000";
				        if (i + j < ProgramMemory.Length)
					        ws = $"{ProgramMemory[i + j]:X8}";
			            for (int k = 0; k < bytes; k++)
			            {
			                // ws holds 8 hex digits. Substring(6-2k, 2) takes the least
			                // significant byte first, so word 0x00003FFF with 2 bytes becomes
			                // "FF3F".
			                str += ws.Substring(6-2*k, 2);
			            }
			        }
		            // The checksum covers everything written so far on this record.
		            str += string.Format("{0:X2}", ComputeChecksum(str));
		            sw.WriteLine(str);
		            addr += 16;
			        i += wordsPerLine;
			        // When the low address passes 0xFFFF and data remains, a 04 record moves to
			        // the next 64 KB segment. For example, 0xFFF0 + 16 = 0x10000 gives headerAddr
			        // 1 and addr 0, written as ":020000040001F9".
			        if (addr > 0xffff && i < ProgramMemory.Length)
				    {
				        headerAddr += addr >> 16;
				        addr &= 0xffff;
				        string hdr = string.Format(":02000004{0:X4}", headerAddr);
				        hdr += string.Format("{0:X2}", ComputeChecksum(hdr));
				        sw.WriteLine(hdr);
				    } 
				} while (i < progMemSize);
	        }

	        //Boot memory
	        if (CurrentPart.BootFlash > 0 && FamilyIsPIC32)
	            throw new ExitException(EExitCode.NotSupported, "PIC32 devices are not supported");

		    //EEPROM memory
	        if (memtypes.HasFlag(EOpMemTypes.EEPROM))
	        {
		        i = 0;
		        ushort eepromSize = CurrentPart.EEMem;
			    if (eepromSize > 0)
				{
				    uint eeaddr = CurrentPart.EEAddr;
			        // A 04 record is needed only when the EEPROM address has upper bits set; the
			        // data records below carry only the low 16 bits.
			        if ((eeaddr & 0xffff0000) > 0)
				    {
				        string str = string.Format(":02000004{0:X4}", (eeaddr >> 16));
				        str += string.Format("{0:X2}", ComputeChecksum(str));
				        sw.WriteLine(str);
				    }
					addr = (int)eeaddr & 0xffff;
				    int eeSize = CurrentFamily.EEMemHexBytes;
					// wordsPerLine is recomputed for EEPROM width. For example, 1 hex byte per
					// location gives 16 locations per record.
					wordsPerLine = (16 / eeSize);
					do
					{
						string str = string.Format(":10{0:X4}00", addr);
						for (int j = 0; j < wordsPerLine; j++)
						{
							string ws = $"{EEPROMMemory[i + j]:X8}";
						    for (int k = 0; k < eeSize; k++)
						        str += ws.Substring(6 - 2 * k, 2);
						}
						str += string.Format("{0:X2}", ComputeChecksum(str));
						sw.WriteLine(str);
						addr += 16;
						i += wordsPerLine;
					} while (i < EEPROMMemory.Length);
				}
	        }

		    // Config memory
	        if (memtypes.HasFlag(EOpMemTypes.ConfigWords))
	        {
	            // Config words use the program-memory hex width.
	            int bytesPerConfig = bytes;
		        if (CurrentFamily.BlankValue > 0xFFFFFF)
		            throw new ExitException(EExitCode.NotSupported, "PIC32 devices are not supported");
	            int words = CurrentPart.ConfigWords;
	            // When config words sit inside program space they were already written with
	            // program memory, so this section only handles config stored elsewhere.
	            if (words > 0 && !IsConfigInProgramSpace)
	            {
	                uint configAddr = CurrentPart.ConfigAddr;
	                if ((configAddr & 0xffff0000) > 0)
	                {
	                    string str = string.Format(":02000004{0:X4}", (configAddr >> 16));
	                    str += string.Format("{0:X2}", ComputeChecksum(str));
	                    sw.WriteLine(str);
	                }
	                addr = (int) configAddr & 0xffff;
	                i = 0;
	                // Record count is the ceiling of the config bytes over 16. For example, 8
	                // words of 2 bytes (16 bytes) give 1 record, and 9 words (18 bytes) give 2.
	                for (int j = 0; j < (((words*bytesPerConfig) - 1)/16) + 1; j++)
	                {
		                // cnt is the words left, capped at one record's worth. With 9 two-byte
		                // words the records hold 8 and then 1, the last declared as ":02".
		                int cnt = words - i;
		                if (cnt >= 16/bytesPerConfig)
			                cnt = 16/bytesPerConfig;

		                // Unlike the other sections, the length field here is the real byte count,
		                // and addr advances by exactly those bytes.
		                string str = string.Format(":{0:X2}{1:X4}00", cnt*bytesPerConfig, addr);
		                addr += cnt*bytesPerConfig;
		                for (int k = 0; k < cnt; k++)
		                {
			                uint config = ConfigWords[i + k];
			                if (CurrentFamily.BlankValue > 0xFFFFFF)
				                throw new ExitException(EExitCode.NotSupported, "PIC32 devices are not supported");
		                    string w = string.Format("{0:X8}", config);
			                for (int n = 0; n < bytesPerConfig; n++)
			                    str += w.Substring(8 - (n + 1)*2, 2);
		                }
		                str += string.Format("{0:X2}", ComputeChecksum(str));
		                sw.WriteLine(str);
		                i += cnt;
		            }
	            }
	        }

	        // ID memory
	        if (memtypes.HasFlag(EOpMemTypes.UserIDs))
	        {
		        i = 0;
		        int idSize = CurrentPart.UserIDWords;
		        if (idSize > 0)
		        {
		            uint idAddr = CurrentPart.UserIDAddr;
		            if ((idAddr & 0xffff0000) > 0)
		            {
		                string str = string.Format(":02000004{0:X4}", (idAddr >> 16));
		                str += string.Format("{0:X2}", ComputeChecksum(str));
		                sw.WriteLine(str);
		            }
		            addr = (int) idAddr & 0xffff;
		            int increment = CurrentFamily.UserIDHexBytes;
		            wordsPerLine = (16/increment);
		            do
		            {
						string str;
						// Bytes still to write. When fewer than 16 remain, the record length
						// shrinks and wordsPerLine is cut to the remaining IDs, so 4 one-byte IDs
						// produce one ":04" record and the loop ends.
						int size = (idSize - i)*increment;
						if (size < 16)
						{
							str = string.Format(":{0:X2}{1:X4}00", size, addr);
							wordsPerLine = idSize - i;
						}
						else
							str = string.Format(":10{0:X4}00", addr);

						for (int j = 0; j < wordsPerLine; j++)
						{
							string ws = $"{UserIDs[i + j]:X8}";
						    for (int k = 0; k < increment; k++)
						        str += ws.Substring(6 - 2 * k, 2);
						}
						str += string.Format("{0:X2}", ComputeChecksum(str));
						sw.WriteLine(str);
						// addr advances a full 16 bytes per record regardless of the length
						// actually written.
						addr += 16;
						i += wordsPerLine;
					} while (i < UserIDs.Length);
		        }
	        }

	        // Intel hex end-of-file record.
	        sw.WriteLine(":00000001FF");
	        sw.Close();
	    }

	    /// <summary>
	    /// Reads an Intel hex file (record types 00, 01 and 04) into the device buffers of the
	    /// given memory types, at the addresses and byte widths ExportHexFile writes, and marks
	    /// each memory that received data as loaded.
	    /// </summary>
	    public void ImportHexFile(string filePath, EOpMemTypes memtypes)
	    {
	        if (!File.Exists(filePath))
	            throw new ExitException(EExitCode.FileNotFoundError, $"Could not find file \"{filePath}\"");
	        // Buffers for the requested types are initialised before any record is read, so
	        // addresses the file never mentions keep whatever InitBuffers leaves there.
	        InitBuffers(memtypes);
	        var part = CurrentPart;
	        var family = CurrentFamily;
	        int progBytes = family.ProgMemHexBytes;
	        int lineNumber = 0;
	        // Upper 16 address bits from the latest 04 record, already shifted into bits 31..16.
	        uint upperAddr = 0;
	        foreach (string rawLine in File.ReadLines(filePath))
	        {
	            lineNumber++;
	            string line = rawLine.Trim();
	            if (line.Length == 0)
	                continue;
	            byte[] rec;
	            try
	            {
	                // A record needs ':' plus at least 10 hex digits (count, address, type,
	                // checksum), and its total length must be odd. Any failure here or a non-hex
	                // pair in byte.Parse ends up as BadHexFile below.
	                if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
	                    throw new FormatException();
	                rec = Enumerable.Range(0, (line.Length - 1)/2).Select(n => byte.Parse(line.Substring(1 + 2*n, 2), NumberStyles.HexNumber)).ToArray();
	            }
	            catch (FormatException)
	            {
	                throw new ExitException(EExitCode.BadHexFile, $"Line {lineNumber} of \"{filePath}\" is not an Intel hex record");
	            }
	            // The decoded bytes must number count + 5 (count, two address bytes, type,
	            // checksum). For example, ":020000040001F9" decodes to 7 bytes with count 2. The
	            // checksum is recomputed over the text without its last two digits.
	            if (rec.Length != rec[0] + 5 || ComputeChecksum(line.Substring(0, line.Length - 2)) != rec[rec.Length - 1])
	                throw new ExitException(EExitCode.BadHexFile, $"Line {lineNumber} of \"{filePath}\" has a bad length or checksum");
	            // The record address is big-endian in the file.
	            uint recordAddr = (uint)(rec[1] << 8 | rec[2]);
	            switch (rec[3])
	            {
	                case 0x01:
	                    // End-of-file record: later lines are never read.
	                    return;
	                case 0x04:
	                    // Extended linear address: the two data bytes become the upper address
	                    // half.
	                    upperAddr = (uint)(rec[4] << 24 | rec[5] << 16);
	                    continue;
	                case 0x00:
	                    break;
	                default:
	                    // Other record types are ignored.
	                    continue;
	            }
	            for (int k = 0; k < rec[0]; k++)
	            {
	                uint address = upperAddr + recordAddr + (uint)k;
	                byte b = rec[4 + k];
	                // Word index and byte lane come from the program hex width. For example, with
	                // 2 bytes, address 0x0101 gives index 0x80 and lane 1.
	                uint progIndex = address/(uint)progBytes;
	                // Address ranges are tested in the order program, EEPROM, config, user IDs; a
	                // byte goes to the first range that holds it and is dropped if none does.
	                if (progIndex < part.ProgramMem)
	                {
	                    // Config words kept in program memory load with ConfigWords as well.
	                    bool isConfig = IsConfigInProgramSpace && progIndex >= ConfigLocation && progIndex < ConfigLocation + part.ConfigWords;
	                    // Config words inside program space are stored in the program buffer
	                    // either way; the type only decides which flag must be requested and which
	                    // memory is marked loaded.
	                    EOpMemTypes type = isConfig && memtypes.HasFlag(EOpMemTypes.ConfigWords) ? EOpMemTypes.ConfigWords : EOpMemTypes.Program;
	                    if (memtypes.HasFlag(type))
	                        ImportHexByte(deviceBuffers.ProgramMemory, progIndex, address%(uint)progBytes, b, type);
	                }
	                else if (part.EEMem > 0 && address >= part.EEAddr && address < part.EEAddr + part.EEMem*family.EEMemHexBytes)
	                {
	                    if (memtypes.HasFlag(EOpMemTypes.EEPROM))
	                        ImportHexByte(deviceBuffers.EEPromMemory, (address - part.EEAddr)/family.EEMemHexBytes, (address - part.EEAddr)%family.EEMemHexBytes, b, EOpMemTypes.EEPROM);
	                }
	                else if (part.ConfigWords > 0 && !IsConfigInProgramSpace && address >= part.ConfigAddr && address < part.ConfigAddr + part.ConfigWords*progBytes)
	                {
	                    if (memtypes.HasFlag(EOpMemTypes.ConfigWords))
	                        ImportHexByte(deviceBuffers.ConfigWords, (address - part.ConfigAddr)/(uint)progBytes, (address - part.ConfigAddr)%(uint)progBytes, b, EOpMemTypes.ConfigWords);
	                }
	                else if (part.UserIDWords > 0 && address >= part.UserIDAddr && address < part.UserIDAddr + part.UserIDWords*family.UserIDHexBytes)
	                {
	                    if (memtypes.HasFlag(EOpMemTypes.UserIDs))
	                        ImportHexByte(deviceBuffers.UserIDs, (address - part.UserIDAddr)/family.UserIDHexBytes, (address - part.UserIDAddr)%family.UserIDHexBytes, b, EOpMemTypes.UserIDs);
	                }
	            }
	        }
	    }

	    /// <summary>
	    /// Puts byte b at position pos (low byte first) of word index of buffer, masked to the
	    /// family's word width, and marks the memory loaded.
	    /// </summary>
	    void ImportHexByte(uint[] buffer, uint index, uint pos, byte b, EOpMemTypes type)
	    {
	        // Clears the target byte lane and ORs in b. For example, word 0x3FFF, lane 1, b = 0x12
	        // gives 0x12FF.
	        uint word = (buffer[index] & ~(0xFFu << (int)(8*pos))) | ((uint)b << (int)(8*pos));
	        // Only program words are masked to the family's blank value, which drops bits the
	        // family's word cannot hold.
	        buffer[index] = type == EOpMemTypes.Program ? word & CurrentFamily.BlankValue : word;
	        deviceBuffers.MarkLoaded(type);
	    }

	    /// <summary>
	    /// Returns the two's complement of the sum of the record's byte count, address, type and
	    /// data bytes, read from hex text that may omit the checksum digits. For example,
	    /// ":020000040000" sums to 6 and yields 0xFA.
	    /// </summary>
	    byte ComputeChecksum(string fileLine)
	    {
	        int byteCount = Int32.Parse(fileLine.Substring(1, 2), NumberStyles.HexNumber);
	        // The text must hold ':' plus 8 header digits plus the data digits; shorter text
	        // returns 0 instead of reading past the end.
	        if (fileLine.Length >= 9 + (2*byteCount))
	        {
	            int sum = byteCount;
	            // Starting at character 3, the loop reads 3 + byteCount pairs: address high,
	            // address low, type, then the data. The count itself was added at the start.
	            for (int i = 0; i < (3 + byteCount); i++)
	            {
	                sum += Int32.Parse(fileLine.Substring(3 + (2*i), 2), NumberStyles.HexNumber);
	            }
	            sum = 0 - sum;
	            // Taking only the low byte of the negated sum gives the Intel hex checksum.
	            return (byte) (sum & 0xff);
	        }
	        return 0;
	    }
	    
	    /// <summary>
	    /// Builds per-operation progress closures that count calls and report only when the
	    /// percentage has moved enough.
	    /// </summary>
	    static class ProgressReporter
		{
			  /// <summary>
			  /// Shared by every reporter, so a change affects closures already created.
			  /// </summary>
			  public static byte PercentResolution = 10;
			  public static Action Create (ProgressCallback callback, int startindex, int maxindex)
			  {
				  // Starting at 255 makes the first call always report, since any percentage is
				  // below it.
				  var lastpercent = (byte)255;
				  var currentindex = startindex;
				  maxindex = Math.Max(maxindex, 1); // Avoid divide-by-zero.
				  return () => {
					  // Each call advances the index before computing the percentage, so the first
					  // call reports progress for startindex + 1.
					  var percentIncludingCurrentIndex = ((++currentindex) * 100) / maxindex;
					  // Reports when the percentage falls below the last reported value or has
					  // grown by at least PercentResolution. For example, with maxindex 50 and
					  // resolution 10, reports happen at 2%, then at 12% (index 6), and so on.
					  if (percentIncludingCurrentIndex < lastpercent || percentIncludingCurrentIndex - lastpercent >= PK.ProgressReporter.PercentResolution)
					  {
						  // lastpercent is a byte, so it is clamped to 100 before the cast.
						  lastpercent = (byte)Math.Min(((currentindex) * 100) / maxindex, 100); // Clamp to 100 percent.
						  if (callback != null)
							  callback((byte)((currentindex) * 100 / maxindex), currentindex, maxindex);
					  }
				  };
			  }
		  }
	    
	    /// <summary>
	    /// Reporter counting from 0 that raises Feedback with a null sender and the percent, index
	    /// and maximum.
	    /// </summary>
	    Action CreateProgressReporter (int maxindex)
	    {
		    return ProgressReporter.Create((p, c, m) => {
				if (Feedback != null)
					Feedback(null, new ProgressEventArgs(p, c, m));
			}, 0, maxindex);
		   }
	    
	    /// <summary>
	    /// Flashes the firmware of a tool of the given version. Tools with PICkit 2 behaviour go
	    /// through the PICkit 2 bootloader flasher; no other tool type has flashing code.
	    /// </summary>
	    public void FlashPKFirmware(PICkitVersions version)
	    {
	        // A version without a PK2 behaviour attribute, or whose GetAttr result is null, also
	        // takes the not-implemented path.
	        if (version.GetAttr<ToolBehaviourAttribute>()?.behaviour != ToolBehaviour.PK2)
	            throw new ExitException(EExitCode.NotImplemented, $"Flashing the firmware of a {version.GetDescription()} is not implemented");
	        DownloadNewFirmwarePK2();
	    }

	    public void DownloadNewFirmwarePK2()
	    {
	        // The tool already open is the one flashed; otherwise the first PICkit 2.
	        if (tool?.version != PICkitVersions.PK2)
	            OpenTool(PICkitVersions.PK2);
	        if (tool.status == PICkitStatus.notFound)
	        {
		        throw new ExitException(EExitCode.ToolNotFound, "No PICkit 2 found");
	        }
	        // The fresh status decides which descriptor to reopen with after the reset, and
	        // whether to abort.
	        tool.status = CheckFirmware();
		    // If the tool is already in bootloader it is reopened later through the bootloader
		    // descriptor; otherwise through descriptor type 0.
		    PKToolDescriptor requested_descriptor = tool.descriptor(tool.status == PICkitStatus.bootloader ? EToolDescriptorType.bootloader : 0);
		    if ((tool.status.EqualsAny(PICkitStatus.notFound, PICkitStatus.firmwareInvalid, PICkitStatus.readwriteError)))
	        {
	            throw new ExitException(EExitCode.FirmwareError, "PICkit 2 not found or communication error. Check USB connections and retry.");
	        }
		    Log.ImportantLn("Downloading PICkit 2 Operating System");
		    PK2_ReadHexAndDownload(FWFileNamePK2);
		    Log.ImportantLn("Verifying PICkit 2 Operating System");
		    // Verification reads the same firmware file back from flash. A mismatch stops the
		    // method before the loaded key is written.
		    if (!PK2_ReadHexAndVerify(FWFileNamePK2))
		        throw new ExitException(EExitCode.FirmwareError, "PICkit 2 Operating System verification failed");
		    PK2_BL_WriteFWLoadedKey();
		    PK2_BL_Reset();
		    // Gives the tool time to restart after the reset before it is reopened.
		    Thread.Sleep(1000);
		    OpenTool(requested_descriptor);
	        if (tool.status == PICkitStatus.notFound)
	        {
		        throw new ExitException(EExitCode.FirmwareError, "Failed to detect a working PK2");
	        }
		    tool.status = CheckFirmware();
		}

	    /**
		 * Reads a HEX file, converts it to binary and writes it to the buffer.
		 * @param fileName the location of the binary file
		 */
		public void PK2_ReadHexAndDownload(string fileName)
		{
			TextReader input = null;
			try
			{
				input = new FileInfo(fileName).OpenText();
				// 3 address bytes (low byte first, then a zero byte) followed by 32 data bytes,
				// i.e. two 16-byte hex records.
				byte[] buffer = new byte[35];

				uint line = 0;
				string input_line;
				input_line = input.ReadLine();
				// The bootloader is entered only if the file has at least one line, but the flash
				// is erased in either case.
				if (input_line != null)
					PK2_EnterBootloader();

				PK2_BL_EraseFlash();

				// True while the buffer already holds the first half of a 32-byte block and
				// expects the second half (an address with bit 4 set).
				bool first_buffer_write = false;

				while (input_line != null)
				{
					DebugLogger.Instance.LogLn(EDebugLogLevel.PK2FlashBootloader_Write, string.Format("Line #{0}   {1}", line++, input_line));
					if ((input_line[0] == ':' && input_line.Length >= 11))
					{
						int byteCount = Int32.Parse(input_line.Substring(1, 2), NumberStyles.HexNumber);
						int fileAddress = Int32.Parse(input_line.Substring(3, 4), NumberStyles.HexNumber);
						int recordType = Int32.Parse(input_line.Substring(7, 2), NumberStyles.HexNumber);
						DebugLogger.Instance.LogLn(EDebugLogLevel.PK2FlashBootloader_Write, "  byteCount = {0}, fileAddress = {1}, recordType = {2}", byteCount, fileAddress, recordType);
						                                                                            
						// If setup for a cross-boundary write, write to the device.                
						if (first_buffer_write && (fileAddress & 0x0010) == 0)
						{
							DebugLogger.Instance.LogLn(EDebugLogLevel.PK2FlashBootloader_Write, "  (New 32-byte boundary)");
							PK2_BL_WriteFlash(buffer);
							for (int i = 0; i < buffer.Length; i++)
							{
								buffer[i] = 0xFF;
							}
						}
						// Set from this record's address before its data is placed, so it selects
						// the buffer half below.
						first_buffer_write = (fileAddress & 0x0010) == 0x0010;

						// Does the line contain program memory data?
						if (recordType == 0x00 && fileAddress >= 0x2000 && fileAddress < 0x7FE0)
						{
							if (!first_buffer_write)
							{
								// A first-half record writes the 32-byte aligned block address
								// into the header, low byte first.
								int pageOffset = fileAddress & 0xFFE0;
								buffer[0] = (byte)(pageOffset & 0xff);
								buffer[1] = (byte)((pageOffset >> 8) & 0xff);
								buffer[2] = 0x00;
							}
							// Lines too short for their declared data add no bytes.
							if (input_line.Length >= 11 + (2 * byteCount))
							{
								int lineOffset = fileAddress & 0xF;
								int lineEnd = lineOffset + byteCount;
								// First-half bytes go to buffer positions 3–18, second-half bytes
								// to 19–34, each shifted by the address's low 4 bits.
								int bufferOffset = first_buffer_write ? 19 : 3;
								for (int i = 0; i < 16; i++)
								{
									if (i >= lineOffset && i < lineEnd)
									{
										uint b = UInt32.Parse(input_line.Substring(9 + (2 * (i - lineOffset)), 2), NumberStyles.HexNumber);
										buffer[bufferOffset + i] = (byte)b;
									}
								}
							}
						}

						if (recordType == 0x01)
						{
							break;
						}
					}
					DebugLogger.Instance.LogLn(EDebugLogLevel.PK2FlashBootloader_Write, "");
					input_line = input.ReadLine();
				}

				// Copy buffer to PK2
				PK2_BL_WriteFlash(buffer);

			}
			finally
			{
				if (input != null) input.Close();
			}

			DebugLogger.Instance.LogLn(EDebugLogLevel.PK2FlashBootloader_Write, "Done");
		}

	    /// <summary>
		/// Reads a HEX file, converts it to binary and verifies with the data in the microcontroller.
		/// </summary>
		/// <param name="fileName">The binary file to verify</param>
		/// <returns>True if the verification suceeds</returns>
		public bool PK2_ReadHexAndVerify(string fileName)
		{
			TextReader input = null;
			try
			{
				input = new FileInfo(fileName).OpenText();
				string input_line = input.ReadLine();

				// -1 matches no real address, so the first data record always triggers a read.
				int last_address = -1;
				uint line = 0;
				while (input_line != null)
				{
					DebugLogger.Instance.LogLn(EDebugLogLevel.PK2FlashBootloader_Read, string.Format("Line #{0}   {1}", line++, input_line));
					if (input_line[0] == ':' && input_line.Length >= 11)
					{
						int byteCount = Int32.Parse(input_line.Substring(1, 2), NumberStyles.HexNumber);
						int fileAddress = Int32.Parse(input_line.Substring(3, 4), NumberStyles.HexNumber);
						int recordType = Int32.Parse(input_line.Substring(7, 2), NumberStyles.HexNumber);
						DebugLogger.Instance.LogLn(EDebugLogLevel.PK2FlashBootloader_Read, "  byteCount = {0}, fileAddress = {1}, recordType = {2}", byteCount, fileAddress, recordType);

						// Does the line contain program memory data?
						if (recordType == 0x00 && fileAddress >= 0x2000 && fileAddress < 0x7FE0)
						{
							int lineOffset = fileAddress & 0xF;
							// Reads are 16-byte aligned, and a new read is issued only when the
							// aligned address changes.
							int pageAddress = fileAddress & 0xFFF0;
							if (last_address != pageAddress)
							{
								PK2_BL_ReadFlash16(pageAddress);
							}
							if (input_line.Length >= 11 + 2*byteCount)
							{
								for (int i = 0; i < byteCount; i++)
								{
									uint b = UInt32.Parse(input_line.Substring(9 + (2*i), 2), NumberStyles.HexNumber);
									// Data from the 16-byte read is compared starting at index 6
									// of the USB read array; the first differing byte returns
									// false.
									if (usb.USB_read_array[6 + lineOffset + i] != (byte)(b & 0xff))
										return false;
								}
							}
							last_address = pageAddress;
						}

						if (recordType == 0x01)
							break;
					}
					DebugLogger.Instance.LogLn(EDebugLogLevel.PK2FlashBootloader_Read, "");
					input_line = input.ReadLine();
				}
				// Reaching the end-of-file record or the end of the file without a mismatch counts
				// as verified.
				return true;
			}
			catch
			{
				// Any exception, including a missing file or bad hex digits, is reported as a
				// failed verification.
				return false;
			}
			finally
			{
				if (input != null) input.Close();
			}
		}

	    /// <summary>
		/// Puts the PK2 unit in bootloader mode.
		/// </summary>
		public void PK2_EnterBootloader()
		{
			USBDebugLogger.SetOperationHint($"{nameof(PK2_EnterBootloader)}");
			var buffer = new byte[] {0x42};
			usb.WriteUSB(tool, buffer);
			// Waits for the tool to re-enumerate after the command.
			Thread.Sleep(1000);
			// Up to 5 passes. Each pass opens PICkit 2 devices at index 0, 1, … until one is
			// invalid, and returns as soon as any reports bootloader status.
			for (int j = 0; j < 5; j++)
			{
				ushort index = 0;
				while (true)
				{
					OpenTool(null, PICkitVersions.PK2, index);
					if (!tool.IsValid)
						break;
					var status = CheckFirmware();
					if (status == PICkitStatus.bootloader)
						return;
					Thread.Sleep(500);
					index++;
				}
			}
			throw new ExitException(EExitCode.FirmwareError, "Failed to put PK2 in bootloader mode (timeout)");
		}

		/// <summary>
		/// Erases the program memory of a PK2.
		/// </summary>
		public void PK2_BL_EraseFlash()
		{
			// The same command is sent twice; the second copy differs only in byte 3, marked below
			// as SECURE.
			var buffer = new byte[] {0x03, 0xC0, 0x00, 0x20, 0x00}; // last byte ignored
			USBDebugLogger.SetOperationHint($"{nameof(PK2_BL_EraseFlash)}");
			usb.WriteUSB(tool, buffer);
			buffer[3] = 0x50; // SECURE Command
			USBDebugLogger.SetOperationHint($"{nameof(PK2_BL_EraseFlash)}");
			usb.WriteUSB(tool, buffer);
		}

		/// <summary>
		/// Writes programming data (program memory) to the PK2.
		/// </summary>
		/// <param name="payload">Contains the target address and 32 bytes of programming data</param>
		public void PK2_BL_WriteFlash(byte[] payload)
		{
			DebugLogger.Instance.LogLn(EDebugLogLevel.PK2FlashBootloader_Write, "  PAYLOAD = {0}", payload.Join(", "));
			// The two command bytes are followed by the first 35 payload bytes, so the payload
			// must be at least 35 bytes long.
			var buffer = new byte[2 + 35];
			buffer[0] = 0x02; // WRITE_FLASH
			buffer[1] = 0x20; // CMD_END_FLASH_WRITE
			for (int i = 0; i < 35; i++)
			{
				buffer[2 + i] = payload[i];
			}
			USBDebugLogger.SetOperationHint($"{nameof(PK2_BL_WriteFlash)}");
			usb.WriteUSB(tool, buffer);
		}
		
		/// <summary>
		/// Set the NVM to indicate that the firmware is loaded
		/// </summary>
		public void PK2_BL_WriteFWLoadedKey()
		{
			var buffer = new byte[3 + 32];
			// The header bytes form address 0x7FE0, low byte first. That is the address just above
			// the range PK2_ReadHexAndDownload and PK2_ReadHexAndVerify handle, so this block is
			// written only here.
			buffer[0] = 0xE0;
			buffer[1] = 0x7F;
			buffer[2] = 0x00;
			for (int i = 3; i < buffer.Length; i++)
				buffer[i] = 0xFF;
			// The block stays 0xFF except for its last two bytes, which are set to 0x55.
			buffer[buffer.Length - 2] = 0x55;
			buffer[buffer.Length - 1] = 0x55;
			PK2_BL_WriteFlash(buffer);
		}

		/// <summary>
		/// Read program memory from the PK2 unit
		/// </summary>
		/// <param name="address">Address to read from</param>
		public void PK2_BL_ReadFlash16(int address)
		{
			var buffer = new byte[5];
			buffer[0] = 0x01; // READ_FLASH
			buffer[1] = 0x10; // CMD_READ_FLASH_16
			// The address is sent low byte first. The reply lands in usb.USB_read_array, which
			// PK2_ReadHexAndVerify reads from index 6.
			buffer[2] = (byte)(address & 0xff);
			buffer[3] = (byte)((address >> 8) & 0xff);
			buffer[4] = 0x00;
			USBDebugLogger.SetOperationHint($"{nameof(PK2_BL_ReadFlash16)}");
			usb.WriteUSB(tool, buffer);
			USBDebugLogger.SetOperationHint($"{nameof(PK2_BL_ReadFlash16)}");
			usb.ReadUSB(tool);
			DebugLogger.Instance.LogLn(EDebugLogLevel.PK2FlashBootloader_Read, "  PAYLOAD = {0}", usb.USB_read_array.Join(", "));
		}

		/// <summary>
		/// Resets the tool.
		/// </summary>
		public void PK2_BL_Reset()
		{
			USBDebugLogger.SetOperationHint($"{nameof(PK2_BL_Reset)}");
			usb.WriteUSB(tool, new byte[] {0xFF});
		}

		

		/////////////////////////////////////////////////////////////////////////


		/// <summary>
		/// Refreshes config.vdd from the tool; the erase paths compare it with VddErase.
		/// </summary>
		void CheckEraseVoltage() => ReadPICkitVoltages();

		/// <summary>
		/// Blank device buffers after an erase.
		/// </summary>
		void ResetBuffers() => InitBuffers(null);

		/// <summary>
		/// Writes the program-memory blocks from the one holding the config words to the end of
		/// program memory, so config words that live there reach the chip.
		/// </summary>
		void WriteConfigInsideProgramMem()
		{
			int blockWords = CurrentPart.ProgMemWrWords;
			// Rounds the config location down to a write-block boundary. For example, location 100
			// with 32-word blocks starts at word 96.
			int start = ConfigLocation/blockWords*blockWords;
			uint[] tail = deviceBuffers.ProgramMemory.Skip(start).ToArray();
			// Turbo addresses chunks from the start of program memory, so it is off for this tail.
			bool turbo = AllowTurboProgramming;
			AllowTurboProgramming = false;
			try
			{
				WithProgEntryAndExitScript(() =>
				{
					// When ProgMemShift is 0 the start word is doubled, so word 96 is sent as
					// address 192; otherwise the word index is sent unchanged.
					DownloadAddress3((uint)(CurrentFamily.ProgMemShift == 0 ? start*2 : start));
					RunScript(ScriptBufferReservedLocation.PROGMEM_WR_PREP);
					// The number of blocks written is the tail length divided by the block size.
					MultiChunkWrite(tail, ScriptBufferReservedLocation.PROGMEM_WR, tail.Length/blockWords, blockWords,
						CurrentFamily.BytesPerLocation, 1, DOWNLOAD_BUFFER_SIZE);
				});
			}
			finally
			{
				// Restored in finally so an exception during the write cannot leave turbo
				// disabled.
				AllowTurboProgramming = turbo;
			}
		}

		/// <summary>
		/// Calculate the appropriate erase mode (bulk erase concept).
		/// </summary>
		/// <param name="memtypes">Memory types</param>
		/// <returns>The appropriate Erase mode</returns>
		EEraseMode CalcAppropriateEraseMode(EOpMemTypes memtypes)
		{
			// Memories already erased, and the HEF/SAF area, are removed from the request first;
			// if nothing is left, no erase is needed.
			CheckEraseVoltage();
			/* first we check if the erased flag has already been set for those
			 * memories that should be erased */
			if (memtypes.ExceptFlags(erasedMemories | EOpMemTypes.HEFSAFArea) == 0)
				return EEraseMode.None;	/* no further erase required */
			if (memtypes.HasFlag(EOpMemTypes.Program))
			{
				// A full bulk erase is chosen when EEPROM is also requested or the part has none.
				// It becomes LowVoltage only when both the debug row erase script and its size are
				// positive.
				if (memtypes.HasFlag(EOpMemTypes.EEPROM) || CurrentPart.EEMem == 0)
				{
					// in this case we can just perform a bulk erase
					if (CurrentPart.DebugRowEraseScript <= 0 || CurrentPart.DebugRowEraseSize <= 0)
						return EEraseMode.BulkAll;
					return EEraseMode.LowVoltage;
				}
				//we can only do a bulk erase for prog, config and ID ourselves.
			}
			// Reached when program memory is requested but EEPROM must survive; the part's
			// program-memory erase script is used.
			if (memtypes.HasFlag(EOpMemTypes.Program) && CurrentPart.ProgMemEraseScript != 0)
			{
				// program erase script 
				if (CurrentPart.DebugRowEraseScript <= 0 || CurrentPart.DebugRowEraseSize <= 0)
					return EEraseMode.BulkProgMemAndConfig;
				return EEraseMode.LowVoltage;
			}

			if (memtypes.HasFlag(EOpMemTypes.EEPROM) && CurrentPart.EEMemEraseScript != 0)
			{
				// EEPROM erase script
				return EEraseMode.EraseEE;
			}

			// Reached only for requests without program memory or EEPROM, such as config words or
			// IDs alone, on parts that have EEPROM and a program erase script.
			if (memtypes.LacksFlag(EOpMemTypes.EEPROM) && CurrentPart.EEMem != 0
				&& CurrentPart.ProgMemEraseScript > 0)
			{
				// if only program memory is to be erased but EEPROM present we have to use 
				// low voltage ICSP bulk erase program memory script or bulk erase program memory/Config script
				return EEraseMode.BulkProgMemAndConfig |
					((CurrentPart.DebugRowEraseScript > 0 && CurrentPart.DebugRowEraseSize > 0
						? EEraseMode.LowVoltage
						: 0));
			}
			return EEraseMode.None;
		}//end CalcAppropriateEraseMode

		public bool ApplyVppFirst {
			get { return config.applyVppFirst; }
			// Every set changes scriptBufferChecksum by inverting it, even when the value stays
			// the same.
			set { config.applyVppFirst = value; scriptBufferChecksum = ~scriptBufferChecksum; }
		}

		public DevicePartParams CurrentPart {
			get {
				if (currentpart == null)
					throw new ExitException(EExitCode.PartNotFound, "No current part");
			    // currentpart is nullable; the null case has already thrown, so this returns the
			    // stored value.
			    return currentpart.GetValueOrDefault();
		    }
			set { currentpart = value; } // Hack, as this should not be publicly assignable but is in PKFuncs for some reason.
		}
		/// <summary>
		/// A part counts as found only when it has a nonzero device ID.
		/// </summary>
		public bool PartFound => (currentpart?.DeviceID ?? 0) != 0;
		public DeviceFamilyParams CurrentFamily {
			get {
				if (currentfamily == null)
					throw new ExitException(EExitCode.PartNotFound, "No current family");
			    return currentfamily.GetValueOrDefault();
			}
		}
		/// <summary>
		/// Family kinds are detected from name prefixes; KEELOQ matches anywhere in the name.
		/// </summary>
		internal bool FamilyIsEEPROM => CurrentFamily.FamilyName.StartsWith("EEPROM");
		internal bool FamilyIsPIC32 => CurrentFamily.FamilyName.StartsWith("PIC32");
		internal bool FamilyIsMCP => CurrentFamily.FamilyName.StartsWith("MCP");
		internal bool FamilyIsKeeloq => CurrentFamily.FamilyName.Contains("KEELOQ");
		public bool IsStoredOSCCALValid {
			get {
				// The stored OSCCAL is valid only when its upper byte is nonzero and matches
				// ConfigMasks[7]. For example, 0x3424 compares 0x3400.
				uint cal = deviceBuffers.OSCCAL & 0xff00;
				return cal != 0 && cal == CurrentPart.ConfigMasks[7];
			}
		}

		public bool IsInputOSCCALValid(uint osccal)
			=> (osccal & 0xff00) == CurrentPart.ConfigMasks[7];

		public static readonly EOpMemTypes AllOpMemTypes = EOpMemTypes.Program | EOpMemTypes.EEPROM | EOpMemTypes.ConfigWords | EOpMemTypes.UserIDs;

		public uint[] ConfigWords {
			get => deviceBuffers.ConfigWords;
			set { deviceBuffers.SetConfigWords(value); }
		}
		public uint[] ProgramMemory => deviceBuffers.ProgramMemory;
		public uint[] EEPROMMemory => deviceBuffers.EEPromMemory;
		public uint[] UserIDs {
			get => deviceBuffers.UserIDs;
			set { deviceBuffers.SetUserIDs(value); }
		}
		/// <summary>
		/// Tiers by blank value: up to 0xFF gives 2, up to 0xFFF gives 3, up to 0xFFFF gives 4,
		/// otherwise 6. For example, a 0x3FFF blank gives 4.
		/// </summary>
		public int ProgMemDataGroupSize => CurrentFamily.BlankValue <= 255 ? 2 : CurrentFamily.BlankValue <= 4095 ? 3 : CurrentFamily.BlankValue <= UInt16.MaxValue ? 4 : 6;
		/// <summary>
		/// A blank value of exactly 4095 gives (3, 2); otherwise the EEPROM address increment
		/// chooses (2, 1) or (4, 2).
		/// </summary>
		public (int eepromdata, int eepromaddr) EEPROMDataGroupSizes
			=> CurrentFamily.BlankValue == 4095 ? (3, 2)
				: CurrentFamily.EEMemAddressIncrement <= 1 ? (2, 1)
				: (4, 2);
		
		void EraseConfigMemory()
		{
			// Parts with a write-prep script get the user ID address loaded and the prep script
			// run once before the config erase script.
			if (CurrentPart.ProgMemWrPrepScript != 0)
			{
				DownloadAddress3(CurrentPart.UserIDAddr);
				RunScript(ScriptBufferReservedLocation.PROGMEM_WR_PREP, 1);
			}
			ExecuteScript(CurrentPart.ConfigMemEraseScript, true);
		}

		internal static readonly decimal VddThresholdForSelfPoweredTarget = 2.3m;
		public class PICkitUSBDevIDAttribute : Attribute
		{
			public readonly ushort vendorID;
			public readonly ushort productID;
			public readonly string vendorString;
			public readonly string productString;
			/// <summary>
			/// The manufacturer string is stored in vendorString.
			/// </summary>
			public PICkitUSBDevIDAttribute(ushort vendorID, ushort productID, string manufacturerString, string productString)
			{
				this.vendorID = vendorID;
				this.productID = productID;
				vendorString = manufacturerString;
				this.productString = productString;
			}
		}
		internal class ToolBehaviourAttribute: Attribute
		{
			public readonly ToolBehaviour behaviour;
			public ToolBehaviourAttribute(ToolBehaviour behaviour)
			{
				this.behaviour = behaviour;
			}
		}
		internal class CmdlineFlagAttribute: Attribute
		{
			public readonly string flag;
			public CmdlineFlagAttribute (string flag)
			{
				this.flag = flag;
			}
		}

		public virtual decimal CorrectVddVoltage
		{
			get {
				// Precedence is the user override, then the part's maximum VDD, then 5 V when no
				// part is selected. Only a selected part can reject the value.
				var vdd = config.vddoverride ?? (currentpart?.VddMax ?? 5m);
				if (currentpart is DevicePartParams part && vdd > part.VddMax)
					throw new ExitException(EExitCode.ArgumentError, $"Selected voltage ({vdd:0.0#}V) is higher than the maximum supported voltage ({CurrentPart.VddMax:0.0#}V) of this part.");
				return vdd;
			}
		}

		public decimal CorrectVppVoltage
		{
			get {
				// Fixed family Vpp is used unless the family has none below 1 V or LVP applies
				// with an LVP script.
				if (CurrentFamily.Vpp < 1 || (lvpEnabled && CurrentPart.LVPScript > 0))
				{
					if (lvpEnabled && CurrentPart.LVPScript > 0) {
						var sc = DevFile.Scripts[CurrentPart.LVPScript - 1].ScriptName;
						// For an LVP script whose name ends in "HV", the script's second byte is
						// read as tenths of a volt, so 90 gives 9.0 V.
						if (sc.Substring(sc.Length - 2) == "HV")
							return DevFile.Scripts[CurrentPart.LVPScript - 1].Script[1] / 10m;
                    }
					return vddLastSet; // rely on internal Vpp regulation...not ideal, some V-diff between output and input
				}
			   return CurrentFamily.Vpp; // use fixed-Vpp whenever possible
			}
		}
		/// <summary>
		/// Keeps the text after the last '*', so "A*B" gives "B"; a name without '*' is returned
		/// whole.
		/// </summary>
		public string CurrentPartName => (CurrentPart.PartName.Split("*")).Last();
		
		public uint? CurrentPartDevID => (CurrentPart.DeviceID);
		public uint? CurrentPartRev => lastDeviceRev;

		public static decimal MinVDD =>	2.5m;

		public PartFoundStatus PartFoundStatus => partFoundStatus;

		public uint OSCCAL_Override {
			set { deviceBuffers.OSCCAL = value; }
		}

		public bool IsVDDGood
		{
			get {
				// Each read queries the tool for fresh voltages before comparing with 2.3 V.
				ReadPICkitVoltages();
				return config.vdd > 2.3m;
			}
		}

		public decimal LastDetectedVDD => config.vdd;

		public EOpMemTypes? MemoriesLoaded => deviceBuffers.MemoriesLoaded;

		public bool MemoryLoaded(EOpMemTypes type)
		{
			return deviceBuffers.MemoryLoaded(type);
		}
		public EOpMemTypes? ErasedMemories => erasedMemories;
		/// <summary>
		/// Power may be supplied only when allowed in config and the target is not self-powered.
		/// </summary>
		public bool MayProvidePower => config.allowpower && !(TargetPowerState == TargetPower.selfpowered);
		public bool IsProvidingPower => TargetPowerState == TargetPower.providing_power;

		public TargetPower TargetPowerState
		{
			get {
				// Power status is probed on first use; if it is still null afterwards, this is
				// treated as an internal error.
				if (config.powerStatus == null)
					CheckTargetPower();
				if (config.powerStatus == null)
					throw new ExitException(EExitCode.InternalError, "powerStatus is null");
				return config.powerStatus.calc();
			}
		}

		/// <summary>
		/// Config address converted to a program word index. For example, 0x400E with 2 hex bytes
		/// per word gives 0x2007.
		/// </summary>
		int ConfigLocation => (int)CurrentPart.ConfigAddr / CurrentFamily.ProgMemHexBytes;
		/// <summary>
		/// Config counts as in program space when that index falls inside program memory and the
		/// part has config words.
		/// </summary>
		public bool IsConfigInProgramSpace => (ConfigLocation < CurrentPart.ProgramMem && CurrentPart.ConfigWords > 0);

		internal class PowerStatus
		{
			public bool providingPower, selfPowered;
			public TargetPower calc ()
			{
				// Providing power takes precedence over self-powered when both flags are set.
				if (providingPower)
					return TargetPower.providing_power;
				if (selfPowered)
					return TargetPower.selfpowered;
				return TargetPower.unpowered;
			}
		}

		public struct Config
		{
			public decimal vdd;
			public decimal vpp;
			public decimal? vddoverride;
			internal PowerStatus powerStatus;
			internal bool
				enableCodeProtect,
				enableDataProtect;
			public bool allowpower;
			internal byte
				mclr_stack_count, // To handle the case where the manipulation of MCLR occurred from within one ExecuteScript call and needs to be counteracted from within a later ExecuteScript call.
				pwr_stack_count; // To handle the case where the manipulation of PWR occurred from within one ExecuteScript call and needs to be counteracted from within a later ExecuteScript call.
			internal EEPROMChipSelects
				eeprom_chip_selects;
			internal bool applyVppFirst;

			/// <summary>
			/// Resets only chip selects and the protect flags; voltages, power status and the stack
			/// counters are left as they are.
			/// </summary>
			public void Init ()
			{
				eeprom_chip_selects = EEPROMChipSelects.A0;
				enableCodeProtect = false;
				enableDataProtect = false;
			}
		}

		public class ReadingEventArgs: EventArgs
		{
			public EOpMemTypes memtype;
		}
		
		public class WritingEventArgs: EventArgs
		{
			public EOpMemTypes memtype;
		}

		public class VerifyingEventArgs: EventArgs
		{
			public EOpMemTypes memtype;
			public EVerifyFlags flags;
		}

		/// <summary>
		/// Progress data raised through Feedback: percent done, the current index and the maximum
		/// index from the progress closure.
		/// </summary>
		public class ProgressEventArgs: EventArgs
		{
			public byte percent;
			public int currentindex, maxindex;
			public ProgressEventArgs(byte percent, int currentindex, int maxindex)
			{
				this.percent = percent;
				this.currentindex = currentindex;
				this.maxindex = maxindex;
			}
		}

		public PKTool Tool => tool;
	}
}
