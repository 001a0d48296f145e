/*
 * Unit tests for the shared helpers: GroupMediator delivery and blocking, proc bit and word
 * packing, the frame checksum, SI prefix and dB conversions, timer counts, hex and XML attribute
 * parsing, the Rijndael and Сode16/Decode16 round trips, the registry-backed store, and
 * signal.goertzel on a generated tone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using proc_func_const;
using Xunit;

namespace Tests.P002
{
    public class MediatorTests
    {
        [Fact]
        public void DeliversToSignedOnReceiversAndNotWhileBlocked()
        {
            var m = new GroupMediator();
            var got = new List<string>();
            // Each receiver records its letter, the message, the command and the first parameter,
            // so the list shows both who got a message and in what order.
            GroupMediator.CallbackMsg a = (msg, cmd, p1, p2, p3, p4, p5, p6) => got.Add("a" + msg + "/" + cmd + p1);
            GroupMediator.CallbackMsg b = (msg, cmd, p1, p2, p3, p4, p5, p6) => got.Add("b" + msg + "/" + cmd + p1);
            m.SignOnMsg(a);
            m.SignOnMsg(b);
            m.SendMsg(10001, 1, "x");
            Assert.Equal(new[] { "a10001/1x", "b10001/1x" }, got);

            got.Clear();
            m.BlockMsg(a);
            m.SendMsg(20, 901);
            // A blocked receiver stays signed on but is skipped, and after UnblockMsg both
            // receivers get messages again.
            Assert.Equal(new[] { "b20/901" }, got);

            got.Clear();
            m.UnblockMsg(a);
            m.SendMsg(20, 902);
            Assert.Equal(2, got.Count);
        }
    }

    public class ProcTests
    {
        [Fact]
        public void BitsAndWordsPackAndUnpack()
        {
            // 1-based bits, 32 is the top bit (the revision word's DHCP flag).
            Assert.Equal(1u, proc.GetBit(0x80000000u, 32));
            Assert.Equal(0u, proc.GetBit(0x7FFFFFFFu, 32));
            // SetBit(0, 1) gives 0x01, and SetBit(0x01, 3) gives 0x01 | 0x04 = 0x05.
            // ClearBit(0x05, 1) drops bit 1 and leaves 0x04.
            Assert.Equal(0x05u, proc.SetBit(proc.SetBit(0, 1), 3));
            Assert.Equal(0x04u, proc.ClearBit(0x05, 1));

            // Make* take the low part first: the inverse of LoByte/HiByte/LoWord/HiWord.
            int v = 0x12345678;
            // lo = MakeUInt16(0x78, 0x56) = 0x5678 and hi = 0x1234, which MakeUInt32 joins back
            // into 0x12345678. Likewise MakeUInt64(2, 1) puts 1 in the high half, and
            // MakeWord(0xFE, 0xFF) gives 0xFFFE, which is -2 as a short.
            ushort lo = proc.MakeUInt16(proc.LoByte(proc.LoWord(v)), proc.HiByte(proc.LoWord(v)));
            ushort hi = proc.MakeUInt16(proc.LoByte(proc.HiWord(v)), proc.HiByte(proc.HiWord(v)));
            Assert.Equal(0x12345678u, proc.MakeUInt32(lo, hi));
            Assert.Equal(0x0000000100000002ul, proc.MakeUInt64(2, 1));
            Assert.Equal((short)-2, proc.MakeWord(0xFE, 0xFF));
            Assert.Equal((byte)0x34, ((short)0x1234).LoByte());
            Assert.Equal((byte)0x12, ((short)0x1234).HiByte());
        }

        [Fact]
        public void ChecksumOnAFrame()
        {
            // A 9-byte frame as the driver builds it (CDrvRetom.Commands.cs): checksum over the frame with the last
            // two bytes 0, then written low byte first.
            var work = new byte[] { 1, 0, 7, 0x12, 0x34, 0x56, 0x78, 0, 0 };
            ushort crc = proc.GetChecksum(work);
            // With the checksum stored low byte first in the two zeroed bytes, the checksum of the
            // full frame becomes 0. This is the test a receiver applies; flipping one bit of byte
            // 4 breaks it.
            work[7] = ((short)crc).LoByte();
            work[8] = ((short)crc).HiByte();
            Assert.Equal(0, proc.GetChecksum(work));   // the whole frame checks
            work[4] ^= 1;
            Assert.NotEqual(0, proc.GetChecksum(work)); // a changed byte does not
        }

        [Fact]
        public void SiPrefixesBothWays()
        {
            double d = 1500;
            // ConvertTo rescales the value in place and returns the prefix letter for the new
            // scale: 1500 becomes 1.5 with "к", and 0.02 becomes 20 with "м".
            Assert.Equal("к", proc.ConvertTo(ref d));
            Assert.Equal(1.5, d, 9);
            d = 0.02;
            Assert.Equal("м", proc.ConvertTo(ref d));
            Assert.Equal(20, d, 9);

            // ConvertFrom returns only the multiplier of the prefix, not the value.
            // FullConvertFrom returns the whole value and accepts a comma or a point as the
            // decimal sign, as well as exponent notation.
            Assert.Equal(1e3, proc.ConvertFrom("1.5 кГц"));
            Assert.Equal(1e6, proc.ConvertFrom("2 МГц"));
            Assert.Equal(1e-6, proc.ConvertFrom("5 мкВ"));
            Assert.Equal(1, proc.ConvertFrom("50 Гц"));     // a unit alone is no prefix
            Assert.Equal(0.02, proc.FullConvertFrom("20 мВ"), 12);
            Assert.Equal(-1500, proc.FullConvertFrom("-1,5 кГц"), 9);
            Assert.Equal(1e-5, proc.FullConvertFrom("1E-05"));          // as double.ToString writes it
            Assert.True(proc.FullConvertFrom("нет") < -8.988465674311579E+307);   // callers: "< double.MinValue / 2" is no value
        }

        [Fact]
        public void LevelsInDbBothWays()
        {
            // With one argument the result is 20·log10 of it, so 10 gives 20.
            Assert.Equal(20, proc.ConvertVTodB(10), 9);                              // a ratio
            Assert.Equal(0, proc.ConvertVTodB(Math.Sqrt(0.075), 4, 75), 9);          // 1 mW across 75 Ом is 0 dBm
            Assert.Equal(0.775, proc.ConvertVTodB(0, 103), 9);                       // 0 dBн back to volts
            Assert.Equal(0.5, proc.ConvertVTodB(proc.ConvertVTodB(0.5, 3, 75, 1, 75), 103), 12); // winAFC: V to dBн and back
            // 20·log10(1.5 / 3) = 20·log10(0.5) ≈ −6.0206.
            Assert.Equal(-6.0206, proc.ConvertVTodB(1.5, 3, 75, 3, 75), 4);          // check_05: against the generator's 3 V
            // With the same impedances, the call with 106 undoes the call with 6, to 12 decimal
            // places.
            double db = proc.ConvertVTodB(0.3, 6, 75, 1, 400);
            Assert.Equal(0.3, proc.ConvertVTodB(db, 106, 75, 1, 400), 12);
        }

        [Fact]
        public void StopwatchCountsAsMilliseconds()
        {
            // the checks show the 50 MHz timer's count in ms, less the contact delay given in seconds
            Assert.Equal(5, proc.GetTimeMS(250000), 9);
            // 250000 counts of the 50 MHz timer are 5 ms, and subtracting the 0.004 s delay (4 ms)
            // leaves 1.
            Assert.Equal(1, proc.GetTimeMS(250000, 0.004), 9);
        }

        [Fact]
        public void HexAndXmlAttributes()
        {
            // FromHex takes pairs of hex digits in either case, separated by '-' or ':'. A non-hex
            // digit or an odd number of digits gives null.
            Assert.Equal(new byte[] { 0x00, 0x1A, 0xFF }, proc.FromHex("00-1a-FF"));
            Assert.Equal(new byte[] { 0xAB, 0xCD }, proc.FromHex("AB:CD"));
            Assert.Null(proc.FromHex("0G"));
            Assert.Null(proc.FromHex("ABC"));

            var r = XmlReader.Create(new StringReader("<K Amin=\"1,25\" Kmax=\"abc\" N=\"7\"/>"));
            r.MoveToContent();
            // The TryParse readers return false both for text that does not parse and for a
            // missing attribute. Here the comma in "1,25" is taken as the decimal sign.
            Assert.True(proc.ReadDoubleTryParse(r, "Amin", out double a, NumberStyles.Number));
            Assert.Equal(1.25, a);
            Assert.False(proc.ReadDoubleTryParse(r, "Kmax", out _, NumberStyles.Number));
            Assert.False(proc.ReadDoubleTryParse(r, "Absent", out _));
            Assert.True(proc.ReadInt32TryParse(r, "N", out int n, NumberStyles.Integer));
            Assert.Equal(7, n);
        }

        [Fact]
        public void EncryptDecryptRoundTrip()
        {
            var key = new byte[16];
            var iv = new byte[16];
            var data = new byte[16];
            for (int i = 0; i < 16; i++) { key[i] = (byte)(i * 7); data[i] = (byte)i; }
            var enc = proc.EncryptBytesToBytes_Rijndael(data, key, iv);
            // The 16-byte input comes back as exactly 16 bytes, so no padding block is added, and
            // decrypting with the same key and IV restores it.
            Assert.Equal(16, enc.Length);
            Assert.NotEqual(data, enc);
            Assert.Equal(data, proc.DecryptBytesFromBytes_Rijndael(enc, key, iv));

            // The witness block: the value comes back; a block without the marks fails the type-0 check.
            byte[] block = proc.Сode16(new uint[] { 1700000000u, 5u });
            Assert.Equal(1700000000u, proc.Decode16(block, 0, out byte[] bd));
            // Decode16 returns the first value and fills bd with the decoded bytes, where the
            // second value sits in bytes 4 to 7, low byte first.
            Assert.Equal(5u, proc.MakeUInt32(proc.MakeUInt16(bd[4], bd[5]), proc.MakeUInt16(bd[6], bd[7])));
            Assert.Null(proc.Decode16(proc.Сode16(new uint[] { 1u }, 0), 0, out _));
            Assert.Null(proc.Decode16(new byte[3], 1, out _));
        }

        [Fact]
        public void RegistryStoreKeepsTextAndBytes()
        {
            proc.SetReesterData(250, true, "Tests");
            Assert.Equal("True", proc.GetReesterData(250, "Tests"));
            proc.SetReesterData(251, new byte[] { 1, 2, 3 }, "Tests");
            Assert.Equal(new byte[] { 1, 2, 3 }, proc.GetReesterData(251, "Tests"));
            Assert.Null(proc.GetReesterData(252, "Tests"));
        }
    }

    public class SignalTests
    {
        static double[] Tone(double f, double fs, int n, double amp)
        {
            var x = new double[n];
            for (int i = 0; i < n; i++) x[i] = amp * Math.Sin(2 * Math.PI * f * i / fs);
            return x;
        }

        [Fact]
        public void GoertzelFindsTheToneInBandOnly()
        {
            var x = Tone(1000, 50000, 5000, 2.0);
            // 5000 samples at 50 kHz span exactly 100 cycles of 1 kHz, so goertzel returns the
            // amplitude 2.0. At 3 kHz there are 300 whole cycles and no leakage reaches it, so the
            // result stays under 0.01. Zero samples give 0.
            Assert.Equal(2.0, common_proc.signal.goertzel(50000, 1000, x, x.Length), 2);
            Assert.True(common_proc.signal.goertzel(50000, 3000, x, x.Length) < 0.01);
            Assert.Equal(0, common_proc.signal.goertzel(50000, 1000, x, 0));
        }
    }
}
