/*
 * Checks the byte, word, flag and text helpers that the device jobs rely on. Each fact calls a
 * helper directly with fixed input and compares the result against a worked value, with no shared
 * state and no programmer involved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using infinity.helpers;
using PKCore;
using Xunit;

namespace Tests
{
    /// <summary>The byte, word and operand rules of 004 that the device jobs rest on.</summary>
    public class HelperTests
    {
        [Fact]
        public void MultibyteWordsReadInEitherByteOrder()
        {
            // The word sits in the bytes 0xE4 and 0x3F at indexes 2 and 3, so low byte first gives
            // 0x3FE4 and high byte first gives 0xE43F; the leading 0 and 3 are not part of it.
            var reply = new byte[] { 0, 3, 0xE4, 0x3F };
            Assert.Equal(0x3FE4u, reply.GetMultibyteWord(2, Extensions.EByteOrder.LSBFirst, 2));
            Assert.Equal(0xE43Fu, reply.GetMultibyteWord(2, Extensions.EByteOrder.MSBFirst, 2));
            Assert.Equal(new byte[] { 0x34, 0x12, 0, 0 }, "0x1234".TryParseBytes(4));   // little-endian: the padding is high bytes
        }

        [Fact]
        public void WordBitsReverseAndBytesSwap()
        {
            // Bit 0 of the 16-bit value moves to bit 15, so 1 becomes 0x8000.
            Assert.Equal(0x8000u, 1u.Reverse16Bits());
            Assert.Equal((ushort)0x3412, ((ushort)0x1234).SwapByteOrder());
        }

        [Fact]
        public void OperandLettersCombineInAnyCaseAndABadOneFails()
        {
            // Each letter sets one flag and the flags are ORed together, so mixed case and any
            // order give the same set.
            Assert.Equal(PK.EOpMemTypes.Program | PK.EOpMemTypes.EEPROM | PK.EOpMemTypes.ConfigWords | PK.EOpMemTypes.UserIDs,
                Helpers.ParseCmdLineCharEnum<PK.EOpMemTypes>("pEcS".ToCharArray()));
            Assert.Equal(EOnExit.Vdd_On | EOnExit.MCLR_On, Helpers.ParseCmdLineCharEnum<EOnExit>("vm".ToCharArray()));
            char bad = ' ';
            // The callback is handed the rejected letter, here X after a valid P, before
            // ArgumentException is thrown, which is what lets a caller name it.
            Assert.Throws<ArgumentException>(() => Helpers.ParseCmdLineCharEnum<PK.EOpMemTypes>("PX".ToCharArray(), c => bad = c));
            Assert.Equal('X', bad);
        }

        [Fact]
        public void DataStoreClonesItsValuesAndReadsBackANull()
        {
            // A null value must come back out of the store as null, not as a default.
            var config = new GUICore.WatchConfig { HexFile = "a.hex", HEFValue = null };
            Assert.Null(config.HEFValue);
            Assert.Equal("a.hex", CloneAttribute.Clone(config).HexFile);   // the store is a private member of the base class
        }

        [Fact]
        public void ProjectFileResolverReadsGenericTypesOfTwoArgumentsAndNestedOnes()
        {
            var value = new Dictionary<string, List<int>> { ["a"] = new List<int> { 1 } };
            // The root type is object, so the dictionary and its nested list type can only be
            // named and found through the resolver; object references are preserved and the graph
            // size is not limited.
            var dcs = new DataContractSerializer(typeof(object), null, int.MaxValue, false, true, null, new EverythingDataContractResolver(value.GetType()));
            var stream = new MemoryStream();
            dcs.WriteObject(stream, value);
            stream.Position = 0;
            Assert.Equal(value, dcs.ReadObject(stream));
        }

        [Fact]
        public void ExitExceptionTextCarriesCodeDescriptionAndMessage()
        {
            // The string conversion gives the exit code number and its description, then a newline
            // and the message when one is given.
            Assert.Equal("Error 11: Verification Failed", (string)new ExitException(EExitCode.VerificationFailed));
            Assert.Equal("Error 1: Incorrect Argument\nNo input filename specified",
                (string)new ExitException(EExitCode.ArgumentError, "No input filename specified"));
        }
    }
}
