using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Xml;
using Microsoft.Win32;
using OxyPlot;

namespace proc_func_const
{
    public static partial class proc
    {
        #region start type

        /// <summary>The program's start type (017 sets it from the start window's choice; each part's panel reads it).</summary>
        public static short iTypeStartProg;

        /// <summary>Start types: 1-9 manual and automatic modes, 100-109 the special programs (017 MainManualWindow.StartAndInstruments.cs).</summary>
        public enum TypeStartProg : byte
        {
            typeStartProgManual = 1,
            АЧХ = 2,
            Осциллограф = 3,
            Спектр = 4,
            RZ = 5,
            ФП_ВЧ_ВЧ = 6,
            AX = 7,
            FRA = 9,
            PVZUESPEC = 100,
            PVZ90SPEC = 101,
            KEDRPRMSPEC = 102,
            KEDRPRDSPEC = 103,
            ANKAPRMSPEC = 104,
            ANKAPRDSPEC = 105,
            UPKCPRMSPEC = 106,
            UPKCPRDSPEC = 107,
            PVZLSPEC = 108,
            ALVEVELSPEC = 109,
        }

        /// <summary>Measuring-cable sets of the meter windows (017), the cable index of Correct_C_Cable.</summary>
        public enum Connect { bKV75_Off = 0, bKV75_01 = 1, bKV75_01_KV75_03 = 2, bKV75_03_KV75_03 = 3 }

        /// <summary>Driver commands of the generator check (017 check_gen): 35 RMS and 72 frequency of group 121, 44 inputs of 190;
        /// the millisecond timer's group 60 and its replies on 160, as Msecundomer sends them: 113/114 the two start inputs
        /// (on 160, 114 makes both windows ask for the time), 901 start (160/901 started), 902 stop, 115 the measured time.</summary>
        public enum CD1 : long
        {
            U1_RMS = 35, SR_FOUT = 72, USO_INDIKATOR = 44, USO_AUTO_SEND_TIME = 115,
            USO_AUTO_BIT_FOR_TIME_START_1 = 113, USO_AUTO_BIT_FOR_TIME_START_2 = 114, SINTEZATOR = 901, USO_SINTEZ = 902,
        }

        /// <summary>Registry slot of the last graph file (017 AFC).</summary>
        public enum reesterTypeData : byte { iGraphFileName = 51 }

        #endregion

        #region bits and words (little-endian: the first argument of Make* is the low part)

        /// <summary>Bit n of val, 1-based (32 is the top bit of a uint): 1 or 0.</summary>
        public static uint GetBit(long val, long n) { return (uint)((val >> (int)(n - 1)) & 1); }
        public static uint SetBit(long val, long n) { return (uint)(val | (1L << (int)(n - 1))); }
        public static uint ClearBit(long val, long n) { return (uint)(val & ~(1L << (int)(n - 1))); }

        public static ushort MakeUInt16(byte lo, byte hi) { return (ushort)(lo | hi << 8); }
        public static uint MakeUInt32(ushort lo, ushort hi) { return (uint)(lo | hi << 16); }
        public static ulong MakeUInt64(uint lo, uint hi) { return lo | (ulong)hi << 32; }
        public static short MakeWord(byte lo, byte hi) { return (short)(lo | hi << 8); }

        public static byte LoByte(int v) { return (byte)(v & 0xFF); }
        public static byte HiByte(int v) { return (byte)((v >> 8) & 0xFF); }
        public static byte LoByte(this short v) { return (byte)(v & 0xFF); }
        public static byte HiByte(this short v) { return (byte)((v >> 8) & 0xFF); }
        public static ushort LoWord(int v) { return (ushort)(v & 0xFFFF); }
        public static ushort HiWord(int v) { return (ushort)((v >> 16) & 0xFFFF); }

        /// <summary>Sum of the buffer's 16-bit words in network order (byte i high, byte i+1 low; an odd last byte high), before folding.</summary>
        public static ulong Getsum(byte[] data)
        {
            ulong sum = 0;
            for (int i = 0; i < data.Length; i += 2)
                sum += (ulong)(data[i] << 8 | (i + 1 < data.Length ? data[i + 1] : 0));
            return sum;
        }

        /// <summary>
        /// The packet checksum (16-bit ones'-complement sum of the frame's words, complemented). The driver
        /// computes it with the two checksum bytes zeroed and writes it low byte first into its odd-length
        /// frames, which puts each byte where it stands in the word order; the whole frame then sums to
        /// 0xFFFF and GetChecksum of it is 0.
        /// </summary>
        public static ushort GetChecksum(byte[] data)
        {
            ulong sum = Getsum(data);
            while (sum >> 16 != 0)
                sum = (sum >> 16) + (sum & 0xFFFF);
            return (ushort)~sum;
        }

        /// <summary>Smallest power of two not below n.</summary>
        public static int Make2inX(int n)
        {
            int p = 1;
            while (p < n) p <<= 1;
            return p;
        }

        #endregion

        #region numbers

        /// <summary>v itself, or tolerance (with v's sign) when |v| is below it: a safe divisor.</summary>
        public static double CheckZero(this double v, double tolerance = 1e-12)
        {
            return Math.Abs(v) >= tolerance ? v : (v < 0 ? -tolerance : tolerance);
        }

        /// <summary>True for NaN and for the "no value" marker (&lt;= -8.98e307).</summary>
        public static bool isNAN(double v) { return double.IsNaN(v) || v <= INVALID / 2; }

        public static bool Int32TryParse(string s, out int i, NumberStyles ns = NumberStyles.Integer)
        {
            i = 0;
            return s != null && int.TryParse(s.Trim(), ns, CultureInfo.InvariantCulture, out i);
        }

        /// <summary>Reads attribute attr of the reader's element as a number; false when it is absent or bad.</summary>
        public static bool ReadDoubleTryParse(XmlReader reader, string attr, out double d, NumberStyles ns = NumberStyles.Float)
        {
            return DoubleTryParse(reader.GetAttribute(attr), out d, ns);
        }

        public static bool ReadInt32TryParse(XmlReader reader, string attr, out int i, NumberStyles ns = NumberStyles.Integer)
        {
            return Int32TryParse(reader.GetAttribute(attr), out i, ns);
        }

        /// <summary>
        /// Level conversions. type % 100 picks the scale, type &gt;= 100 converts back from dB to volts:
        /// 4 dBm at R1 (1 mW); 3 dBн, dB against U (0.775 V when U is not given or is the callers' default 1);
        /// others (0, 1, 2, 6) the power ratio of val across R1 to U across R2 in dB (R2 = R1 when not given),
        /// 20·log10(val) alone by default.
        /// </summary>
        public static double ConvertVTodB(double val, byte type = 0, double R1 = 75, double U = double.NaN, double R2 = double.NaN)
        {
            int t = type % 100;
            if (t == 3 && (double.IsNaN(U) || U == 1)) U = 0.775;
            if (double.IsNaN(U)) U = 1;
            if (double.IsNaN(R2)) R2 = R1;
            // level dB = 20·log10(V / Uref) + shift
            double Uref = U, shift = 10 * Math.Log10(R2 / R1);
            if (t == 4) { Uref = Math.Sqrt(1e-3 * R1); shift = 0; }
            else if (t == 3) shift = 0;
            if (type >= 100)
                return Uref * Math.Pow(10, (val - shift) / 20);
            return 20 * Math.Log10(Math.Max(Math.Abs(val), 1e-15) / Uref) + shift;
        }

        /// <summary>x where the line through (x1, y1) and (x2, y2) reaches y = level.</summary>
        public static double GetPointCrossZeroLineY(double x1, double y1, double x2, double y2, double level = 0)
        {
            return Math.Abs(y2 - y1) < 1e-300 ? x1 : x1 + (level - y1) * (x2 - x1) / (y2 - y1);
        }

        /// <summary>Whether segments a1-a2 and b1-b2 cross; p is the crossing point.</summary>
        public static bool Crossing(ScreenPoint a1, ScreenPoint a2, ScreenPoint b1, ScreenPoint b2, out ScreenPoint p)
        {
            p = new ScreenPoint(double.NaN, double.NaN);
            double d = (a2.X - a1.X) * (b2.Y - b1.Y) - (a2.Y - a1.Y) * (b2.X - b1.X);
            if (d == 0) return false;
            double ta = ((b1.X - a1.X) * (b2.Y - b1.Y) - (b1.Y - a1.Y) * (b2.X - b1.X)) / d;
            double tb = ((b1.X - a1.X) * (a2.Y - a1.Y) - (b1.Y - a1.Y) * (a2.X - a1.X)) / d;
            if (ta < 0 || ta > 1 || tb < 0 || tb > 1) return false;
            p = new ScreenPoint(a1.X + ta * (a2.X - a1.X), a1.Y + ta * (a2.Y - a1.Y));
            return true;
        }

        /// <summary>An axis minimum: v rounded down to its leading digit (-0.83 gives -0.9, 1234 gives 1000).</summary>
        public static double SetMin_Graph(this double v)
        {
            if (v == 0 || double.IsNaN(v) || double.IsInfinity(v)) return v;
            double step = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(v))));
            return Math.Floor(v / step) * step;
        }

        /// <summary>An axis maximum: v rounded up to its leading digit.</summary>
        public static double SetMax_Graph(this double v)
        {
            if (v == 0 || double.IsNaN(v) || double.IsInfinity(v)) return v;
            double step = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(v))));
            return Math.Ceiling(v / step) * step;
        }

        /// <summary>v with an SI prefix before unit ("1.5 кГц"); format empty gives "0.###".</summary>
        public static string ConvertDoubleToStr(double v, string format, string unit)
        {
            string pre = ConvertTo(ref v);
            return v.ToString(string.IsNullOrEmpty(format) ? "0.###" : format, CultureInfo.InvariantCulture) + " " + pre + unit;
        }

        /// <summary>Formats v as DoubleToSTRConverter_V does with parameter "format unit".</summary>
        public static object Convert(double v, string parameter, CultureInfo culture)
        {
            return new DoubleToSTRConverter_V().Convert(v, typeof(string), parameter, culture);
        }

        /// <summary>
        /// The voltage read at a meter through a measuring cable, corrected for the cable's capacitance:
        /// Ck is the cable in pF, or its index in the windows' list (1 = 144 pF, 2 = 288 pF, 3 = 152 pF;
        /// 0 none), dCin the meter's own input capacitance in pF. The generator's output resistance (iRout
        /// 1-based: 1 = 75 Ом, 2 = 600 Ом, as Gen.bRout) and the meter's input (iRin: 0 high resistance,
        /// 1 = 75 Ом, 2 = 600 Ом) with the capacitance form a low-pass whose loss at f is taken back out.
        /// </summary>
        public static double Correct_C_Cable(double f, double U, double Ck, int iRout, int iRin, double dCin = 63)
        {
            double[] Cindex = { 0, 144, 288, 152 }, Rout = { 0, 75, 600 }, Rin = { 1e6, 75, 600 };
            if (Ck < Cindex.Length) Ck = Cindex[(int)Math.Max(0, Ck)];
            if (Ck <= 0 || iRout < 1 || iRout >= Rout.Length || iRin < 0 || iRin >= Rin.Length) return U;
            double R = Rout[iRout] * Rin[iRin] / (Rout[iRout] + Rin[iRin]);
            double wRC = 2 * Math.PI * f * R * (Ck + dCin) * 1e-12;
            return U * Math.Sqrt(1 + wRC * wRC);
        }

        #endregion

        #region time

        /// <summary>Counts of the device's 50 MHz timer as milliseconds, less the contact delay dKonpens (s).</summary>
        public static double GetTimeMS(ulong counts, double dKonpens = 0)
        {
            return (counts / 50000000.0 - dKonpens) * 1000;
        }

        /// <summary>
        /// A contact's switching delay in seconds (isRezerv: given in ms, as stored in the parameter file);
        /// outside 0..0.1 s it falls back to 0.004 s.
        /// </summary>
        public static double Check_Correct_TimeK(double t, bool isRezerv)
        {
            if (isRezerv) t /= 1000;
            return t >= 0 && t <= 0.1 ? t : 0.004;
        }

        #endregion

        #region witness coding (model: 004 RetomHF64_Parameters.cs Сode16_local/Decode16_local)

        /// <summary>Encrypts 16 bytes with Rijndael (AES-128, CBC, no padding).</summary>
        public static byte[] EncryptBytesToBytes_Rijndael(byte[] data, byte[] key, byte[] iv)
        {
            using (var alg = Rijndael.Create())
            {
                alg.Padding = PaddingMode.None;
                using (var enc = alg.CreateEncryptor(key, iv))
                    return enc.TransformFinalBlock(data, 0, data.Length);
            }
        }

        /// <summary>Decrypts what EncryptBytesToBytes_Rijndael made; null when it can't.</summary>
        public static byte[] DecryptBytesFromBytes_Rijndael(byte[] data, byte[] key, byte[] iv)
        {
            try
            {
                using (var alg = Rijndael.Create())
                {
                    alg.Padding = PaddingMode.None;
                    using (var dec = alg.CreateDecryptor(key, iv))
                        return dec.TransformFinalBlock(data, 0, data.Length);
                }
            }
            catch (Exception) { return null; }
        }

        static readonly byte[] KeyWitness = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER!");

        /// <summary>Packs up to two uints (little-endian) into 16 bytes with the type-1 marks, encrypted.</summary>
        public static byte[] Сode16(uint[] ui32, int iType = 1)
        {
            var result0 = new byte[16];
            new Random().NextBytes(result0);
            if (iType == 1)
            {
                result0[8] = 20; result0[9] = 38; result0[10] = 65; result0[11] = 1;
                result0[13] = 23; result0[14] = 50; result0[15] = 1;
            }
            for (int k = 0; ui32 != null && k < Math.Min(2, ui32.Length); k++)
                BitConverter.GetBytes(ui32[k]).CopyTo(result0, 4 * k);
            return EncryptBytesToBytes_Rijndael(result0, KeyWitness, new byte[16]);
        }

        /// <summary>The first uint of a Сode16 block (bd: all 16 decoded bytes); with iType 0 the marks must match, else null.</summary>
        public static uint? Decode16(byte[] bt, int iType, out byte[] bd)
        {
            bd = null;
            if (bt == null || bt.Length != 16) return null;
            var d = DecryptBytesFromBytes_Rijndael(bt, KeyWitness, new byte[16]);
            if (d == null) return null;
            if (iType == 0 && (d[8] != 20 || d[9] != 38 || d[10] != 65 || d[11] != 1 || d[13] != 23 || d[14] != 50 || d[15] != 1))
                return null;
            bd = d;
            return MakeUInt32(MakeUInt16(d[0], d[1]), MakeUInt16(d[2], d[3]));
        }

        /// <summary>Hex text ("00-1A-2B", "00:1a:2b", "001A2B") as bytes; null when it is null or not pairs of hex digits.</summary>
        public static byte[] FromHex(string hex)
        {
            if (hex == null) return null;
            hex = hex.Replace("-", "").Replace(":", "").Replace(" ", "");
            if (hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit)) return null;
            var b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++)
                b[i] = System.Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return b;
        }

        #endregion
    }
}
