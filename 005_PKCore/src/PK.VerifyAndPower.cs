/*
 * Verifies and blank-checks a target chip against the in-memory device buffers, erases it, reads
 * and sets the tool's voltages over USB, and looks up parts by name. BlankCheck and Verify both
 * end in DeviceVerify. BlankCheck first replaces the shared deviceBuffers with a freshly built
 * blank image, so any image loaded earlier is dropped. Verify compares against whatever
 * deviceBuffers already holds. DeviceVerify walks program memory, EEPROM, user IDs and config
 * words in turn inside WithMCLRAndPower, and records at most one failure per memory region. The
 * power helpers share config.pwr_stack_count so that nested WithPowerIfShould calls switch VDD on
 * once and off only when the outermost call ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using infinity.helpers;
using infinity.helpers.Logging;
using static PKCore.DevFile;
using static infinity.helpers.Extensions;
using static PKCore.PK;
using static PKCore.PK.EOverrides;

// ReSharper disable InconsistentNaming
namespace PKCore
{
    public partial class PK {
        /// <summary>
        /// Returns the failures found when the chip is compared against an erased image, with at
        /// most one entry per memory region.
        /// </summary>
        public IEnumerable<VerificationFailure> BlankCheck() {
            if (FamilyIsEEPROM) {
                throw new ExitException(EExitCode.NotImplemented, "Blank Checking EEPROMs is not implemented");
            }

            DeviceData targetBuffers = new DeviceData(
                CurrentPart.ProgramMem, CurrentPart.EEMem, CurrentPart.ConfigWords, CurrentPart.UserIDWords,
                CurrentFamily.BlankValue, CurrentFamily.EEMemAddressIncrement, CurrentFamily.UserIDBytes,
                CurrentPart.ConfigBlank, CurrentPart.ConfigMasks[7]);

            // Config words sit inside the program buffer only when ConfigLocation falls below the
            // program memory size. Those locations are then set to the part's blank config value
            // while keeping the word's upper 16 bits; families with a 0xFFFF blank value also get
            // bits 12 to 15 set. Example: blank 0xFFFF and a stored 0x0000FFFF give 0x0000F000
            // before ConfigBlank[word] is ORed in.
            if (ConfigLocation < (int)CurrentPart.ProgramMem) {
                for (int word = 0; word < CurrentPart.ConfigWords; word++) {
                    uint value = targetBuffers.ProgramMemory[ConfigLocation + word] & 0xFFFF0000;
                    if (CurrentFamily.BlankValue == 0xFFFF) {
                        value |= 0xF000;
                    }

                    targetBuffers.ProgramMemory[ConfigLocation + word] = value | CurrentPart.ConfigBlank[word];
                }
            }

            //If this device has OSCCAL, read it to get the verify sum
            if (CurrentPart.OSCCALSave) {
                // The last program location holds the OSCCAL value, so the expected image carries
                // the chip's own calibration value there rather than a blank.
                ReadOSCCAL(targetBuffers);
                targetBuffers.ProgramMemory[targetBuffers.ProgramMemory.Length - 1] = targetBuffers.OSCCAL;
            }

            //Read the bandgap if the part has one
            if (CurrentPart.BandGapMask > 0) {
                ReadBandGap(targetBuffers);
                // An erase keeps the band gap bits of the first config word, so they are expected
                // as read.
                targetBuffers.ConfigWords[0] = (targetBuffers.ConfigWords[0] & ~CurrentPart.BandGapMask) | targetBuffers.BandGap;
            }

            // The chip is compared against the expected blank image. HEFSAFArea carries the
            // Program bit, so program memory is scanned too.
            deviceBuffers = targetBuffers;
            // Flags None means program memory is scanned up to endOfBuffer with no turbo skipping
            // and no trimming of trailing blank space.
            return DeviceVerify(EVerifyMode.BlankCheck, 0, EVerifyFlags.None, EOpMemTypes.EEPROM | EOpMemTypes.ConfigWords | EOpMemTypes.UserIDs | EOpMemTypes.HEFSAFArea);
        }

        /// <summary>
        /// Returns true once the target reads as unpowered and false on either deadline: the
        /// overall timeout, or the one-volt window in which VDD must fall by at least 1 V. The
        /// first window defaults to 2 s and each later window to 1 s; a supplied onevolt_timeout is
        /// used for both.
        /// </summary>
        public bool WaitPowerGone(TimeSpan timeout, TimeSpan? onevolt_timeout = null) {
            if (IsProvidingPower) {
                // Waiting while the tool itself drives VDD would never end, so this is rejected up
                // front.
                throw new ExitException(EExitCode.NotPossible, "Attempted to WaitPowerGone() while continuing to provide power");
            }

            if (CheckTargetPower() == TargetPower.unpowered) {
                return true;
            }

            DateTime start = DateTime.Now;
            DateTime ends = start + timeout;
            DateTime onevoltEnds = start + (onevolt_timeout ?? TimeSpan.FromSeconds(2));

            // config.vdd was just refreshed by CheckTargetPower, because that call reads voltages
            // whenever the tool is not driving VDD.
            decimal lastseen = config.vdd;
            while (CheckTargetPower() != TargetPower.unpowered) {
                Log.WarnLn($"Waiting for voltage to drop below {VddThresholdForSelfPoweredTarget:0.0#}V. Voltage is currently {config.vdd:0.0#}V.");
                if (DateTime.Now >= ends || DateTime.Now >= onevoltEnds) {
                    return false;
                }

                // Each drop of 1 V or more re-arms the window. Example: lastseen 5.0 V and a
                // reading of 3.9 V gives a 1.1 V drop, so lastseen becomes 3.9 and the deadline
                // moves forward.
                if (lastseen - config.vdd >= 1) {
                    lastseen = config.vdd;
                    onevoltEnds = DateTime.Now + (onevolt_timeout ?? TimeSpan.FromSeconds(1));
                }

                // Polls every half second, so each wait line is logged at most about twice a
                // second.
                System.Threading.Thread.Sleep(500);
            }

            Log.WarnLn("");
            return true;
        }

        public void CutPower() {
            VDDOnOff(EVDDCommand.off);
        }

        /// <summary>
        /// Collects failures keyed by memory type. A later failure for the same type would replace
        /// an earlier one, although DeviceVerify yields at most one per type.
        /// </summary>
        public IDictionary<EOpMemTypes, VerificationFailure> Verify(EOpMemTypes memtypes, int? reservebytes) {
            var results = new Dictionary<EOpMemTypes, VerificationFailure>();

            //If this device has OSCCAL, read it to get the verify sum
            if (CurrentPart.OSCCALSave) {
                // Reads OSCCAL into the current buffers and copies it into the last program
                // location, so the stored calibration value does not show up as a mismatch.
                ReadOSCCAL(null);
                deviceBuffers.ProgramMemory[deviceBuffers.ProgramMemory.Length - 1] = deviceBuffers.OSCCAL;
            }

            //Read the bandgap if the part has one
            if (CurrentPart.BandGapMask > 0) {
                ReadBandGap(null);
            }

            // A null reservebytes means nothing at the end of program memory is excluded.
            // VerifyMinimalProgMem hands the scan limit to FindLastUsedInBuffer.
            foreach (var failure in DeviceVerify(EVerifyMode.VerifyOnly, reservebytes ?? 0, EVerifyFlags.VerifyMinimalProgMem, memtypes)) {
                results[failure.memtype] = failure;
            }

            return results;
        }
        /// <summary>
        /// Reads the selected regions back from the chip and compares them word by word with
        /// deviceBuffers. Within each region, reading stops at the first mismatch and that region's
        /// failure is recorded. Each region's read runs in its own WithProgEntryAndExitScript
        /// lambda, so an early return ends only that region and the later regions are still
        /// checked.
        /// </summary>
        private IEnumerable<VerificationFailure> DeviceVerify(EVerifyMode verifymode, int reservebytes, EVerifyFlags verifyFlags, EOpMemTypes? memtypes) {
            if (FamilyIsPIC32) {
                throw new ExitException(EExitCode.NotImplemented, "PIC32 parts are not currently supported");
            }

            if (FamilyIsEEPROM) {
                throw new ExitException(EExitCode.NotImplemented, "Verifying EEPROMs is not implemented");
            }

            var results = new List<VerificationFailure>();
            var upload_buffer = new byte[UPLOAD_BUFFER_SIZE];
            DevicePartParams part = CurrentPart;
            DeviceFamilyParams family = CurrentFamily;
            // Index of the last program location compared. Example: 0x800 locations with
            // reservebytes 1 gives 0x7FE, so the final location is left out.
            int endOfBuffer = deviceBuffers.ProgramMemory.Length - 1 - reservebytes;
            
            WithMCLRAndPower(() => {
                // Program memory is read when Program is requested, or when config words are
                // requested and live inside program memory, because they are then compared as part
                // of this scan.
                if (memtypes.HasFlag(EOpMemTypes.Program) || (memtypes.HasFlag(EOpMemTypes.ConfigWords) && ConfigLocation <= (int)CurrentPart.ProgramMem)) {
                    int verifyStop = endOfBuffer;
                    if (verifyFlags.HasFlag(EVerifyFlags.VerifyMinimalProgMem)) {
                        verifyStop = FindLastUsedInBuffer(deviceBuffers.ProgramMemory, family.BlankValue, endOfBuffer);
                    }

                    Feedback?.Invoke(null, new VerifyingEventArgs(){ memtype = EOpMemTypes.Program, flags = verifyFlags });

                    WithProgEntryAndExitScript(() => {
                        if (part.ProgMemAddrSetScript != 0 && part.ProgMemAddrBytes != 0) {
                            // Parts with an address-set script start the read at address 0. Other
                            // parts are read from wherever the programming entry script leaves
                            // them.
                            DownloadAddress3(0);
                            RunScript(ScriptBufferReservedLocation.PROGMEM_ADDRSET);
                        }

                        int wordSize = family.BytesPerLocation;
                        // chunksize is how many read-script runs fill one upload buffer, and
                        // chunkLocations is how many locations those runs return. Example: with a
                        // 128-byte buffer, 2-byte locations and 32 words per read, chunksize is 2
                        // and chunkLocations is 64.
                        int chunksize = UPLOAD_BUFFER_SIZE / (part.ProgMemRdWords * wordSize);
                        int chunkLocations = chunksize * part.ProgMemRdWords;
                        uint wordsRead = 0;

                        //These two statements may cause the progress indicator to not read 100% at the end. Keep minimal usage
                        if (part.ProgMemRdWords == endOfBuffer + 1) {
                            chunksize = 1;
                            chunkLocations = endOfBuffer + 1;
                        }

                        // ReSharper disable once AccessToModifiedClosure
                        var reportProgress = CreateProgressReporter(verifyStop / chunkLocations);
                        int turboSliceSize = 64;
                        do {
                            if (AllowTurboProgramming && verifyFlags.HasFlag(EVerifyFlags.AllowTurbo)) {
                                // Turbo works on 64-word slices of the buffer. A slice that is
                                // all blank in the buffer is skipped unread and uncompared, as
                                // the turbo write skips blank chunks. Any other slice first has
                                // its start address sent.
                                if (CurrentPart.SupportsTurboMode && wordsRead % turboSliceSize == 0) {
                                    // A slice with any non-blank entry has its start address sent
                                    // first: a byte address (wordsRead times 2) when ProgMemShift
                                    // is 0, otherwise the word index.
                                    if (Enumerable.Range(0, turboSliceSize).Any(n => deviceBuffers.ProgramMemory[wordsRead + n] != family.BlankValue)) {
                                        TurboDownloadAddress(family.ProgMemShift == 0 ? wordsRead * 2 : wordsRead);
                                    } else {
                                        wordsRead += (uint)turboSliceSize;
                                        // continue in a do-while jumps to the wordsRead <=
                                        // verifyStop test, so skipping the last slices still ends
                                        // the loop, but no progress is reported for skipped
                                        // slices.
                                        continue;
                                    }
                                }
                            }

                            // Two 64-byte USB reports fill the upload buffer. Byte 0 of each
                            // report is dropped by starting the copy at index 1.
                            RunScriptUploadNoLen(ScriptBufferReservedLocation.PROGMEM_RD, chunksize);
                            Array.Copy(usb.USB_read_array, 1, upload_buffer, 0, 64);
                            UploadDataNoLen();
                            Array.Copy(usb.USB_read_array, 1, upload_buffer, 64, 64);

                            int offset = 0;
                            //No locations come off a PIC18 in an endian-sensitive way
                            for (int location = 0; location < chunkLocations; location++) {
                                int shift = 0;
                                uint word = upload_buffer[offset + shift++];
                                if (shift < wordSize) {
                                    word |= (uint)(upload_buffer[offset + shift++] << 8);
                                }

                                if (shift < wordSize) {
                                    word |= (uint)(upload_buffer[offset + shift++] << 16);
                                }

                                if (shift < wordSize) {
                                    word |= (uint)(upload_buffer[offset + shift++] << 24);
                                }

                                offset += shift;

                                if (family.IsMSB) {
                                    word = word.Reverse16Bits();
                                }

                                // For shifted families the raw value carries one extra low bit.
                                // Example: raw 0x7FFE with blank value 0x3FFF gives (0x7FFE >> 1)
                                // & 0x3FFF = 0x3FFF.
                                if (CurrentFamily.ProgMemShift > 0) {
                                    word = (word >> 1) & family.BlankValue;
                                }

                                // wordsRead is post-incremented here and decremented back when
                                // reporting, so the address names the failing location. Example:
                                // location 0x100 with AddressIncrement 2 is reported as 0x000200.
                                if (word != deviceBuffers.ProgramMemory[wordsRead++]) {
                                    if (results.None(r => r.memtype == EOpMemTypes.Program)) {
                                        string fail_loc = string.Format("0x{0:X6}", (--wordsRead) * family.AddressIncrement);
                                        results.Add(new VerificationFailure {memtype = EOpMemTypes.Program, detail = verifymode == EVerifyMode.BlankCheck
                                            ? "Blank Check failed at " + (FamilyIsEEPROM ? "EEPROM" : "program memory") + " address " + fail_loc
                                            : "Verification of " + (FamilyIsEEPROM ? "EEPROM" : "program memory") + " failed at address " + fail_loc});
                                        // This leaves only the program-memory lambda. EEPROM, user
                                        // IDs and config are still checked afterwards.
                                        return;
                                    }
                                }

                                // For families whose blank value is wider than 16 bits and that
                                // have an address-set script, a new address is sent every 0x8000
                                // locations and the rest of the current chunk is discarded.
                                // Example: wordsRead 0x8000 sends address 0x10000, and the next
                                // chunk resumes from there.
                                if (wordsRead % 0x8000 == 0 && part.ProgMemAddrSetScript != 0 && part.ProgMemAddrBytes != 0 && family.BlankValue > 0xFFFF) {
                                    DownloadAddress3(0x10000 * (wordsRead / 0x8000));
                                    RunScript(ScriptBufferReservedLocation.PROGMEM_ADDRSET);
                                    break;
                                }

                                // Once past verifyStop, the rest of a partial final chunk is
                                // ignored.
                                if (wordsRead > verifyStop) {
                                    break;
                                }
                            }

                            reportProgress();
                        } while (wordsRead <= verifyStop);
                    });
                }

                // ForceEEVerify brings in EEPROM even when it was not requested, but only on parts
                // that report EE memory.
                if (memtypes.HasFlag(EOpMemTypes.EEPROM) || verifyFlags.HasFlag(EVerifyFlags.ForceEEVerify)) {
                    if (CurrentPart.EEMem > 0) {
                        Feedback?.Invoke(null, new VerifyingEventArgs(){ memtype = EOpMemTypes.EEPROM, flags = verifyFlags });
                        WithProgEntryAndExitScript(() => {
                            if (part.EERdPrepScript > 0) {
                                if (family.EEMemHexBytes == 4) {
                                    // Families storing 4 hex bytes per EE location start at half
                                    // of EEAddr; all other families start at 0.
                                    DownloadAddress3(part.EEAddr / 2);
                                } else {
                                    DownloadAddress3(0);
                                }

                                RunScript(ScriptBufferReservedLocation.EE_RD_PREP);
                            }

                            int wordsSize = family.EEMemBytesPerWord;
                            int chunksize = UPLOAD_BUFFER_SIZE / (part.EERdLocations * wordsSize);
                            int locationsPerChunk = chunksize * part.EERdLocations;
                            int wordsOffset = 0;
                            // The family's erased EE value doubles as the mask for shifted
                            // families at 274.
                            uint erased = GetEEBlank();

                            var reportProgress = CreateProgressReporter(part.EEMem / locationsPerChunk);
                            do {
                                RunScriptUploadNoLen(ScriptBufferReservedLocation.EE_RD, chunksize);
                                Array.Copy(usb.USB_read_array, 1, upload_buffer, 0, 64);
                                UploadDataNoLen();
                                Array.Copy(usb.USB_read_array, 1, upload_buffer, 64, 64);

                                int pos = 0;
                                for (int loc = 0; loc < locationsPerChunk; loc++) {
                                    int shift = 0;
                                    uint word = upload_buffer[pos + shift++];
                                    if (shift < wordsSize) {
                                        word |= (uint)(upload_buffer[pos + shift++] << 8);
                                    }
                                    pos += shift;

                                    if (CurrentFamily.IsMSB) {
                                        word = word.Reverse16Bits();
                                    }

                                    if (CurrentFamily.ProgMemShift > 0) {
                                        word = (word >> 1) & erased;
                                    }

                                    if (word != deviceBuffers.EEPromMemory[wordsOffset++]) {
                                        // When the erased value is 0xFFFF, the reported address is
                                        // the location doubled. Example: location 5 is reported as
                                        // 0x000A; otherwise it would be 0x0005.
                                        string location = string.Format("0x{0:X4}", erased == 0xFFFF ? (--wordsOffset) * 2 : --wordsOffset);
                                        results.Add(new VerificationFailure{memtype = EOpMemTypes.EEPROM, detail = verifymode == EVerifyMode.BlankCheck ?
                                            "EEPROM is not blank at address " + location :
                                            "Verification of EE Data Memory failed at address " + location});
                                        return;
                                    }

                                    // EE reading stops exactly at EEMem, even in the middle of a
                                    // chunk.
                                    if (wordsOffset >= part.EEMem) {
                                        break;
                                    }
                                }

                                reportProgress();
                            } while (wordsOffset < part.EEMem);
                        });
                    }
                }

                // User IDs are compared whenever either user IDs or config words are requested,
                // provided the part has any.
                if (memtypes.HasAnyFlags(EOpMemTypes.UserIDs, EOpMemTypes.ConfigWords) && CurrentPart.UserIDWords > 0) {
                    if (verifymode == EVerifyMode.BlankCheck && CurrentPart.BlankCheckSkipUsrIDs) {
                        //Do nothing, filter out read/verify user ids errors
                    } else {
                        if (memtypes.HasFlag(EOpMemTypes.UserIDs)) {
                            Feedback?.Invoke(null, new VerifyingEventArgs(){ memtype = EOpMemTypes.UserIDs, flags = verifyFlags });
                        }

                        var ids = new uint[deviceBuffers.UserIDs.Length];
                        // Reads into a fresh array the size of the buffer's user IDs, then
                        // compares every element with the expected values.
                        ReadUserIDs(ids);
                        if (!deviceBuffers.UserIDs.AllElementsEqualTo(ids)) {
                            results.Add(new VerificationFailure { memtype = EOpMemTypes.UserIDs, detail = verifymode == EVerifyMode.BlankCheck ? "UserIDs are not blank" : "Verification of UserIDs failed" });
                        }
                    }
                }

                //If Verify call included ConfigWord memType then configwords are stored in the programbuffer read in by Program Memtype above.
                //Unless we're in WriteVerify mode
                if (verifymode != EVerifyMode.WriteVerify && memtypes.HasFlag(EOpMemTypes.ConfigWords)) {
                    // Config words inside program memory were already covered by the program scan;
                    // this call handles only the case where they live outside it.
                    var err = VerifyConfigIfNotInProgramMemory();
                    if (err.HasValue) {
                        results.Add(err.Value);
                    }
                }
            });

            return results;
        }

        /// <summary>
        /// Returns null when the part has no pertinent config bytes, when its config lies within
        /// program memory, or when the read values match.
        /// </summary>
        private VerificationFailure? VerifyConfigIfNotInProgramMemory() {
            VerificationFailure? result = null;
            if (CurrentPart.PertinentConfigByteCount > 0 && ConfigLocation > (int)CurrentPart.ProgramMem) {
                WithMCLRAndPower(() => {
                    Feedback?.Invoke(null, new VerifyingEventArgs() { memtype = EOpMemTypes.ConfigWords });
                    WithProgEntryAndExitScript(() => {
                        // Runs the config read script and uploads the result.
                        // GetConfigFromOutsideProgmem then supplies the device values compared
                        // below.
                        RunScript(ScriptBufferReservedLocation.CONFIG_RD);
                        UploadData();
                    });

                    // Builds the expected values from the buffered config words. Each word is
                    // masked, and the code-protect word, index CPConfig - 1, has its CP or DP bits
                    // cleared when protection is enabled. Example: value 0x0FFF with CPMask 0x0008
                    // and code protect on gives 0x0FF7.
                    var localconfigsArr = Enumerable.Range(0, CurrentPart.PertinentConfigBytePairCount)
                        .Select(word => {
                            uint value = deviceBuffers.ConfigWords[word] & CurrentPart.ConfigMasks[word];
                            //Some devices have an issue with special functions and configuring Brown Out Detect (and others?), so force force-set config bits back
                            //per pic extension (currently just for PIC12F529);
                            if(CurrentPart.PartName == "PIC12F529") {
                                value |= 0x780;
                            }

                            if (word == CurrentPart.CPConfig - 1) {
                                if (config.enableCodeProtect) {
                                    value = value & ~(uint)CurrentPart.CPMask;
                                }

                                if (config.enableDataProtect) {
                                    value = value & ~(uint)CurrentPart.DPMask;
                                }
                            }

                            return value & CurrentPart.ConfigMasks[word];
                        }).ToArray();

                    IEnumerable<uint> configsInDevice = GetConfigFromOutsideProgmem().Take(CurrentPart.PertinentConfigBytePairCount);

                    // SequenceEqual also fails if the device yields fewer values than
                    // PertinentConfigBytePairCount. The message lists both sides as 4-digit hex.
                    if (!localconfigsArr.SequenceEqual(configsInDevice)) {
                        result = new VerificationFailure { memtype = EOpMemTypes.ConfigWords, detail = $"Configwords verification failed{Environment.NewLine}" +
                                                                                                        $"Expected {localconfigsArr.Select(c => c.ToString("X4")).Join(" ")}{Environment.NewLine}     " +
                                                                                                        $"Got {configsInDevice.Select(c => c.ToString("X4")).Join(" ")}"};
                    }
                });
            }

            return result;
        }


        /// <summary>
        /// Erases the whole chip while keeping OSCCAL and the band gap. The buffers are reset, and
        /// then everything is marked erased.
        /// </summary>
        public void EraseDeviceAll(EOverrides overrides) {
            if (FamilyIsKeeloq || FamilyIsMCP) {
                throw new ExitException(EExitCode.NotSupported, "Erase not supported for this device type.");
            }

            // EEPROM families are allowed only when their first config mask is one of these two
            // values; all others are refused.
            if (FamilyIsEEPROM && CurrentPart.ConfigMasks[0] != 0x003 && CurrentPart.ConfigMasks[0] != 0x004) {
                throw new ExitException(EExitCode.NotImplemented, "Erasing EEPROMs is not implemented");
            }

            WithMCLRAndPower(() => {
                // OSCCAL (unless overridden) and the band gap are read before the erase, kept
                // across blank buffers and written back after it.
                if (CurrentPart.OSCCALSave && !overrides.HasFlag(EOverrides.OSCCAL))
                    ReadOSCCAL();
                if (CurrentPart.BandGapMask > 0 && !overrides.HasFlag(BANDGAP))
                    ReadBandGap();
                // ResetBuffers would clear these saved values, so they are copied out first and
                // put back right after.
                uint osccal = deviceBuffers.OSCCAL, bandGap = deviceBuffers.BandGap;
                ResetBuffers();
                deviceBuffers.OSCCAL = osccal;
                deviceBuffers.BandGap = bandGap;
                WithProgEntryAndExitScript(() => {
                    // With NoBulkErase no erase script runs, and the check at 418 also skips
                    // writing back OSCCAL and the band gap.
                    if (overrides.HasFlag(NoBulkErase)) {
                        return;
                    }

                    //Run the erase
                    RunScript(ScriptBufferReservedLocation.ERASE_CHIP);

                    // necessary for some parts
                    Thread.Sleep((int)CurrentPart.TerBulkErase);

                    //PIC32-specific erase
                    if (FamilyIsPIC32) {
                        //Erase one more time for branch
                        if (CurrentPart.EraseScripts.Count > 1) {
                            // A second erase script, when the part has one, runs right after the
                            // first.
                            RunScript(ScriptBufferReservedLocation.ERASE_CHIP + 1);
                        }

                        //Device requires a set time delay after PE is turned off. Delay for as long as that requires.
                        Thread.Sleep(50);
                    }

                    //Mask out all config bytes that don't get erased when doing a full die erase
                    for(int cbword=0;IsConfigInProgramSpace && cbword < CurrentPart.ConfigWords; cbword++) {
                        // The IsConfigInProgramSpace term in the loop condition makes this loop a
                        // no-op when config lives outside program memory.
                        deviceBuffers.ProgramMemory[ConfigLocation + cbword] &= CurrentPart.ConfigMasks[cbword];
                    }
                });
                if (overrides.HasFlag(NoBulkErase))
                    return;
                if (CurrentPart.OSCCALSave) {
                    // The preserved OSCCAL is written back to the chip and also placed in the last
                    // program location, so a later verify expects it there.
                    WriteOSCCAL();
                    deviceBuffers.ProgramMemory[deviceBuffers.ProgramMemory.Length - 1] = deviceBuffers.OSCCAL;
                }
                if (CurrentPart.BandGapMask > 0)
                    WriteConfigOutsideProgMem();
            });

            // Reached even with NoBulkErase, because the returns above leave only the lambdas.
            erasedMemories.AddFlags(EOpMemTypes.Program | EOpMemTypes.EEPROM | EOpMemTypes.ConfigWords | EOpMemTypes.UserIDs);
        }

        /// <summary>
        /// Read the status bits from the PICKIT2.
        /// </summary>
        public static PKStatusBits? ReadPkStatus(PKTool tool) {
            // Static, so it opens its own USB instance rather than using the connected one.
            USBDebugLogger.SetOperationHint("Check Status");
            var cmd = new byte[] { 0xA2 };
            var usb = CreateUSBInstance();
            usb.WriteUSB(tool, cmd);
            byte[] status = usb.ReadUSB(tool);

            // A reply whose first two bytes form 0xFFFF, read little-endian, is treated as no
            // valid status and gives null. Otherwise the status is bytes 1 and 2 taken
            // little-endian.
            if (status != null && (status[0] + (status[1]<<8)) != 0xffff) {
                return (PKStatusBits)(status[2] * 256 + status[1]); // status bits
            }

            return null;
        }

        public void DisconnectTool() {
            if (tool != null) {
                usb.Disconnect(tool);
            }
            // A fresh PKTool replaces the old one even when none was connected.
            this.tool = new PKTool();
        }

        internal void GetVersions_MPLAB() {
            var cmd = new byte[] { 0x41, 0x00 };

            USBDebugLogger.SetOperationHint("GetVersions_MPLAB");
            usb.WriteUSB_MPLAB(tool, cmd);
            USBDebugLogger.SetOperationHint("GetVersions_MPLAB");

            byte[] status = usb.ReadUSB(tool);
            if (status != null) {
                // The reply counts as valid only if it echoes the command in bytes 1 and 2 and has
                // zeros in bytes 5 and 6. Only then are the two groups of four version bytes
                // taken.
                fwdownloadsuccess = status[1] == 0x41 && status[2] == 0x00 &&
                                    status[5] == 0x00 &&
                                    status[6] == 0x00;
                if (fwdownloadsuccess) {
                    os_typ = status[7];
                    os_maj = status[8];
                    os_min = status[9];
                    os_rev = status[10];

                    ap_typ = status[11];
                    ap_maj = status[12];
                    ap_min = status[13];
                    ap_rev = status[14];
                }

                // MagicKey is built little-endian from bytes 31 to 33 whenever a reply arrives,
                // even if the echo check failed.
                MagicKey = status[31] + (status[32] << 8) + (status[33] << 16);
            }
        }

        /// <summary>
        /// Refreshes config.powerStatus and returns its calc() result. Voltages are re-read only
        /// when the tool is not driving VDD.
        /// </summary>
        private TargetPower CheckTargetPower() {
            config.powerStatus = config.powerStatus ?? new PowerStatus();

            if (CheckToolStatus().HasFlag(PKStatusBits.VDD_ON)) {
                config.powerStatus.providingPower = true;
            } else {
                config.powerStatus.providingPower = false;

                ReadPICkitVoltages();

                if (config.vdd > VddThresholdForSelfPoweredTarget) {
                    config.powerStatus.selfPowered = true;
                    // A target powering itself has the tool's VDD setting matched to the measured
                    // voltage, with the usual 0.85 threshold.
                    SetVDDVoltage(config.vdd, 0.85M);
                } else {
                    config.powerStatus.selfPowered = false;
                }
            }

            return config.powerStatus.calc();
        }


        public void ReadPICkitVoltages() {
            var cmd = new byte[] {0xA3};

            USBDebugLogger.SetOperationHint("Read Voltages");
            usb.WriteUSB(tool, cmd);
            USBDebugLogger.SetOperationHint("Read Voltages");

            byte[] raw_data = usb.ReadUSB(tool);
            if (raw_data != null) {
                if (tool.Behaviour == ToolBehaviour.PK2) {
                    // PK2 readings are little-endian 16-bit fractions of full scale: 5 V for VDD
                    // and 13.7 V for VPP. Example: 43253 gives 43253 / 65536 × 5 ≈ 3.30 V.
                    decimal m = ((raw_data[2] * 256) + raw_data[1]);
                    config.vdd = (m / 65536m) * 5.0M;

                    m = ((raw_data[4] * 256) + raw_data[3]);
                    config.vpp = (m / 65536m) * 13.7M;
                } else {
                    // Other tools send big-endian counts of 0.125 mV after the report byte, e.g.
                    // 26400 is 3.3 V.
                    config.vpp = (((raw_data[1] * 256) + raw_data[2]) * .000125m);
                    config.vdd = (((raw_data[3] * 256) + raw_data[4]) * .000125m);
                }
            } else {
                // A missing reply aborts the run instead of leaving stale voltages in config.
                throw new ExitException(EExitCode.CommunicationError, "Unable to read voltages");
            }
        }

        public void SetProgrammingSpeed(byte speed) {
            USBDebugLogger.SetOperationHint($"Set ICSP speed {speed}");
            // The speed byte is sent unchecked as the last byte of the command.
            usb.WriteUSB(tool, new byte[] {0xA6, 2, 0xEA, speed});
        }

        public void SetVDDVoltage(decimal voltage, decimal threshold) {
            // Requests below MinVDD are raised to MinVDD, and vddLastSet records the clamped
            // value.
            if (voltage < MinVDD) {
                voltage = MinVDD;
            }

            vddLastSet = voltage;
            USBDebugLogger.SetOperationHint($"Set VDD {voltage} {threshold}");
            byte[] cmd;
            if (tool.Behaviour == ToolBehaviour.PK2) {
                ushort cppVal = CalculateVddCPP(voltage);
                // Threshold byte is threshold × voltage / 5 scaled to 255 and capped at 210.
                // Example: 3.3 V at 0.85 gives 143.
                byte thresh = (byte)((threshold*voltage/5M) * 255);
                if (thresh > 210) {
                    thresh = 210;
                }

                cmd = new byte[] { 0xA0, (byte)(cppVal&0xff), (byte)((cppVal >> 8)&0xff), thresh };
            } else {
                // Other tools take the voltage in 0.125 mV units, low byte first. Example: 3.3 V
                // becomes 26400 = 0x6720, sent as 0x20, 0x67.
                ushort value = (ushort)(voltage / 0.000125M);
                cmd = new byte[]{0xA0, (byte)(value & 0xff), (byte)(value >> 8) };
            }

            usb.WriteUSB(tool, cmd);
        }

        public void SetVppVoltage(decimal voltage, decimal threshold) {
            USBDebugLogger.SetOperationHint($"Set VPP {voltage} {threshold}");
            byte[] cmd;
            if (tool.Behaviour == ToolBehaviour.PK2) {
                byte autosel = 0x40;
                // Voltage is scaled by 18.61 per volt. The decimal-to-byte cast throws
                // OverflowException above 255, so voltage must stay below about 13.7 V. Example:
                // 12 V gives 223, and a 0.7 threshold gives 156.
                byte vppval = (byte)(voltage * 18.61M);
                byte thresh = (byte)(threshold * voltage * 18.61M);
                cmd = new byte[]{0xA1, autosel, vppval, thresh};
            } else {
                ushort value = (ushort)(voltage / 0.000125M);
                cmd = new byte[]{0xA1, (byte)(value & 0xff), (byte)(value >> 8) };
            }
            usb.WriteUSB(tool, cmd);
        }

        public ushort CalculateVddCPP(decimal voltage) {
            // Adds 10.5 to voltage × 32, truncates, and shifts left 6. Example: 3.3 V gives 116.1,
            // then 116, then 7424 (0x1D00).
            return (ushort)((ushort)(((voltage * 32m) + 10.5M)) << 6);
        }

        public static DevicePartParams? FindPartByName(string name) {
            if (name == null) {
                throw new ExitException(EExitCode.PartNotFound, "Target part number not specified");
            }

            // Bare numbers get a PIC prefix, so "16F84A" is looked up as "PIC16F84A".
            if (!name.StartsWith("PIC", StringComparison.OrdinalIgnoreCase) && !name.StartsWith("dsPIC", StringComparison.OrdinalIgnoreCase)) {
                name = "PIC" + name;
            }

            // Names are matched against the text after the last '*' of each part name, ignoring
            // case. SingleOrDefault returns null when nothing matches and throws when more than
            // one part matches.
            return PartsList
                .Select(p => new { p, n = p.PartName.Split('*').Last() })
                .Where(a => a.n.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                .Select(a => (DevicePartParams?)a.p)
                .SingleOrDefault();
        }

        internal (PartFoundStatus status, uint id) FindTargetPart(string partname) {
            DevicePartParams? foundpart;

            // A known part becomes current and its buffers are initialised before the device ID is
            // checked.
            if ((foundpart = FindPartByName(partname)) != null) {
                var part = foundpart.GetValueOrDefault();
                currentpart = part;
                currentfamily = Families[part.family];

                InitBuffers(null);
                if (CurrentFamily.DeviceIDMask == 0 || VerifyDeviceID()) {
                    //store memory read/write/erase ptr scripts
                    DownloadCurrentPartScripts();

                    // Families without a device ID mask cannot be confirmed, so they report Shrug
                    // rather than Found.
                    partFoundStatus = CurrentFamily.DeviceIDMask > 0 ? PartFoundStatus.Found : PartFoundStatus.Shrug;
                    return ( partFoundStatus, lastDeviceID );
                }

                // A device ID of 0 is reported as no part found rather than a wrong ID.
                partFoundStatus = lastDeviceID == 0 ? PartFoundStatus.NotFound : PartFoundStatus.WrongPart;
                return ( partFoundStatus, lastDeviceID );
            }

            // Unknown names leave the current part untouched and clear lastDeviceID.
            partFoundStatus = PartFoundStatus.UnknownPart;
            lastDeviceID = 0;
            return ( partFoundStatus, lastDeviceID );
        }

        public void WithPowerIfShould(Action callback) {
            // Delegates to the counting overload; the false return value is discarded.
            WithPowerIfShould(() => {
                callback();

                return false;
            });
        }

        public void PowerIfShould(bool power) {
            // Power is switched only when MayProvidePower allows it; otherwise both branches do
            // nothing.
            bool shouldProvidePower = MayProvidePower;

            if (power) {
                if (shouldProvidePower && !IsProvidingPower) {
                    SetVDDVoltage(CorrectVddVoltage, 0.85M);
                    VDDOnOff(EVDDCommand.on);
                    Thread.Sleep(200);
                    // Waits up to one second, in 100 ms steps, for IsVDDGood. If VDD never becomes
                    // good, the method returns with power left on and raises no error.
                    for (var end = DateTime.Now.AddSeconds(1); !IsVDDGood;) {
                        if (DateTime.Now >= end) {
                            return;
                        }

                        Thread.Sleep(100);
                    }
                }
            } else {
                if (shouldProvidePower && IsProvidingPower) {
                    VDDOnOff(EVDDCommand.off);
                }
            }
        }

        public T WithPowerIfShould<T>(Func<T> callback) {
            // Reference count: only the call that finds the count at 0 turns power on, and only
            // the one that brings it back to 0 turns it off, even when the callback throws.
            // Example: outer 0 to 1 powers on, inner 1 to 2 does nothing, inner exit returns to 1,
            // outer exit reaches 0 and powers off.
            if (config.pwr_stack_count++ == 0) {
                PowerIfShould(true);
            }

            try {
                return callback();
            } finally {
                if (--config.pwr_stack_count == 0) {
                    PowerIfShould(false);
                }
            }
        }
    }
}
