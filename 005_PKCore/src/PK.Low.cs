/*
 * Runs the low-level write, erase and row-erase sequences against the target chip, and a turbo
 * read of program memory. DeviceWriteOperation.Run checks VDD and the requested memory types,
 * saves OSCCAL and band gap, erases in the mode CalcAppropriateEraseMode picks, then writes
 * program memory, EEPROM, UserIDs and config in that order, verifying when asked. A
 * DeviceWriteState built by Run passes the erase mode and a running endOfBuffer to the program and
 * EEPROM writers, which run as callbacks. DeviceEraseOperation erases the whole chip and writes
 * back the saved OSCCAL, the band gap and, for some parts, blank config. The two row-erase classes
 * run their erase scripts in passes capped at DOWNLOAD_BUFFER_SIZE.
 */
#region Using directives

using System;
using infinity.helpers;
using static PKCore.DevFile;

#endregion

namespace PKCore
{
	public partial class PK
	{
		#region Flags

		/// <summary>
		/// Each select is a single bit (17, 18 and 19), so the selects combine with each other and
		/// stay clear of the low 17 bits.
		/// </summary>
		[Flags]
		public enum EEPROMChipSelects
		{
			A0 = 0x020000,
			A1 = 0x040000,
			A2 = 0x080000
		}

		[Flags]
		public enum EDeviceWriteFlags
		{
			None = 0,
			AllowInvalidOSCCAL = 1,
			Verify = 2,
			HEFSAFMode = 4,
			/// <summary>
			/// The write restores areas after an erase of the same run.
			/// </summary>
			Erase = 8
		}

		/// <summary>
		/// Run switches on the mode with PreserveEE masked out, so PreserveEE is the only flag that
		/// may be combined with another; any other mix reaches the default case and throws
		/// CaseElseException.
		/// </summary>
		[Flags]
		public enum EEraseMode
		{
			BulkAll = 1, BulkProgMemAndConfig = 2, EraseEE = 4,
			PreserveEE = 8, LowVoltage = 16, None = 32
		}

		[Flags]
		public enum EFeedbackTypes
		{
			/// <summary>
			/// All is int.MaxValue, so every bit but the sign bit is set and it contains each
			/// listed flag.
			/// </summary>
			None = 0, Reading = 1, Writing = 2, Verifying = 4, Progress = 8,
			Error = 16, Warning = 32, Remark = 64, All = int.MaxValue
		}

		#endregion Flags

		/// <summary>
		/// Reads program memory from <paramref name="address"/> to its end, with the address sent
		/// through the part's turbo address script.
		/// </summary>
		internal void TurboReadProgMem(uint address, int blocks, ushort pageWords)
		{
			int words = blocks*pageWords;
			{
				// When ProgMemShift is 0 the address is doubled before it is sent: address 0x100
				// goes out as 0x200. MultiChunkRead still gets the undoubled address.
				TurboDownloadAddress(CurrentFamily.ProgMemShift == 0 ? address*2 : address);

				int numBytesPerLocation = CurrentFamily.BytesPerLocation;
				// Chunk size is a whole number of read blocks that fit in the upload buffer, and
				// maxChunkBytes counts words. With a 128-byte buffer, 32 read words and 2 bytes
				// per location, that is 2 blocks and 64 words, and 128 words need ceil(128/64) = 2
				// chunks.
				int maxChunkLocations = UPLOAD_BUFFER_SIZE/(CurrentPart.ProgMemRdWords*numBytesPerLocation);
				int maxChunkBytes = maxChunkLocations*CurrentPart.ProgMemRdWords;
				int totalChunks = (int) Math.Ceiling((float) words/(float) maxChunkBytes);

				MultiChunkRead(ProgramMemory, ScriptBufferReservedLocation.PROGMEM_RD, totalChunks, maxChunkBytes,
					numBytesPerLocation, maxChunkLocations, UPLOAD_BUFFER_SIZE, address, null);
			}
		}

		private sealed class DeviceWriteOperation
		{
			public PK owner;
			public EOpMemTypes memtypes;
			public EOpMemTypes? writememtypes;
			public EOverrides overrides;
			public EDeviceWriteFlags deviceWriteFlags;
			public EVerbosity verbosity;

			internal void Run()
			{
				// Run keeps the erase mode and endOfBuffer on this object because
				// WriteProgramMemory and WriteEEPROM run later as parameterless callbacks and read
				// them from here.
				DeviceWriteState scope = new DeviceWriteState {operation = this};
				scope.eraseMode = owner.CalcAppropriateEraseMode(memtypes);
				// The 0.005 V margin lets a VDD of 4.996 V pass a 5.0 V erase minimum. A
				// LowVoltage erase skips this check.
				if (scope.eraseMode != EEraseMode.LowVoltage && owner.config.vdd + 0.005m < owner.CurrentPart.VddErase)
				{
					throw new ExitException(EExitCode.PowerError, $@"To erase the target would require a VDD of at least {
						owner.CurrentPart.VddErase:0.0#}V, but current VDD is only {owner.config.vdd:0.0#}V");
				}
				if (writememtypes.HasFlag(EOpMemTypes.UserIDs) && owner.CurrentPart.UserIDWords > 0)
				{
					// On families where UserIDs go out with EEPROM, the write is refused unless
					// EEPROM is also requested or the erase mode clears it.
					if (owner.CurrentFamily.WritingUserIDsRequiresWritingEE && memtypes.LacksFlag(EOpMemTypes.EEPROM) && scope.eraseMode != EEraseMode.BulkAll &&
					    scope.eraseMode != EEraseMode.EraseEE)
						throw new ExitException(EExitCode.NotPossible,
							"UserIDs cannot be written on this type of chip without erasing EEPROM");
				}
				if (owner.CurrentPart.OSCCALSave)
				{
					if (!overrides.HasFlag(EOverrides.OSCCAL))
						owner.ReadOSCCAL();
					// The OSCCAL value goes into the last program word, so the program write puts
					// it back. With the OSCCAL override the chip is not read and the value already
					// in the buffer is used.
					owner.deviceBuffers.ProgramMemory[owner.deviceBuffers.ProgramMemory.Length - 1] = owner.deviceBuffers.OSCCAL;
					if (!owner.IsStoredOSCCALValid && deviceWriteFlags.LacksFlag(EDeviceWriteFlags.AllowInvalidOSCCAL))
						owner.Log.WarnLn($"WARNING: {owner.deviceBuffers.OSCCAL:X4} is not a valid OSCCAL value");
				}
				if (!overrides.HasFlag(EOverrides.BANDGAP) && owner.CurrentPart.BandGapMask > 0)
				{
					owner.ReadBandGap();
				}
				// Configs in program space and the bulk modes clear program memory and config
				// together. So one may be written without the other only if the other is already
				// marked erased.
				if (owner.IsConfigInProgramSpace ||
				    scope.eraseMode.HasAnyFlags(new[] {EEraseMode.BulkAll, EEraseMode.BulkProgMemAndConfig}))
				{
					if (memtypes.HasFlag(EOpMemTypes.ConfigWords) && owner.ErasedMemories.LacksFlag(EOpMemTypes.Program) &&
					    memtypes.LacksFlag(EOpMemTypes.Program))
					{
						throw new ExitException(EExitCode.NotPossible, "Cannot write config without erasing (or writing) program memory");
					}
					else if (memtypes.HasFlag(EOpMemTypes.Program) && owner.ErasedMemories.LacksFlag(EOpMemTypes.ConfigWords) &&
					         memtypes.LacksFlag(EOpMemTypes.ConfigWords))
					{
						throw new ExitException(EExitCode.NotPossible, "Cannot write program memory without erasing (or writing) config");
					}
				}
				// Reading EEPROM into the buffer before the erase lets the EEPROM write further
				// down restore it.
				if (scope.eraseMode.HasFlag(EEraseMode.PreserveEE) && owner.CurrentPart.EEMem > 0)
					owner.ReadEEPROM();
				switch (scope.eraseMode & ~EEraseMode.PreserveEE)
				{
					case EEraseMode.BulkAll:
						owner.Log.Progress("Erasing target...");
						if (owner.CurrentPart.ConfigMemEraseScript > 0 && owner.CurrentPart.DebugRowEraseSize == 0)
							owner.WithProgEntryAndExitScript(EraseConfigMemory);

						owner.WithProgEntryAndExitScript(EraseChip);
						break;
					case EEraseMode.BulkProgMemAndConfig:
						owner.Log.Progress("Erasing program memory and config...");
						owner.WithProgEntryAndExitScript(EraseProgramMemory);
						// erasedMemories records what is now blank. The checks above consult it,
						// and each write step below removes the flag for the memory it programs.
						owner.erasedMemories.AddFlags(EOpMemTypes.Program | EOpMemTypes.ConfigWords);
						break;
					case EEraseMode.EraseEE:
						owner.Log.Progress("Erasing EEPROM...");
						owner.WithProgEntryAndExitScript(EraseEEPROM);
						owner.erasedMemories.AddFlags(EOpMemTypes.EEPROM);
						break;
					case EEraseMode.LowVoltage:
						owner.Log.Progress("Erasing selected areas of memory...");
						owner.RowEraseDevice(memtypes);
						owner.erasedMemories.AddFlags(EOpMemTypes.Program | EOpMemTypes.EEPROM);
						break;
					case EEraseMode.None:
						break;
					default:
						throw new CaseElseException();
				}
				// An erase of config memory clears the band gap; unless config words are written
				// below, the saved band gap goes back now.
				if (owner.CurrentPart.BandGapMask > 0 && writememtypes.LacksFlag(EOpMemTypes.ConfigWords) &&
				    scope.eraseMode.HasAnyFlags(new[] {EEraseMode.BulkAll, EEraseMode.BulkProgMemAndConfig}))
					owner.WriteConfigOutsideProgMem();
				if (verbosity != EVerbosity.EllipsesOnly)
					owner.Log.InfoLn("Writing to target...");
				// Config words kept in program space are copied to deviceConfigCache and blanked,
				// so the program write leaves them out. With 3 config words in a 4096-word buffer,
				// indices 4093 to 4095 are cached and restored after verify.
				scope.endOfBuffer = owner.deviceBuffers.ProgramMemory.Length;
				var deviceConfigCache = new uint[owner.CurrentPart.ConfigWords];
				if (owner.IsConfigInProgramSpace)
				{
					for (var i = owner.CurrentPart.ConfigWords; i > 0; i--)
					{
						deviceConfigCache[i - 1] = owner.deviceBuffers.ProgramMemory[scope.endOfBuffer - i];
						owner.deviceBuffers.ProgramMemory[scope.endOfBuffer - i] = owner.CurrentFamily.BlankValue;
					}
				}
				// From here endOfBuffer is the last valid index, the starting point for
				// FindLastUsedInBuffer.
				scope.endOfBuffer--;

				if (owner.CurrentPart.PartName == "PIC12F529")
					owner.Unlock529Config(false, false);
				if (writememtypes.HasFlag(EOpMemTypes.Program))
				{
					owner.WithProgEntryAndExitScript(scope.WriteProgramMemory);
					owner.erasedMemories.RemoveFlags(EOpMemTypes.Program);
				}
				// PreserveEE forces the EEPROM write even when EEPROM was not requested, so the
				// saved contents go back.
				if (writememtypes.HasFlag(EOpMemTypes.EEPROM) || scope.eraseMode.HasFlag(EEraseMode.PreserveEE))
				{
					if (owner.CurrentPart.EEMem > 0)
					{
						owner.Feedback?.Invoke(null, new WritingEventArgs
						{
							memtype = EOpMemTypes.EEPROM
						});
						owner.WithProgEntryAndExitScript(scope.WriteEEPROM);
						owner.erasedMemories.RemoveFlags(EOpMemTypes.EEPROM);
					}
				}
				if (writememtypes.HasFlag(EOpMemTypes.UserIDs) && owner.CurrentPart.UserIDWords > 0)
				{
					if (verbosity != EVerbosity.EllipsesOnly)
						owner.Log.InfoLn("Writing UserIDs");
					owner.WithProgEntryAndExitScript(WriteUserIDs);
					owner.erasedMemories.RemoveFlags(EOpMemTypes.UserIDs);
				}
				if (deviceWriteFlags.HasFlag(EDeviceWriteFlags.Verify))
				{
					// Config words are left out of this verify. When config lives outside program
					// memory it is checked on its own after being written below.
					EVerifyFlags flags = EVerifyFlags.AllowTurbo;
					if (!deviceWriteFlags.HasFlag(EDeviceWriteFlags.HEFSAFMode))
						flags |= EVerifyFlags.VerifyMinimalProgMem;
					if (scope.eraseMode.HasFlag(EEraseMode.PreserveEE))
						flags |= EVerifyFlags.ForceEEVerify;
					foreach (VerificationFailure failure in owner.DeviceVerify(EVerifyMode.WriteVerify, 0, flags,
						writememtypes.ExceptFlags(EOpMemTypes.ConfigWords)))
					{
						throw new ExitException(EExitCode.VerificationFailed, failure.detail);
					}
				}
				// The cached config words go back into the top of program memory, in the positions
				// they were read from, before the config write uses them.
				if (owner.IsConfigInProgramSpace)
				{
					for (var i = owner.CurrentPart.ConfigWords; i > 0; i--)
					{
						owner.deviceBuffers.ProgramMemory[owner.deviceBuffers.ProgramMemory.Length - i] = deviceConfigCache[i - 1];
					}
				}
				if (owner.CurrentPart.ConfigWords > 0 && !owner.IsConfigInProgramSpace && writememtypes.HasFlag(EOpMemTypes.ConfigWords))
				{
					// Some parts have bits in config words that don't actually exist in the
					// part, but must be preserved.
					if (owner.CurrentPart.ConfigWords > 5)
					{
						DeviceFamilyParams family = owner.CurrentFamily;
						if (family.RequiresWRTCWorkaround1)
						{
							// When bit 0x2000 of config word 5 is clear, config is first written
							// with that word as 0xFFFF. The saved word is then restored for the
							// real write at the end.
							if ((owner.deviceBuffers.ConfigWords[5] & ~0x2000UL) == owner.deviceBuffers.ConfigWords[5])
							{
								uint savedConfigWord = owner.deviceBuffers.ConfigWords[5];
								owner.deviceBuffers.ConfigWords[5] = 0xFFFF;
								owner.WriteConfigOutsideProgMem();
								owner.deviceBuffers.ConfigWords[5] = savedConfigWord;
							}
						}
						else if (family.RequiresWRTCWorkaround2)
						{
							const int
								THE_CONFIG_WORD = 3;
							// The same two-pass write, but on config word 3 with the part's WRTC
							// mask instead of 0x2000.
							if ((owner.deviceBuffers.ConfigWords[THE_CONFIG_WORD] & ~owner.CurrentPart.ConfigWordWRTCMask) ==
							    owner.deviceBuffers.ConfigWords[THE_CONFIG_WORD])
							{
								uint savedConfigWord = owner.deviceBuffers.ConfigWords[THE_CONFIG_WORD];
								owner.deviceBuffers.ConfigWords[THE_CONFIG_WORD] = 0xFFFF;
								owner.WriteConfigOutsideProgMem();
								owner.deviceBuffers.ConfigWords[THE_CONFIG_WORD] = savedConfigWord;
							}
						}
					}
					// This is the only config write here that applies the code- and data-protect
					// settings. It is then read back via VerifyConfigIfNotInProgramMemory.
					owner.WriteConfigOutsideProgMem(owner.config.enableCodeProtect, owner.config.enableDataProtect);
					owner.ReadUserIDs();
					VerificationFailure? failure = owner.VerifyConfigIfNotInProgramMemory();
					if (failure != null)
						throw new ExitException(EExitCode.VerificationFailed, failure.Value.detail);
				}
				else if (owner.CurrentPart.ConfigWords > 0 && writememtypes.HasFlag(EOpMemTypes.ConfigWords))
				{
					for (var i = 0; i < owner.CurrentPart.ConfigWords; i++)
					{
						// CPConfig is a 1-based word index. Only that word gets its CP and DP bits
						// cleared in the buffer before WriteConfigInsideProgramMem.
						if (i == owner.CurrentPart.CPConfig - 1)
						{
							if (owner.config.enableCodeProtect)
								owner.deviceBuffers.ProgramMemory[owner.ConfigLocation + i] &= ~(uint) owner.CurrentPart.CPMask;
							if (owner.config.enableDataProtect)
								owner.deviceBuffers.ProgramMemory[owner.ConfigLocation + i] &= ~(uint) owner.CurrentPart.DPMask;
						}
					}
					owner.WriteConfigInsideProgramMem();
				}
			}

			internal void EraseConfigMemory()
			{
				if (owner.CurrentPart.ConfigWrPrepScript > 0)
				{
					owner.DownloadAddress3(0);
					owner.RunScript(ScriptBufferReservedLocation.CONFIG_WR_PREP);
				}

				owner.ExecuteScript(owner.CurrentPart.ConfigMemEraseScript, true);
				// Unlike the erase-only version, this one marks config as erased, so the checks in
				// Run know it.
				owner.erasedMemories.AddFlags(EOpMemTypes.ConfigWords);
			}

			internal void EraseChip()
			{
				if (owner.CurrentPart.ChipErasePrepScript > 0)
					owner.RunScript(ScriptBufferReservedLocation.ERASE_CHIP_PREP);
				owner.RunScript(ScriptBufferReservedLocation.ERASE_CHIP);
				// A chip erase marks every memory type as erased.
				owner.erasedMemories.AddFlags(AllOpMemTypes);
			}

			internal void EraseProgramMemory()
			{
				owner.RunScript(ScriptBufferReservedLocation.ERASE_PROGMEM);
			}

			internal void EraseEEPROM()
			{
				owner.RunScript(ScriptBufferReservedLocation.ERASE_EE);
			}

			internal void OnProgramWordsWritten(uint wordsWritten)
			{
				// Every 0x8000 words written, non-MSB families get the prep address resent,
				// 0x10000 per step. After 0x10000 words the address sent is 0x20000.
				if (wordsWritten%0x8000 == 0 && owner.CurrentPart.ProgMemWrPrepScript != 0)
				{
					if (!owner.CurrentFamily.IsMSB)
					{
						owner.DownloadAddress3(0x10000*(wordsWritten/0x8000));
						owner.RunScript(ScriptBufferReservedLocation.PROGMEM_WR_PREP);
					}
				}
			}

			internal void WriteUserIDs()
			{
				if (owner.CurrentPart.UserIDWrPrepScript > 0)
					owner.RunScript(ScriptBufferReservedLocation.USERID_WR_PREP);
				// Under 64 words, each UserID is shifted and bit-reversed as the family needs and
				// split low byte first into UserIDBytes bytes. With 2 bytes, 0x1234 becomes 0x34,
				// 0x12. Larger sets go through MultiChunkWrite.
				if (owner.CurrentPart.UserIDWords < 64)
				{
					int userIDBytes = owner.CurrentFamily.UserIDBytes;
					byte[] buffer = new byte[owner.CurrentPart.UserIDWords*userIDBytes];
					int i = 0;
					int j = 0;
					for (var k = 0; k < owner.CurrentPart.UserIDWords; k++)
					{
						uint b = owner.deviceBuffers.UserIDs[j++];
						if (owner.CurrentFamily.ProgMemShift > 0)
							b <<= 1;
						if (owner.CurrentFamily.IsMSB)
							b = b.Reverse16Bits();
						buffer[i++] = (byte) (b & 0xFF);
						for (var n = 1; n < userIDBytes; n++)
						{
							b >>= 8;
							buffer[i++] = (byte) (b & 0xFF);
						}
					}
					int m = owner.DataClrAndDownload(buffer, 0);
					// DataDownload returns the next offset to send and null on failure, so the
					// loop runs until all i bytes are sent.
					while (m < i)
					{
						int? dat = owner.DataDownload(buffer, m, i);
						if (!dat.HasValue)
							throw new ExitException(EExitCode.CommunicationError, "Failed to download data from target");
						m = dat.Value;
					}
					owner.RunScript(ScriptBufferReservedLocation.USERID_WR);
				}
				else
				{
					owner.MultiChunkWrite(owner.deviceBuffers.UserIDs, ScriptBufferReservedLocation.USERID_WR, 1, owner.CurrentPart.UserIDWords,
						owner.CurrentFamily.UserIDBytes, owner.CurrentPart.UserIDWords/owner.CurrentPart.ProgMemRdWords,
						owner.CurrentPart.UserIDWords*owner.CurrentFamily.UserIDBytes);
				}
			}
		}

		private sealed class DeviceWriteState
		{
			public int endOfBuffer;
			public EEraseMode eraseMode;
			public DeviceWriteOperation operation;

			internal void WriteProgramMemory()
			{
				PK owner = operation.owner;
				if (owner.CurrentPart.ProgMemWrPrepScript != 0)
				{
					owner.DownloadAddress3(0);
					owner.RunScript(ScriptBufferReservedLocation.PROGMEM_WR_PREP);
				}
				if (owner.FamilyIsKeeloq)
				{
					throw new ExitException(EExitCode.NotSupported, "Keeloq devices are not supported");
				}
				int numWordsPerWriteBlock = owner.CurrentPart.ProgMemWrWords;
				int numBytesPerLocation = owner.CurrentFamily.BytesPerLocation;
				// If a 256-byte buffer holds 32-word blocks of 2 bytes, a chunk is 4 blocks (128
				// words). A last used index of 299 means 300 words, so 3 chunks and endOfBuffer =
				// 384, now a word count rather than an index.
				int maxChunkBlocks = DOWNLOAD_BUFFER_SIZE/(numWordsPerWriteBlock*numBytesPerLocation);
				int maxChunkWrWords = maxChunkBlocks*numWordsPerWriteBlock;
				endOfBuffer = owner.FindLastUsedInBuffer(owner.deviceBuffers.ProgramMemory, owner.CurrentFamily.BlankValue, endOfBuffer);
				// this special case stops 0 length arrays getting created for parts with a small write size
				if (numWordsPerWriteBlock == endOfBuffer + 1 || maxChunkWrWords > endOfBuffer + 1)
				{
					maxChunkBlocks = 1;
					maxChunkWrWords = numWordsPerWriteBlock;
				}
				// align endOfBuffer so that writing is always done in whole blocks
				int numBlocksTotal = (endOfBuffer + 1)/maxChunkWrWords;
				if ((endOfBuffer + 1)%maxChunkWrWords > 0)
					numBlocksTotal++;
				endOfBuffer = numBlocksTotal*maxChunkWrWords;
				owner.Feedback?.Invoke(null, new WritingEventArgs
				{
					memtype = EOpMemTypes.Program
				});
				owner.MultiChunkWrite(owner.deviceBuffers.ProgramMemory, ScriptBufferReservedLocation.PROGMEM_WR, endOfBuffer/maxChunkWrWords,
					maxChunkWrWords, numBytesPerLocation, maxChunkBlocks, DOWNLOAD_BUFFER_SIZE, endOfBuffer,
					operation.OnProgramWordsWritten);
			}

			internal void WriteEEPROM()
			{
				PK owner = operation.owner;
				if (owner.CurrentPart.EEWrPrepScript > 1)
				{
					if (owner.CurrentFamily.EEMemHexBytes == 4)
						owner.DownloadAddress3(owner.CurrentPart.EEAddr/2);
					else
						owner.DownloadAddress3(0);
					owner.RunScript(ScriptBufferReservedLocation.EE_WR_PREP);
				}
				int numBytesPerLocation = owner.CurrentFamily.EEMemBytesPerWord;
				uint blank = owner.GetEEBlank();
				int numWordsPerWriteBlock = owner.CurrentPart.EEWrLocations;
				// A block is at least 16 locations. pks is how many of the part's write groups one
				// block holds: with EEWrLocations 4 it is 4, and it is passed to EE_WR as its
				// count.
				if (numWordsPerWriteBlock < 16)
					numWordsPerWriteBlock = 16;
				// When program memory is also written and the erase is not LowVoltage, only up to
				// the last non-blank location is written. Otherwise the whole EEPROM is written.
				if (operation.memtypes.HasFlag(EOpMemTypes.Program) && eraseMode != EEraseMode.LowVoltage)
					endOfBuffer = owner.FindLastUsedInBuffer(owner.deviceBuffers.EEPromMemory, blank, owner.deviceBuffers.EEPromMemory.Length - 1);
				else
					endOfBuffer = owner.deviceBuffers.EEPromMemory.Length - 1;
				// align to fit in a full write block size
				int numBlocks = (endOfBuffer + 1)/numWordsPerWriteBlock;
				if ((endOfBuffer + 1)%numWordsPerWriteBlock > 0)
					numBlocks++;
				endOfBuffer = numBlocks*numWordsPerWriteBlock;
				var buf = new byte[numWordsPerWriteBlock*numBytesPerLocation];
				int pks = numWordsPerWriteBlock/owner.CurrentPart.EEWrLocations;
				int j = 0;
				// Progress is reported once per block written.
				Action progressReporter = owner.CreateProgressReporter(endOfBuffer/numWordsPerWriteBlock);
				do
				{
					int k = 0;
					for (var i = 0; i < numWordsPerWriteBlock; i++)
					{
						uint value = owner.deviceBuffers.EEPromMemory[j++];
						if (owner.CurrentFamily.ProgMemShift > 0)
							value <<= 1;
						if (owner.CurrentFamily.IsMSB)
							value = value.Reverse16Bits();
						buf[k++] = (byte) (value & 0xFF);
						for (var l = 1; l < numBytesPerLocation; l++)
						{
							value >>= 8;
							buf[k++] = (byte) (value & 0xFF);
						}
					}
					owner.DataClrAndDownload(buf, 0);
					owner.RunScript(ScriptBufferReservedLocation.EE_WR, pks);
					progressReporter();
				} while (j < endOfBuffer);
			}
		}

		private sealed class DeviceEraseOperation
		{
			public PK owner;
			public EOverrides overrides;

			internal void Run()
			{
				// OSCCAL and band gap are captured before the erase and written back after
				// ResetBuffers has cleared the buffers.
				owner.CheckEraseVoltage();
				if (owner.CurrentPart.OSCCALSave && !overrides.HasFlag(EOverrides.OSCCAL))
				{
					owner.ReadOSCCAL();
					if (!owner.IsStoredOSCCALValid)
						owner.Log.WarnLn($"WARNING: {owner.deviceBuffers.OSCCAL:X4} is not a valid OSCCAL value");
				}
				uint saved_OSCCAL = owner.deviceBuffers.OSCCAL;
				if (!overrides.HasFlag(EOverrides.BANDGAP) && owner.CurrentPart.BandGapMask > 0)
				{
					owner.ReadBandGap();
				}
				uint saved_bandGap = owner.deviceBuffers.BandGap;
				if (owner.CurrentPart.ConfigMemEraseScript > 0 && owner.CurrentPart.DebugRowEraseSize == 0)
					owner.WithProgEntryAndExitScript(EraseConfigMemory);
				owner.WithProgEntryAndExitScript(EraseChip);
				owner.ResetBuffers();
				if (owner.CurrentPart.OSCCALSave)
				{
					owner.deviceBuffers.OSCCAL = saved_OSCCAL;
					owner.WriteOSCCAL();
					// The restored OSCCAL is also put back in the last program word, matching the
					// layout the write path uses.
					owner.deviceBuffers.ProgramMemory[owner.deviceBuffers.ProgramMemory.Length - 1] = owner.deviceBuffers.OSCCAL;
				}
				if (owner.CurrentPart.BandGapMask > 0)
				{
					owner.deviceBuffers.BandGap = saved_bandGap;
					owner.WriteConfigOutsideProgMem();
				}
				if (owner.CurrentPart.WriteCfgOnErase)
				{
					int configCount = owner.CurrentPart.ConfigWords;
					int bufferSpaceForConfWords = owner.deviceBuffers.ProgramMemory.Length;
					if (owner.IsConfigInProgramSpace)
					{
						// write config data into top locations of program mem space
						uint configSelect = 0;
						// Each blank config value is ORed with 0xF000 when the family's blank
						// value is 0xFFFF, otherwise with 0xFF0000.
						configSelect = owner.CurrentFamily.BlankValue == 0xFFFF ? 0xF000u : 0xFF0000u;
						for (int i = configCount; i > 0; i--)
						{
							owner.deviceBuffers.ProgramMemory[bufferSpaceForConfWords - i] = owner.CurrentPart.ConfigBlank[configCount - i] | configSelect;
						}
						owner.WriteConfigInsideProgramMem();
					}
					else
					{
						owner.WriteConfigOutsideProgMem();
					}
				}
			}

			internal void EraseConfigMemory()
			{
				if (owner.CurrentPart.ConfigWrPrepScript > 0)
				{
					owner.DownloadAddress3(0);
					owner.RunScript(ScriptBufferReservedLocation.CONFIG_WR_PREP);
				}
				owner.ExecuteScript(owner.CurrentPart.ConfigMemEraseScript, true);
			}

			internal void EraseChip()
			{
				if (owner.CurrentPart.ChipErasePrepScript > 0)
					owner.RunScript(ScriptBufferReservedLocation.ERASE_CHIP_PREP);
				owner.RunScript(ScriptBufferReservedLocation.ERASE_CHIP);
			}
		}

		/// <summary>
		/// Runs ROW_ERASE in passes. A full pass of DOWNLOAD_BUFFER_SIZE rows is sent with argument
		/// 0 and the remainder with its own count. With a 256 buffer, 600 rows run as 0, 0, 88. A
		/// starting count of 0 still runs the script once with 0.
		/// </summary>
		private sealed class ProgramMemoryRowErase
		{
			public int memoryRows;

			public PK owner;

			internal void Run()
			{
				if (owner.CurrentPart.ProgMemWrPrepScript != 0)
				{
					owner.DownloadAddress3(0);
					owner.RunScript(ScriptBufferReservedLocation.PROGMEM_WR_PREP);
				}

				do
				{
					if (memoryRows >= DOWNLOAD_BUFFER_SIZE)
					{
						owner.RunScript(ScriptBufferReservedLocation.ROW_ERASE, 0);
						memoryRows -= DOWNLOAD_BUFFER_SIZE;
					}
					else
					{
						owner.RunScript(ScriptBufferReservedLocation.ROW_ERASE, memoryRows);
						memoryRows = 0;
					}
				} while (memoryRows > 0);
			}
		}

		/// <summary>
		/// Same pass pattern as the program row erase, using EEROW_ERASE and eeRows.
		/// </summary>
		private sealed class EEPROMRowErase
		{
			public int eeRows;

			public PK owner;

			internal void Run()
			{
				if (owner.CurrentPart.EERdPrepScript != 0)
				{
					// The read-prep script gets the EEPROM start address the read and write
					// paths give it: EEAddr/2 for 4 hex bytes per word, else 0.
					owner.DownloadAddress3(owner.CurrentFamily.EEMemHexBytes == 4 ? owner.CurrentPart.EEAddr/2 : 0);
					owner.RunScript(ScriptBufferReservedLocation.EE_RD_PREP);
				}

				do
				{
					if (eeRows >= DOWNLOAD_BUFFER_SIZE)
					{
						owner.RunScript(ScriptBufferReservedLocation.EEROW_ERASE, 0);
						eeRows -= DOWNLOAD_BUFFER_SIZE;
					}
					else
					{
						owner.RunScript(ScriptBufferReservedLocation.EEROW_ERASE, eeRows);
						eeRows = 0;
					}
				} while (eeRows > 0);
			}
		}
	}
}
