using System;

namespace PKCore
{
    /// <summary>
    /// The host-side image of a part's memories: program memory, EEPROM, config words, user IDs,
    /// OSCCAL and band gap, and which of them have been loaded (from a hex file or a setter).
    /// </summary>
    public class DeviceData
    {
        public uint[] ProgramMemory;
        public uint[] EEPromMemory;
        public uint[] ConfigWords;
        public uint[] UserIDs;
        public uint OSCCAL;
        public uint BandGap;

        /// <summary>
        /// Null until a memory is loaded.
        /// </summary>
        public PK.EOpMemTypes? MemoriesLoaded { get; private set; }

        public DeviceData(uint ProgramMem, ushort EEMem, byte ConfigWords, byte UserIDWords, uint BlankValue,
            byte EEMemAddressIncrement, byte UserIDBytes, ushort[] ConfigBlank, ushort ConfigMasks7)
        {
            uint eeBlank = BlankValue == 0xFFF ? 0xFFFu : EEMemAddressIncrement > 1 ? 0xFFFFu : 0xFFu;
            uint userIDBlank = UserIDBytes >= 4 ? BlankValue : BlankValue & (uint)((1UL << (8 * UserIDBytes)) - 1);

            ProgramMemory = Filled(ProgramMem, BlankValue);
            EEPromMemory = Filled(EEMem, eeBlank);
            this.ConfigWords = new uint[ConfigWords];
            for (int i = 0; i < ConfigWords; i++)
            {
                this.ConfigWords[i] = ConfigBlank[i];
            }
            UserIDs = Filled(UserIDWords, userIDBlank);
            // A blank OSCCAL carries the valid upper byte with an all-ones calibration value.
            OSCCAL = (uint)(ConfigMasks7 | 0xFF);
            BandGap = BlankValue;
        }

        private static uint[] Filled(uint length, uint value)
        {
            var a = new uint[length];
            for (int i = 0; i < a.Length; i++)
            {
                a[i] = value;
            }
            return a;
        }

        public bool MemoryLoaded(PK.EOpMemTypes type) => MemoriesLoaded is PK.EOpMemTypes m && (m & type) == type;

        /// <summary>
        /// Keep the old contents of the memory types in <paramref name="keep"/>; the others stay blank.
        /// </summary>
        public void CopyFrom(DeviceData old, PK.EOpMemTypes keep)
        {
            if (old == null)
            {
                return;
            }
            if (keep.HasFlag(PK.EOpMemTypes.Program)) Copy(old.ProgramMemory, ProgramMemory);
            if (keep.HasFlag(PK.EOpMemTypes.EEPROM)) Copy(old.EEPromMemory, EEPromMemory);
            if (keep.HasFlag(PK.EOpMemTypes.ConfigWords)) Copy(old.ConfigWords, ConfigWords);
            if (keep.HasFlag(PK.EOpMemTypes.UserIDs)) Copy(old.UserIDs, UserIDs);
            OSCCAL = old.OSCCAL;
            BandGap = old.BandGap;
            if (old.MemoriesLoaded is PK.EOpMemTypes loaded && (loaded & keep) != 0)
            {
                MemoriesLoaded = loaded & keep;
            }
        }

        private static void Copy(uint[] from, uint[] to) => Array.Copy(from, to, Math.Min(from.Length, to.Length));

        public void SetConfigWords(uint[] words)
        {
            Copy(words, ConfigWords);
            MarkLoaded(PK.EOpMemTypes.ConfigWords);
        }

        public void SetUserIDs(uint[] ids)
        {
            Copy(ids, UserIDs);
            MarkLoaded(PK.EOpMemTypes.UserIDs);
        }

        public void MarkLoaded(PK.EOpMemTypes type) => MemoriesLoaded = (MemoriesLoaded ?? 0) | type;
    }
}
