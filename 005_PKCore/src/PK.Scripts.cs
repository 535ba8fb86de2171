/*
 * Builds the byte command packets that PK sends to the programmer tool through this.usb, covering
 * target power, MCLR, the serial number, addresses, data download and script execution.
 * DownloadCurrentPartScripts loads device-file scripts into the tool's reserved slots and records
 * in scriptRedirectTable which slot each location should run. RunScript later runs a location
 * through that table, so the download must come before any RunScript. Scoped helpers nest MCLR,
 * power and the PROG_ENTRY/PROG_EXIT scripts with try/finally, and share the
 * config.mclr_stack_count counter so only the outermost MCLR scope changes the pin. Device ID,
 * OSCCAL and band gap reads upload bytes into usb.USB_read_array and decode them using the
 * family's shift, bit order and masks, while row erase and config writing combine address packets,
 * prep scripts and slot runs.
 */
namespace PKCore
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using infinity.helpers;
    using infinity.helpers.Logging;
    using static infinity.helpers.Extensions;

    public partial class PK
    {
        /// <summary>
        /// Sends a four-byte power command whose last two bytes depend on both the requested state
        /// and whether the target is self-powered; the self-powered off case sends 0xfe, 0xfc, the
        /// same bytes as KillPower. The powerStatus null check comes after the USB write and the
        /// tool notification, so an exception there means the command has already gone out.
        /// </summary>
        internal void VDDOnOff(EVDDCommand cmd)
        {
            byte[] commandBuffer = new byte[4];
            commandBuffer[0] = 166;
            commandBuffer[1] = 2;
            switch (cmd)
            {
                case EVDDCommand.on:
                    commandBuffer[2] = 0xfc;
                    commandBuffer[3] = TargetPowerState == TargetPower.selfpowered ? (byte)0xfe : (byte)0xff;
                    break;
                case EVDDCommand.off:
                    commandBuffer[2] = 0xfe;
                    commandBuffer[3] = TargetPowerState == TargetPower.selfpowered ? (byte)0xfc : (byte)0xfd;
                    break;
                default:
                    // Only on and off are handled; any other enum value stops with an internal
                    // error before anything is sent.
                    throw new ExitException(EExitCode.InternalError, $"VDDOnOff({cmd}) is not a valid call");
            }
            USBDebugLogger.SetOperationHint($"VDD {cmd}");
            this.usb.WriteUSB(this.Tool, commandBuffer);

            this.Tool.NotifyPowerChanged(cmd);

            if (this.config.powerStatus == null)
            {
                throw new ExitException(EExitCode.InternalError, $"{nameof(config.powerStatus)} is null");
            }
            else
            {
                this.config.powerStatus.providingPower = cmd == EVDDCommand.on;
            }
        }

        /// <summary>
        /// Execute KILL_POWER command
        /// </summary>
        internal void KillPower()
        {
            // KILL_POWER = 166, 2, 254, 252
            byte[] commandBuffer = new byte[] { 166, 2, 0xFE, 0xFC };
            // The state is recorded as not providing power only after the write returns; a null
            // powerStatus throws after the command has already been sent.
            this.usb.WriteUSB(this.Tool, commandBuffer);
            if (this.config.powerStatus == null)
            {
                throw new ExitException(EExitCode.InternalError, $"{nameof(config.powerStatus)} is null");
            }
            else
            {
                this.config.powerStatus.providingPower = false;
            }
        }

        /// <summary>
        /// Reads the tool status once; VDD is checked before VPP, so when both error bits are set
        /// the VDD message wins, and only a status with neither bit set is returned.
        /// </summary>
        public PKStatusBits CheckToolStatus()
        {
            PKStatusBits? status = ReadPkStatus(this.Tool);

            if (status.HasFlag(PKStatusBits.VDD_ERROR))
            {
                throw new ExitException(EExitCode.PowerError, "Tool is not providing the correct VDD voltage");
            }
            else if (status.HasFlag(PKStatusBits.VPP_ERROR))
            {
                throw new ExitException(EExitCode.PowerError, "Tool is not providing the correct VPP voltage");
            }

            return status.Value;
        }

        /// <summary>
        /// Checks if the device ID is the same as the expected value.
        /// </summary>
        public bool VerifyDeviceID()
        {
            // Everything inside runs with MCLR held and power handled by WithMCLRAndPower; the
            // entry script is chosen in priority order: the LVP script when LVP is enabled and the
            // part has one, then the VPP-first entry when configured and present, else the plain
            // entry.
            WithMCLRAndPower(() =>
            {
                if (this.lvpEnabled && CurrentPart.LVPScript > 0)
                {
                    USBDebugLogger.SetOperationHint("Script: LVP");
                    ExecuteScript(CurrentPart.LVPScript, true);
                }
                else if (config.applyVppFirst && CurrentFamily.ProgEntryVPPScript > 0)
                {
                    USBDebugLogger.SetOperationHint("Script: Prog Entry VPP");
                    ExecuteScript(CurrentFamily.ProgEntryVPPScript, true);
                }
                else
                {
                    USBDebugLogger.SetOperationHint("Script: Prog Entry");
                    ExecuteScript(CurrentFamily.ProgEntryScript, true);
                }

                USBDebugLogger.SetOperationHint("Script: Read Dev ID");
                ExecuteScript(CurrentFamily.ReadDevIDScript, true);
                // UploadData brings the words produced by the Read Dev ID script into
                // usb.USB_read_array, which is decoded below after the exit script has run and the
                // MCLR scope has ended.
                UploadData();

                USBDebugLogger.SetOperationHint("Script: Prog Exit");
                ExecuteScript(CurrentFamily.ProgExitScript, true);
            });
            var USB_read_array = this.usb.USB_read_array;
            // Bytes 2 to 5 form a little-endian 32-bit value: bytes 0x34, 0x12, 0x00, 0x00 give
            // 0x1234.
            uint deviceId = (uint)(USB_read_array[5] * 0x1000000 + USB_read_array[4] * 0x10000 + USB_read_array[3] * 0x100 + USB_read_array[2]);

            if (CurrentFamily.IsMSB)
            {
                deviceId = deviceId.Reverse16Bits();
            }

            // After optional bit reversal for MSB families, the raw word is shifted right by the
            // family's ProgMemShift before masks are applied.
            deviceId >>= CurrentFamily.ProgMemShift;
            // When byte 1 equals 4, the revision comes from bytes 4 and 5, shifted right by 4 more
            // bits when BlankValue is uint.MaxValue; otherwise it is whatever bits of the ID word
            // fall outside DeviceIDMask.
            if (USB_read_array[1] == 4)
            { //dev_rev is on bytes 4+5.
                this.lastDeviceRev = (uint)((USB_read_array[5] * 256) + USB_read_array[4]);
                if (this.CurrentFamily.BlankValue == uint.MaxValue)
                {
                    this.lastDeviceRev >>= 4;
                }
            }
            else
            {
                this.lastDeviceRev = deviceId & (~CurrentFamily.DeviceIDMask);
            }

            // Both values are trimmed here: the revision to 16 bits and then to BlankValue, the ID
            // to DeviceIDMask. Example: word 0x1234 with mask 0xFFE0 and byte 1 not equal to 4
            // gives ID 0x1220 and revision 0x14, both stored before the ID is compared with the
            // part's DeviceID.
            this.lastDeviceRev &= 0xffff;

            this.lastDeviceRev &= CurrentFamily.BlankValue;
            deviceId &= CurrentFamily.DeviceIDMask;
            this.lastDeviceID = deviceId;
            return deviceId == CurrentPart.DeviceID;
        }

        /// <summary>
        /// Device-file script indices are 1-based, with 0 meaning none, so 0 returns without
        /// sending anything and any other value is decremented to index DevFile.Scripts; each
        /// script word keeps only its low 8 bits.
        /// </summary>
        internal void ExecuteScript(int scriptArrayIndex, bool clearUploadBuffer = true)
        {
            if (scriptArrayIndex == 0)
            {
                return;
            }
            this.ExecuteScript(DevFile.Scripts[--scriptArrayIndex].Script.Select(v => (byte)v).ToArray(), clearUploadBuffer);
        }

        /// <summary>
        /// Frames a script to run at once: a leading 169 only when clearUploadBuffer is true, then
        /// 166, the script length in one byte, then the ops. A two-op script with clearing becomes
        /// five bytes.
        /// </summary>
        internal void ExecuteScript(byte[] script, bool clearUploadBuffer)
        {
            ushort i = 0;
            byte[] scriptBuffer = new byte[(clearUploadBuffer ? 3 : 2) + script.Length];
            if (clearUploadBuffer)
            {
                scriptBuffer[i++] = 169;
            }
            scriptBuffer[i++] = 166;
            scriptBuffer[i++] = (byte)script.Length;
            foreach (byte op in script)
            {
                scriptBuffer[i++] = op;
            }
            this.usb.WriteUSB(this.Tool, scriptBuffer);
        }
        /// <summary>
        /// Runs a script already stored in the tool by slot, going through scriptRedirectTable so
        /// that a location sharing another location's script runs that other slot; this needs
        /// DownloadCurrentPartScripts to have filled the table. Repetitions travels as one byte,
        /// and a CommunicationError is rethrown with a message naming the script.
        /// </summary>
        public void RunScript(ScriptBufferReservedLocation script, int repetitions = 1)
        {

            USBDebugLogger.fnargs["RunScript"] = $"{script}, {repetitions}";

            byte[] commandArray = { 169, 165, this.scriptRedirectTable[(int)script].redirectToScriptLocation, (byte)repetitions };
            USBDebugLogger.SetOperationHint($"Tool Script {script} x{repetitions}");
            TranslateException(EExitCode.CommunicationError, $"Failed to run script {script} ({scriptRedirectTable[(int)script].redirectToScriptLocation})", () => this.usb.WriteUSB(this.Tool, commandArray));
        }

        /// <summary>
        /// Sends the same command as RunScript with the byte 172 appended, the byte UploadDataNoLen
        /// sends alone, so the script run and the upload go out in one write followed by a single
        /// read.
        /// </summary>
        public void RunScriptUploadNoLen(ScriptBufferReservedLocation script, int repetitions = 1)
        {

            USBDebugLogger.fnargs["RunScriptUploadNoLen"] = $"{script}, {repetitions}";

            byte[] commandArray = { 169, 165, this.scriptRedirectTable[(int)script].redirectToScriptLocation, (byte)repetitions, 172 };
            TranslateException(EExitCode.CommunicationError, $"Failed to run script {script} ({scriptRedirectTable[(int)script].redirectToScriptLocation})", () =>
            {
                USBDebugLogger.SetOperationHint($"Tool Script {script} x{repetitions} + Upload Data No Len");
                this.usb.WriteUSB(this.Tool, commandArray);
                USBDebugLogger.SetOperationHint($"Upload Data No Len");
                this.usb.ReadUSB(this.Tool);
            });
        }
        /// <summary>
        /// Uploads data from the programmer interface to the PC. The actual data uploaded depends on the
        /// device family, and which scripts are present for that family.
        /// </summary>
        public void UploadDataNoLen()
        {
            byte[] commandArray = new byte[] { 172 };
            USBDebugLogger.SetOperationHint($"Upload Data No Len");
            // The write and the read are wrapped separately so the failure message says which half
            // failed.
            TranslateException(EExitCode.CommunicationError, "UPLOAD_DATA_NOLEN failed (write)", () => this.usb.WriteUSB(this.Tool, commandArray));
            USBDebugLogger.SetOperationHint($"Upload Data No Len");
            TranslateException(EExitCode.CommunicationError, "UPLOAD_DATA_NOLEN failed (read)", () => this.usb.ReadUSB(this.Tool));
        }

        /// <summary>
        /// Runs the PROG_ENTRY slot, then the callback, and runs PROG_EXIT in finally, so the exit
        /// script is sent even when the callback throws; if the entry run itself throws, neither
        /// the callback nor the exit script runs.
        /// </summary>
        public T WithProgEntryAndExitScript<T>(Func<T> callback)
        {
            this.RunScript(ScriptBufferReservedLocation.PROG_ENTRY);
            try
            {
                return callback.Invoke();
            }
            finally
            {
                this.RunScript(ScriptBufferReservedLocation.PROG_EXIT);
            }
        }

        public void WithProgEntryAndExitScript(Action callback)
        {
            this.RunScript(ScriptBufferReservedLocation.PROG_ENTRY);
            try
            {
                callback.Invoke();
            }
            finally
            {
                this.RunScript(ScriptBufferReservedLocation.PROG_EXIT);
            }
        }

        /// <summary>
        /// Sets the MCLR logic level
        /// </summary>
        /// <param name="mclr"></param>
        public void SetMCLR(bool mclr)
        {
            USBDebugLogger.SetOperationHint($"Set MCLR {((mclr) ? "on" : "off")}");
            // Sends a one-op script without the upload-clear byte, 247 for true and 246 for false.
            TranslateException(EExitCode.CommunicationError, $"Failed to set MCLR = {mclr}", () => this.ExecuteScript(new byte[] { mclr ? (byte)247 : (byte)246 }, false));
        }

        internal void WithMCLRSet(Action callback)
        {
            // Adapts the Action to the generic form by returning a dummy value that is dropped.
            this.WithMCLRSet<bool>(() =>
            {
                callback.Invoke();
                return false;
            });
        }

        internal T WithMCLRSet<T>(Func<T> callback)
        {
            // config.mclr_stack_count lets these scopes nest: only the call that finds the count
            // at 0 sets Vpp and raises MCLR, and only the call that brings it back to 0 lowers
            // MCLR. Two nested calls move the count 0→1→2 on entry and 2→1→0 on exit, touching
            // MCLR once each way.
            if (this.config.mclr_stack_count++ == 0)
            {
                SetVppVoltage(CorrectVppVoltage, 0.7m);
                SetMCLR(true);
            }
            try
            {
                return callback.Invoke();
            }
            finally
            {
                if (--this.config.mclr_stack_count == 0)
                {
                    SetMCLR(false);
                }
            }
        }

        /// <summary>
        /// MCLR is the outer scope and WithPowerIfShould the inner one, so power handling starts
        /// after MCLR is set and ends before MCLR is released.
        /// </summary>
        internal T WithMCLRAndPower<T>(Func<T> callback)
        {
            return WithMCLRSet(() => WithPowerIfShould(() => callback()));
        }

        internal void WithMCLRAndPower(Action callback)
        {
            WithMCLRSet(() => WithPowerIfShould(() => callback()));
        }

        public void EnterProgrammingMode(Action callback)
        {
            // Only a public name for WithMCLRAndPower; it does not run the PROG_ENTRY script
            // itself.
            this.WithMCLRAndPower(callback);
        }

        public T EnterProgrammingMode<T>(Func<T> callback)
        {
            return this.WithMCLRAndPower(callback);
        }

        /// <summary>
        /// Sets the serial number.
        /// </summary>
        /// <param name="serial"></param>
        public void SetSerial(string serial)
        {
            // Serials longer than 15 characters are cut to 15; a null serial throws here.
            int length = serial.Length;
            if (length > 15)
            {
                length = 15;   // SERIAL_LEN	15
            }

            // The 19-byte packet is three fixed header bytes, a marker byte, then 15 character
            // bytes.
            byte[] writeData = new byte[19];
            writeData[0] = 177;
            writeData[1] = 0xf0;
            writeData[2] = 0x10;

            // Need to convert the string in 'serial' from Unicode to plain ASCII.
            byte[] unicodeBytes = Encoding.Unicode.GetBytes(serial);
            // Encoding.ASCII replaces characters outside ASCII with '?', so such characters arrive
            // at the tool as '?'.
            byte[] asciiBytes = Encoding.Convert(Encoding.Unicode, Encoding.ASCII, unicodeBytes);

            // The marker is 35 for a non-empty serial and 0xff for an empty one, and unused
            // character slots are zero-filled, so "AB" gives 35, 'A', 'B' and 13 zero bytes.
            writeData[3] = length > 0 ? (byte)35 : (byte)0xff;

            for (int i = 0; i < 15; i++)
            {
                writeData[4 + i] = (i < length) ? asciiBytes[i] : (byte)0x00;
            }

            this.usb.WriteUSB(this.Tool, writeData);
        }

        public void ResetTool()
        {
            this.usb.WriteUSB(this.Tool, new byte[] { 174 });
        }

        /// <summary>
        /// Uploads data from the programmer interface to the PC. The actual data uploaded depends on the
        /// device family, and which scripts are present for that family.
        /// </summary>
        public void UploadData()
        {
            // Nothing is returned; callers such as VerifyDeviceID and ReadOSCCAL read
            // this.usb.USB_read_array afterwards.
            byte[] commandArray = new byte[] { 170 };
            USBDebugLogger.SetOperationHint($"Upload Data");
            this.usb.WriteUSB(this.Tool, commandArray);
            USBDebugLogger.SetOperationHint($"Upload Data");
            var _ = this.usb.ReadUSB(this.Tool);
        }

        public void DownloadAddress3(uint address)
        {
            USBDebugLogger.SetOperationHint($"Download-Address-3 {address}");
            // The address goes as three bytes, low byte first, and bits above 24 are dropped:
            // 0x012345 gives 0x45, 0x23, 0x01.
            this.usb.WriteUSB(this.Tool, new byte[] { 167, 168, 3, (byte)(address & 0xff), (byte)((address >> 8) & 0xff), (byte)((address >> 16) & 0xff) });
        }
        void TranslateException(EExitCode exitcode, string message, Action callback)
        {
            TranslateException(exitcode, exitcode, message, callback);
        }
        /// <summary>
        /// Only an ExitException whose code equals exitcode is replaced, by one carrying
        /// newexitcode and message; the original is not kept as an inner exception, and any other
        /// exception passes through unchanged.
        /// </summary>
        void TranslateException(EExitCode exitcode, EExitCode newexitcode, string message, Action callback)
        {
            try { callback(); }
            catch (ExitException e) when (e.exitCode == exitcode)
            {
                throw new ExitException(newexitcode, message);
            }
        }
        public void DownloadAddress3MSBFirst(uint address)
        {
            // Same packet as DownloadAddress3 but with the address bytes high first: 0x012345
            // gives 0x01, 0x23, 0x45.
            this.usb.WriteUSB(this.Tool, new byte[] { 167, 168, 3, (byte)((address >> 16) & 0xff), (byte)((address >> 8) & 0xff), (byte)(address & 0xff) });
        }

        /// <summary>
        /// Sends the address through the part's turbo address script, so the next read or write
        /// script starts there.
        /// </summary>
        void TurboDownloadAddress(uint address)
        {
            this.DownloadAddress3(address);
            // The script is run through ExecuteScript by index, so a ProgMemAddressScript of 0
            // sends nothing after the address.
            this.ExecuteScript(this.CurrentPart.ProgMemAddressScript);
        }

        /// <summary>
        /// Clears the download buffer and sends as much of data from offset as one packet holds
        /// (61 bytes). Returns the offset of the first byte not sent.
        /// </summary>
        int DataClrAndDownload(byte[] data, int offset = 0)
        {
            // Example: 150 bytes from offset 0 sends 61 and returns 61, the offset DataDownload
            // can continue from.
            int n = Math.Min(61, data.Length - offset);
            var commandArray = new byte[3 + n];
            commandArray[0] = 167;
            commandArray[1] = 168;
            commandArray[2] = (byte)n;
            Array.Copy(data, offset, commandArray, 3, n);
            this.usb.WriteUSB(this.Tool, commandArray);
            return offset + n;
        }

        /// <summary>
        /// Appends up to one packet (62 bytes) of data[offset..endExclusive) to the download
        /// buffer. Returns the offset of the first byte not sent.
        /// </summary>
        int? DataDownload(byte[] data, int offset, int endExclusive)
        {
            // Example: continuing at 61 with endExclusive 150 sends 62 bytes and returns 123, and
            // the next call sends the last 27.
            int n = Math.Min(62, endExclusive - offset);
            var commandArray = new byte[2 + n];
            commandArray[0] = 168;
            commandArray[1] = (byte)n;
            Array.Copy(data, offset, commandArray, 2, n);
            this.usb.WriteUSB(this.Tool, commandArray);
            return offset + n;
        }

        /// <summary>
        /// The index of the last word before or at fromIndex that is not blank; 0 if all are.
        /// </summary>
        int FindLastUsedInBuffer(uint[] buf, uint blank, int fromIndex)
        {
            // The loop never tests index 0, so a result of 0 means either that buf[0] is the last
            // used word or that every word up to fromIndex is blank; with {1, 2, blank, blank} and
            // fromIndex 3 it returns 1.
            int i = fromIndex;
            while (i > 0 && buf[i] == blank)
            {
                i--;
            }
            return i;
        }

        /// <summary>
        /// Read the OSCCAL value.
        /// This, of course, only works if the device contains an OSCCAL value
        /// that has been stored in memory. It will be found at the end of the
        /// device memory (before the configuration memory).
        /// </summary>
        /// <param name="deviceBuffers"></param>
        public (uint osccalVal, bool isStored) ReadOSCCAL(DeviceData deviceBuffers = null)
        {
            // With no buffer given, the result is stored in this.deviceBuffers.
            if (deviceBuffers == null)
            {
                deviceBuffers = this.deviceBuffers;
            }

            // The scopes nest MCLR, then power, then the entry and exit scripts, so the read
            // happens in programming mode and the exit script runs even if decoding throws.
            return this.WithMCLRSet(() => this.WithPowerIfShould(() => this.WithProgEntryAndExitScript(() =>
            {
                TranslateException(EExitCode.CommunicationError, "Failed to read OSCCAL values", () =>
                {
                    // The word is read from the last program-memory address, ProgramMem - 1; only
                    // a CommunicationError from this address write gets the OSCCAL message.
                    this.DownloadAddress3(this.CurrentPart.ProgramMem - 1);
                });
                this.RunScript(ScriptBufferReservedLocation.OSCCAL_RD);
                this.UploadData();

                var data = this.usb.USB_read_array;
                // data[3] is weighted by 256, and the result is cut to 16 bits.
                deviceBuffers.OSCCAL = (ushort)(data[2] + data[3] * 256);
                if (this.CurrentFamily.IsMSB)
                {
                    deviceBuffers.OSCCAL = deviceBuffers.OSCCAL.Reverse16Bits();
                }
                // The shift is exactly one bit whenever ProgMemShift is non-zero, and the mask is
                // always applied. Example: bytes 0x12, 0x34 give 0x3412, shifted to 0x1A09, and
                // with BlankValue 0xFFF the stored value is 0xA09.
                if (this.CurrentFamily.ProgMemShift > 0)
                {
                    deviceBuffers.OSCCAL >>= 1;
                }
                deviceBuffers.OSCCAL &= this.CurrentFamily.BlankValue;
                return (deviceBuffers.OSCCAL, this.IsStoredOSCCALValid);
            })));
        }

        public uint ReadBandGap(DeviceData deviceBuffers = null)
        {
            if (deviceBuffers == null)
            {
                deviceBuffers = this.deviceBuffers;
            }
            // Unlike ReadOSCCAL, the entry and exit scope closes before decoding; the value is the
            // two-byte word at offset 2 of the CONFIG_RD upload, with byte order set by
            // IsConfigSwapByteOrder.
            return this.WithMCLRSet(() => this.WithPowerIfShould(() =>
            {
                this.WithProgEntryAndExitScript(() =>
                {
                    this.RunScript(ScriptBufferReservedLocation.CONFIG_RD);
                    this.UploadData();
                });

                uint bandgap = this.usb.USB_read_array.GetMultibyteWord(2, this.CurrentPart.IsConfigSwapByteOrder ? EByteOrder.MSBFirst : EByteOrder.LSBFirst, 2);
                if (this.CurrentFamily.IsMSB)
                {
                    bandgap = bandgap.Reverse16Bits();
                }
                // BlankValue is applied only when ProgMemShift is non-zero, while BandGapMask
                // always is; the result goes into deviceBuffers.BandGap, which
                // WriteConfigOutsideProgMem merges back into config word 0.
                if (this.CurrentFamily.ProgMemShift > 0)
                {
                    bandgap >>= 1;
                    bandgap &= this.CurrentFamily.BlankValue;
                }
                bandgap &= this.CurrentPart.BandGapMask;
                deviceBuffers.BandGap = bandgap;
                return bandgap;
            }));
        }
        public uint? ExtractBandGapValue()
        {
            // A BandGapMask of 0 returns null without touching the device; otherwise the value is
            // read into this.deviceBuffers.
            if (this.CurrentPart.BandGapMask == 0)
            {
                return null;
            }
            return this.ReadBandGap();
        }

        /// <summary>
        /// Downloads all part scripts for current device.
        /// Called when selecting a device.
        /// </summary>
        private void DownloadCurrentPartScripts()
        {
            // The tool's script buffer and the redirect table are cleared together, so no slot
            // still points to a script from the previous part.
            byte[] commandArray = new byte[] { 171 };
            USBDebugLogger.SetOperationHint($"Clear Script Buffer");
            this.usb.WriteUSB(this.Tool, commandArray);

            //init script buffer
            for (int i = 0; i < this.scriptRedirectTable.Length; i++)
            {
                this.scriptRedirectTable[i].redirectToScriptLocation = 0;
                this.scriptRedirectTable[i].deviceFileScriptNumber = 0;
            }

            //Download Part entry script. This script can sometimes be
            //overwritten later by a family Entry script, but not always.
            if (this.CurrentFamily.ProgEntryScript != 0)
            {
                // Uses the same entry priority as VerifyDeviceID, but only when the family has a
                // ProgEntryScript at all.
                if (this.lvpEnabled && CurrentPart.LVPScript > 0)
                {
                    this.DownloadScript(ScriptBufferReservedLocation.PROG_ENTRY, CurrentPart.LVPScript);
                }
                else if (this.ApplyVppFirst && this.CurrentFamily.ProgEntryVPPScript != 0)
                {
                    this.DownloadScript(ScriptBufferReservedLocation.PROG_ENTRY, this.CurrentFamily.ProgEntryVPPScript);
                }
                else
                {
                    this.DownloadScript(ScriptBufferReservedLocation.PROG_ENTRY, this.CurrentFamily.ProgEntryScript);
                }
            }

            // Family scripts are downloaded before part scripts, each group in ascending location
            // order. A part field for the same location replaces the family's table entry, and a
            // script number already held by an earlier slot is redirected to it instead of being
            // sent again.
            foreach (var (location, scriptIndex) in FindScriptsIn(this.CurrentFamily))
            {
                this.DownloadScript(location, scriptIndex);
            }
            foreach (var (location, index) in FindScriptsIn(this.CurrentPart))
            {
                this.DownloadScript(location, index);
            }

            // The checksum the tool reports after all downloads is kept in scriptBufferChecksum.
            this.scriptBufferChecksum = this.GetScriptBufferChecksum();
        }

        private uint GetScriptBufferChecksum()
        {
            USBDebugLogger.SetOperationHint($"Script Buffer Checksum");
            this.usb.WriteUSB(this.Tool, new byte[] { 175 });
            USBDebugLogger.SetOperationHint($"Script Buffer Checksum");
            var readArray = this.usb.ReadUSB(this.Tool);
            // Bytes 1 to 4 form a big-endian value: 0x00, 0x01, 0x02, 0x03 give 0x00010203.
            return readArray[4] + ((uint)readArray[3] << 8) + ((uint)readArray[2] << 16) + ((uint)readArray[1] << 24);
        }

        /// <summary>
        /// Downloads the script to the PICkit2 Interface.
        /// </summary>
        /// <param name="scriptBufferLocation">the basic PK2 script location defined by <see cref="ScriptBufferReservedLocation"/></param>
        /// <param name="scriptArrayIndex"><see cref="DevFile.Scripts"/> script index</param>
        private void DownloadScript(ScriptBufferReservedLocation scriptBufferLocation, int scriptArrayIndex)
        {
            // The scan finds the first slot already holding the same device-file script number; if
            // that slot is another location, this location is redirected there and nothing is
            // sent. The script is downloaded into this location's own slot only when there is no
            // match or the match is this location itself.
            byte target = (byte)scriptBufferLocation;

            for (byte x = 0; x < scriptRedirectTable.Length; x++)
            {
                if (scriptArrayIndex == this.scriptRedirectTable[x].deviceFileScriptNumber)
                {
                    target = x;
                    break;
                }
            }

            this.scriptRedirectTable[(byte)scriptBufferLocation].redirectToScriptLocation = target;
            this.scriptRedirectTable[(byte)scriptBufferLocation].deviceFileScriptNumber = scriptArrayIndex;

            if ((byte)scriptBufferLocation != target)
            {
                return;
            }

            // From here the index is 0-based for the rest of the method, and the log hint adds the
            // 1 back.
            int len = DevFile.Scripts[--scriptArrayIndex].ScriptLength;

            byte[] commandArray = new byte[3 + len];
            commandArray[0] = 164;
            commandArray[1] = (byte)scriptBufferLocation;
            commandArray[2] = (byte)len;
            for (int i = 0; i < len; i++)
            {
                uint script = DevFile.Scripts[scriptArrayIndex].Script[i];
                // With FastProgramming each word is copied as its low byte. Otherwise 0xAAE7 and
                // 0xAAE8 are rewritten together with the word after them: a following low byte
                // that is non-zero and below 0xaa (0xab for 0xAAE8) keeps the op byte 0xE7 or 0xE8
                // and becomes the value plus half of it, rounded down, so 40 becomes 60. These
                // limits keep the result within a byte, since 169 gives 253 and 170 gives 255.
                if (FastProgramming)
                {
                    commandArray[3 + i] = (byte)script;
                }
                else if (script == 0xAAE7)
                {
                    uint toggle = (uint)(DevFile.Scripts[scriptArrayIndex].Script[i + 1] & 0xff);
                    if (toggle < 0xaa && toggle != 0x00)
                    {
                        commandArray[3 + i++] = (byte)script;
                        byte val = (byte)(DevFile.Scripts[scriptArrayIndex].Script[i]);
                        commandArray[3 + i] = (byte)(val + val / 2);
                    }
                    else
                    {
                        // For 0xAAE7 with a zero or out-of-range value the pair becomes 0xE8
                        // followed by 2; both branches advance i past the value word.
                        commandArray[3 + i++] = 0xE8;
                        commandArray[3 + i] = 2;
                    }
                }
                else if (script == 0xAAE8)
                {
                    uint toggle = (uint)(DevFile.Scripts[scriptArrayIndex].Script[i + 1] & 0xff);
                    if (toggle < 0xab && toggle != 0x00)
                    {
                        commandArray[3 + i++] = (byte)script;
                        byte val = (byte)(DevFile.Scripts[scriptArrayIndex].Script[i]);
                        commandArray[3 + i] = (byte)(val + val / 2);
                    }
                    else
                    {
                        // For 0xAAE8 with a zero or out-of-range value the pair becomes 0xE8
                        // followed by 0.
                        commandArray[3 + i++] = 0xE8;
                        commandArray[3 + i] = 0x00;
                    }

                }
                else
                {
                    commandArray[3 + i] = (byte)script;
                }
            }
            USBDebugLogger.SetOperationHint($"DownloadScript {commandArray[1]} {scriptArrayIndex + 1}");
            this.usb.WriteUSB(this.Tool, commandArray);
        }

        private uint GetEEBlank()
        {
            // A family BlankValue of 0xfff gives 0xfff; otherwise EEPROM words are blank at 0xffff
            // when the EEPROM address increment exceeds 1, and at 0xff otherwise.
            if (this.CurrentFamily.BlankValue != 0xfff)
            {
                return (uint)(this.CurrentFamily.EEMemAddressIncrement > 1 ? 0xffff : 0xff);
            }
            return 0xfff;
        }

        private IEnumerable<(ScriptBufferReservedLocation, ushort)> FindScriptsIn(object o)
        {
            // Uses reflection on the public fields of the given family or part object, keeps those
            // tagged with ScriptLocationAttribute that have a non-zero value, and sorts them by
            // location. Each tagged field must be a ushort, because its boxed value is unboxed
            // straight to ushort.
            return o.GetType()
                .GetFields()
                .Select(field => (field, attr: field.GetAttr<ScriptLocationAttribute>()))
                .Where(a => a.attr != null)
                .Select(a => (a, value: (ushort)a.field.GetValue(o)))
                .Where(a => a.value != 0)
                .OrderBy(a => a.a.attr.location)
                .Select(a => (a.a.attr.location, a.value));
        }

        internal void RowEraseDevice(EOpMemTypes memtypes)
        {
            if (memtypes.HasFlag(EOpMemTypes.Program))
            {
                if (CurrentPart.DebugRowEraseSize < 1)
                {
                    throw new ExitException(EExitCode.InternalError, "Attempted to row-erase a part with a RowEraseSize of zero (parts database problem)");
                }
                // Integer division: ProgramMem 8192 with a row size of 32 gives 256 rows.
                int memoryRows = (int)CurrentPart.ProgramMem / CurrentPart.DebugRowEraseSize;
                this.WithProgEntryAndExitScript(() =>
                {
                    if (CurrentPart.ProgMemWrPrepScript != 0)
                    {
                        // The write-prep script is given address 0 before the row erases when the
                        // part has one.
                        this.DownloadAddress3(0);
                        RunScript(ScriptBufferReservedLocation.PROGMEM_WR_PREP);
                    }
                    do
                    {
                        // A repetition byte of 0 is counted as DOWNLOAD_BUFFER_SIZE rows, and any
                        // smaller remainder is sent as is, so twice DOWNLOAD_BUFFER_SIZE plus 5
                        // rows runs ROW_ERASE with 0, 0, then 5. Being a do-while, the loop runs
                        // ROW_ERASE at least once even when the row count is 0.
                        if (memoryRows >= DOWNLOAD_BUFFER_SIZE)
                        {
                            this.RunScript(ScriptBufferReservedLocation.ROW_ERASE, 0);
                            memoryRows -= DOWNLOAD_BUFFER_SIZE;
                        }
                        else
                        {
                            this.RunScript(ScriptBufferReservedLocation.ROW_ERASE, memoryRows);
                            memoryRows = 0;
                        }
                    }
                    while (memoryRows > 0);
                });
                this.erasedMemories.AddFlags(EOpMemTypes.Program);
            }
            if (memtypes.HasFlag(EOpMemTypes.EEPROM))
            {
                if (CurrentPart.EERowEraseScript > 0)
                {
                    // The EEPROM row count is EEMem / EERowEraseWords, and it is sent with
                    // EEROW_ERASE in the same chunks as program memory.
                    int eeRows = CurrentPart.EEMem / CurrentPart.EERowEraseWords;
                    this.WithProgEntryAndExitScript(() =>
                    {
                        if (CurrentPart.EERdPrepScript != 0)
                        {
                            // The prep script gets the EEPROM start address the read and write
                            // paths give it: EEAddr/2 for 4 hex bytes per word, else 0.
                            this.DownloadAddress3(CurrentFamily.EEMemHexBytes == 4 ? CurrentPart.EEAddr / 2 : 0);
                            RunScript(ScriptBufferReservedLocation.EE_RD_PREP);
                        }
                        do
                        {
                            if (eeRows >= DOWNLOAD_BUFFER_SIZE)
                            {
                                this.RunScript(ScriptBufferReservedLocation.EEROW_ERASE, 0);
                                eeRows -= DOWNLOAD_BUFFER_SIZE;
                            }
                            else
                            {
                                this.RunScript(ScriptBufferReservedLocation.EEROW_ERASE, eeRows);
                                eeRows = 0;
                            }
                        }
                        while (eeRows > 0);
                    });
                }
                this.erasedMemories.AddFlags(EOpMemTypes.EEPROM);
            }
            if (memtypes.HasFlag(EOpMemTypes.ConfigWords))
            {
                if (CurrentPart.ConfigMemEraseScript > 0)
                {
                    this.WithProgEntryAndExitScript(() =>
                    {
                        if (this.CurrentPart.ProgMemWrPrepScript != 0)
                        {
                            // The config erase prepares the write at UserIDAddr, then runs the
                            // part's ConfigMemEraseScript directly by index rather than through a
                            // slot.
                            this.DownloadAddress3(CurrentPart.UserIDAddr);
                            this.RunScript(ScriptBufferReservedLocation.PROGMEM_WR_PREP);
                        }
                        this.ExecuteScript(this.CurrentPart.ConfigMemEraseScript);
                    });
                }

                this.erasedMemories.AddFlags(EOpMemTypes.ConfigWords);
            }
        }

        /// <summary>
        /// Writes the config words with word 0 temporarily set to its blank value, then restores
        /// the caller's word 0, which also drops the band-gap and MCP bits that
        /// WriteConfigOutsideProgMem merged into it. Returns the checksum of that write.
        /// </summary>
        private uint Unlock529Config(bool codeProtect, bool dataProtect)
        {
            uint configValue1 = this.deviceBuffers.ConfigWords[0];
            this.deviceBuffers.ConfigWords[0] = this.CurrentPart.ConfigBlank[0];
            uint checksumPk2Go = this.WriteConfigOutsideProgMem(codeProtect, dataProtect);
            this.deviceBuffers.ConfigWords[0] = configValue1;
            return checksumPk2Go;
        }

        private uint WriteConfigOutsideProgMem(bool codeProtect = false, bool dataProtect = false)
        {
            int configWords = this.CurrentPart.ConfigWords;
            uint checksumPk2Go = 0;
            byte[] configBuffer = new byte[configWords * 2];

            // These merges change deviceBuffers.ConfigWords[0] itself and remain after the write:
            // the BandGapMask bits are replaced by the stored BandGap, and MCP families get bits 3
            // to 13 set.
            if (this.CurrentPart.BandGapMask > 0)
            {
                this.deviceBuffers.ConfigWords[0] &= (~this.CurrentPart.BandGapMask);
                this.deviceBuffers.ConfigWords[0] |= this.deviceBuffers.BandGap;
            }

            if (this.FamilyIsMCP)
            {
                this.deviceBuffers.ConfigWords[0] |= 0b11_1111_1111_1000;
            }

            this.WithProgEntryAndExitScript(() =>
            {
                if (this.CurrentPart.ConfigWrPrepScript > 0)
                {
                    this.DownloadAddress3(0);
                    this.RunScript(PK.ScriptBufferReservedLocation.CONFIG_WR_PREP);
                }

                // Config words we write
                for (int i = 0, j = 0; i < configWords; i++)
                {
                    uint cv = this.deviceBuffers.ConfigWords[i] & this.CurrentPart.ConfigMasks[i];
                    // The Code Protect and Data Protect bits are bits of the configuration words. If
                    // the device data specify a particular config word is where these bits exist, then
                    // clear it now if the caller specifies one of these protection options should be
                    // enabled.
                    if (i == (this.CurrentPart.CPConfig - 1))
                    {
                        if (codeProtect)
                        {
                            cv &= (uint)~this.CurrentPart.CPMask;
                        }
                        if (dataProtect)
                        {
                            cv &= (uint)~this.CurrentPart.DPMask;
                        }
                    }
                    // With a ProgMemShift, bits outside the mask are set to one, the value is
                    // trimmed to BlankValue except on MCP families, and then shifted left one bit.
                    // Example: mask 0x0FFF, value 0x0ABC and BlankValue 0xFFF give 0xABC, then
                    // 0x1578.
                    if (this.CurrentFamily.ProgMemShift > 0)
                    {
                        cv |= (uint)~this.CurrentPart.ConfigMasks[i];
                        if (!this.FamilyIsMCP)
                        {
                            cv &= this.CurrentFamily.BlankValue;
                        }

                        cv <<= 1;
                    }

                    if (this.CurrentPart.IsConfigSwapByteOrder)
                    {
                        cv = ((ushort)((ushort)cv | ~this.CurrentPart.ConfigMasks[i])).SwapByteOrder();
                    }

                    if (this.CurrentFamily.IsMSB)
                    {
                        cv = cv.Reverse16Bits();
                    }

                    // Each word goes low byte first, and both bytes are added to the returned sum:
                    // 0x1578 adds 0x78 and 0x15, giving 0x8D.
                    configBuffer[j++] = (byte)(cv & 0xff);
                    configBuffer[j++] = (byte)((cv >> 8) & 0xff);
                    checksumPk2Go += configBuffer[j - 2];
                    checksumPk2Go += configBuffer[j - 1];
                }

                // The buffer is sent with one DataClrAndDownload call from offset 0, and CONFIG_WR
                // runs after it.
                this.DataClrAndDownload(configBuffer, 0);
                this.RunScript(ScriptBufferReservedLocation.CONFIG_WR);
            });

            return checksumPk2Go;
        }
    }
}
