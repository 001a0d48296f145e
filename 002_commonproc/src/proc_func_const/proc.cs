using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Win32;

namespace proc_func_const
{
    /// <summary>
    /// Shared helpers every part calls: bits and words, numbers with SI prefixes, files and folders,
    /// the registry store, UI updates from worker threads. Written from the callers.
    /// </summary>
    public static partial class proc
    {
        /// <summary>"No value" (what FullConvertFrom returns for bad text): callers test it against half of it, -8.98e307.</summary>
        public const double INVALID = double.MinValue;

        static readonly string[] PrefixName = { "п", "н", "мк", "м", "", "к", "М", "Г" };

        /// <summary>
        /// Scales d into [1, 1000) and returns the SI prefix that goes before the unit ("к", "М", "м", "мк"...).
        /// </summary>
        public static string ConvertTo(ref double d)
        {
            double a = Math.Abs(d);
            if (a == 0 || double.IsNaN(a) || double.IsInfinity(a)) return "";
            int i = (int)Math.Floor(Math.Log10(a) / 3) + 4;
            i = Math.Max(0, Math.Min(PrefixName.Length - 1, i));
            d /= Math.Pow(1000, i - 4);
            return PrefixName[i];
        }

        static readonly string[] Units = { "Гц", "Hz", "В", "V", "А", "A", "с", "s", "Ом", "Ohm", "дБ", "dB", "Вт", "W", "мин", "%", "°" };
        static readonly string[] Prefixes = { "мк", "u", "µ", "п", "p", "н", "n", "м", "m", "к", "k", "К", "K", "М", "M", "Г", "G" };
        static readonly double[] Factors = { 1e-6, 1e-6, 1e-6, 1e-12, 1e-12, 1e-9, 1e-9, 1e-3, 1e-3, 1e3, 1e3, 1e3, 1e3, 1e6, 1e6, 1e9, 1e9 };

        /// <summary>
        /// The multiplier of the SI prefix written after the number in s ("1.5 кГц" gives 1000, "20 мВ" 0.001,
        /// "3k" 1000); a bare unit or none gives 1.
        /// </summary>
        public static double ConvertFrom(string s)
        {
            if (string.IsNullOrEmpty(s)) return 1;
            int i = s.Length;
            while (i > 0 && !(char.IsDigit(s[i - 1]) || s[i - 1] == '.' || s[i - 1] == ',')) i--;
            string suf = s.Substring(i).Trim();
            if (suf.Length == 0) return 1;
            foreach (var u in Units)
                if (suf.StartsWith(u, StringComparison.Ordinal)) return 1;
            for (int k = 0; k < Prefixes.Length; k++)
                if (suf.StartsWith(Prefixes[k], StringComparison.Ordinal)) return Factors[k];
            return 1;
        }

        /// <summary>
        /// Keeps the characters of a number: digits, and unless boOnlyDigits also '.', ',', '-', '+' and an
        /// exponent's E between a digit and a digit or sign (as double.ToString writes "1E-05").
        /// </summary>
        public static string LeaveOnlyNumbers(string s, bool boOnlyDigits = false)
        {
            if (s == null) return string.Empty;
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                bool exp = (c == 'E' || c == 'e') && i > 0 && char.IsDigit(s[i - 1]) && i + 1 < s.Length
                    && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+');
                if (char.IsDigit(c) || (!boOnlyDigits && (c == '.' || c == ',' || c == '-' || c == '+' || exp)))
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses s in the invariant culture, a comma taken as the decimal point.
        /// </summary>
        public static bool DoubleTryParse(string s, out double d, NumberStyles ns = NumberStyles.Float)
        {
            d = 0;
            return s != null && double.TryParse(s.Replace(",", "."), ns, CultureInfo.InvariantCulture, out d);
        }

        /// <summary>
        /// A number with an optional SI prefix and unit ("1.5 кГц" gives 1500); INVALID when s holds none.
        /// </summary>
        public static double FullConvertFrom(string s)
        {
            double d;
            if (!DoubleTryParse(LeaveOnlyNumbers(s), out d)) return INVALID;
            return d * ConvertFrom(s);
        }

        /// <summary>
        /// Runs the dispatcher's pending work on this thread (as WinForms' DoEvents does). With bForce
        /// false, a call from a thread without a running dispatcher does nothing.
        /// </summary>
        public static void DoEvents(bool bForce = false)
        {
            var d = Dispatcher.FromThread(Thread.CurrentThread);
            if (d == null && !bForce) return;
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Sleeps ms milliseconds in slices of step ms; with isHand (a wait on the window's thread) the
        /// dispatcher is pumped between slices so the window stays live.
        /// </summary>
        public static void ThreadSleep(double ms, int step = 50, bool isHand = true)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            if (step <= 0) step = 1;
            while (true)
            {
                double left = (end - DateTime.Now).TotalMilliseconds;
                if (left <= 0) break;
                Thread.Sleep((int)Math.Min(step, Math.Ceiling(left)));
                if (isHand) DoEvents();
            }
        }

        static bool ProgIdRegistered(string progId)
        {
            using (var k = Registry.ClassesRoot.OpenSubKey(progId))
                return k != null;
        }

        public static bool CheckExcelInstalled()
        {
            try { return ProgIdRegistered("Excel.Application"); } catch { return false; }
        }

        public static bool CheckWordInstalled()
        {
            try { return ProgIdRegistered("Word.Application"); } catch { return false; }
        }

        /// <summary>
        /// The program's folder for temporary files, under the user's temp folder.
        /// </summary>
        public static string TmpDirectory
        {
            get { return Path.Combine(Path.GetTempPath(), "RetomHF64"); }
        }

        /// <summary>
        /// A path for a temporary file in the program's temp folder, one subfolder per program (prog) and
        /// graph type (typeGraph); the folder is created.
        /// </summary>
        public static string CheckCreateTmpFile(string fileName, byte prog = 0, byte typeGraph = 0)
        {
            string dir = Path.Combine(TmpDirectory, prog + "_" + typeGraph);
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, fileName);
        }

        /// <summary>
        /// Opens Explorer on the folder of path with the file selected.
        /// </summary>
        public static void OpenContainingFolder(string path)
        {
            try
            {
                if (File.Exists(path))
                    System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + path + "\"");
                else if (Directory.Exists(Path.GetDirectoryName(path)))
                    System.Diagnostics.Process.Start("explorer.exe", "\"" + Path.GetDirectoryName(path) + "\"");
            }
            catch (Exception) { }
        }
    }
}
