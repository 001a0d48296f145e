using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Xml;
using Microsoft.Win32;

namespace proc_func_const
{
    public static partial class proc
    {
        #region files and folders

        public static bool CheckCreateDirectory(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path)) return false;
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>Deletes the program's temp folder (see CheckCreateTmpFile) with what it holds.</summary>
        public static void DeleteTMPDirectory()
        {
            try { if (Directory.Exists(TmpDirectory)) Directory.Delete(TmpDirectory, true); }
            catch (Exception) { }
        }

        public static bool FileCopy(string source, string dest, bool overwrite)
        {
            try { File.Copy(source, dest, overwrite); return true; }
            catch (Exception) { return false; }
        }

        /// <summary>Deletes file; with boQuiet errors are swallowed (false returned), else shown.</summary>
        public static bool FileDelete(string file, bool boQuiet)
        {
            try
            {
                if (File.Exists(file)) File.Delete(file);
                return true;
            }
            catch (Exception e)
            {
                if (!boQuiet) ShowError(e);
                return false;
            }
        }

        // Apart, so that FileDelete itself needs no PresentationFramework (it runs in protocol building under Mono).
        static void ShowError(Exception e)
        {
            ShowError(e.Message, "Ошибка");
        }

        // The dialogs of the protocol and coefficient files' Save/Load stand apart, so that those methods need
        // PresentationFramework only when a dialog is really shown.
        public static void ShowError(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>Asks whether to go on loading a file of an older version; true when the answer is No.</summary>
        public static bool OldFileDeclined(bool showModal = true)
        {
            return Declined("Ваш файл имеет старую версию. Некоторые данные могут отражаться неверно. Настоятельно рекомендуется обратиться к разработчикам для обновления файла. Продолжить загрузку файла?", showModal);
        }

        /// <summary>Asks whether to go on loading a file (Yes/No, Yes by default after 10 s); true when the answer is No.</summary>
        public static bool Declined(string text, bool showModal = true)
        {
            return MessageBoxEx.Show(text, "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, 10000, showModal) == MessageBoxResult.No;
        }

        public static string GetDirectoryName(string path)
        {
            try { return Path.GetDirectoryName(path); }
            catch (Exception) { return string.Empty; }
        }

        public static string GetFileName(string path)
        {
            try { return Path.GetFileName(path); }
            catch (Exception) { return string.Empty; }
        }

        /// <summary>The user's documents folder joined with sub ("\\Maker\\Device\\"), created.</summary>
        public static string GetMDD(string sub)
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + sub;
            CheckCreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Asks for a file to save (filter, default extension) starting in the folder last used for registry
        /// slot; remembers the choice there. Null when cancelled.
        /// </summary>
        public static string GetFilename(byte slot, string strFilter, string strExt = null, bool boOverwritePrompt = true)
        {
            string last = GetReesterData(slot) as string;
            var dlg = new Microsoft.Win32.SaveFileDialog { Filter = strFilter, DefaultExt = strExt, AddExtension = true, OverwritePrompt = boOverwritePrompt };
            if (!string.IsNullOrEmpty(last))
            {
                dlg.InitialDirectory = GetDirectoryName(last);
                dlg.FileName = GetFileName(last);
            }
            if (dlg.ShowDialog() != true) return null;
            SetReesterData(slot, dlg.FileName);
            return dlg.FileName;
        }

        /// <summary>
        /// A name for a registry slot / window number: 4 and 5 are the graph file filters, others the number.
        /// </summary>
        public static string GetNameValue(byte n)
        {
            switch (n)
            {
                case 4: return "Файлы графиков ( *.Graph )|*.Graph|Все файлы|*.*";
                case 5: return "Файлы графиков(*.Graph)|*.graph";
                default: return n.ToString();
            }
        }

        /// <summary>Writes a base64 PNG to file (a new file in the temp folder when null); its path, or null.</summary>
        public static string WritePicToDisk(string base64, string file)
        {
            try
            {
                if (file == null) file = CheckCreateTmpFile(Guid.NewGuid().ToString("N") + ".png", 0, 0);
                File.WriteAllBytes(file, System.Convert.FromBase64String(base64));
                return file;
            }
            catch (Exception) { return null; }
        }

        static string DataFile(string file)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RetomHF64");
            CheckCreateDirectory(dir);
            return Path.Combine(dir, file);
        }

        /// <summary>Saves the time witness and the versions (file LAST.ret in the user's program data).</summary>
        public static bool Save(byte[] btTime, string verProg, Version SV, Version HSV, Version HHV, string file)
        {
            try
            {
                using (var w = XmlWriter.Create(DataFile(file), new XmlWriterSettings { Indent = true }))
                {
                    w.WriteStartElement("RETOM-HF64");
                    w.WriteAttributeString("Prog", verProg ?? "");
                    w.WriteAttributeString("SV", SV?.ToString() ?? "");
                    w.WriteAttributeString("HSV", HSV?.ToString() ?? "");
                    w.WriteAttributeString("HHV", HHV?.ToString() ?? "");
                    w.WriteAttributeString("Time", btTime == null ? "" : System.Convert.ToBase64String(btTime));
                    w.WriteEndElement();
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>The time witness Save stored; false when there is none.</summary>
        public static bool Load(string file, out byte[] btTime)
        {
            btTime = null;
            try
            {
                var doc = new XmlDocument();
                doc.Load(DataFile(file));
                string t = doc.DocumentElement.GetAttribute("Time");
                if (string.IsNullOrEmpty(t)) return false;
                btTime = System.Convert.FromBase64String(t);
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>The version and address of the program's update description (an XML file with version and url).</summary>
        public static bool LoadXmlFileVersion(string file, out Version version, out Uri uri)
        {
            version = null;
            uri = null;
            try
            {
                var doc = new XmlDocument();
                doc.Load(file);
                Func<string, string> get = name => doc.SelectSingleNode("//@" + name + "|//" + name)?.InnerText?.Trim();
                version = new Version(get("version"));
                string u = get("url");
                if (!string.IsNullOrEmpty(u)) uri = new Uri(u);
                return true;
            }
            catch (Exception) { return false; }
        }

        static uint hexBase;

        /// <summary>
        /// One line of an Intel HEX flash file: data records go into data at their address (len: end of the
        /// line's data), extended address records (02, 04) set the base for the next lines. 0 when the line
        /// is good, else 1 (format) or 2 (checksum).
        /// </summary>
        public static int ParseUpdatePacket(char[] line, ref char[] data, ref int len)
        {
            string s = new string(line).Trim();
            if (s.Length == 0) return 0;
            byte[] b = s[0] == ':' ? FromHex(s.Substring(1)) : null;
            if (b == null || b.Length < 5 || b.Length != b[0] + 5) return 1;
            if (b.Aggregate(0, (a, x) => a + x) % 256 != 0) return 2;
            int n = b[0], addr = b[1] << 8 | b[2];
            switch (b[3])
            {
                case 0:
                    long at = hexBase + addr;
                    if (at + n > data.Length) return 1;
                    for (int i = 0; i < n; i++) data[at + i] = (char)b[4 + i];
                    len = (int)(at + n);
                    break;
                case 2: hexBase = (uint)((b[4] << 8 | b[5]) << 4); break;
                case 4: hexBase = (uint)((b[4] << 8 | b[5]) << 16); break;
                case 1: hexBase = 0; break;
            }
            return 0;
        }

        #endregion

        #region registry store (HKCU\ Constants.strReestr [sub], value named by the slot number)

        /// <summary>The value stored in slot (a string, or bytes when bytes were stored); null when there is none.</summary>
        public static object GetReesterData(byte slot, string sub = "")
        {
            try
            {
                using (var k = Registry.CurrentUser.OpenSubKey(Constants.strReestr + sub))
                    return k?.GetValue(slot.ToString());
            }
            catch (Exception) { return null; }
        }

        /// <summary>Stores value in slot: bytes as binary, anything else as its invariant text.</summary>
        public static bool SetReesterData(byte slot, object value, string sub = "")
        {
            try
            {
                using (var k = Registry.CurrentUser.CreateSubKey(Constants.strReestr + sub))
                {
                    if (value is byte[] b) k.SetValue(slot.ToString(), b, RegistryValueKind.Binary);
                    else k.SetValue(slot.ToString(), System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "");
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        #endregion

        #region UI helpers

        /// <summary>Refreshes fe's bound properties (all, or those that pick) from their sources, on fe's thread.</summary>
        static void UpdateBindings(FrameworkElement fe, Func<DependencyProperty, bool> pick)
        {
            if (fe == null) return;
            if (!fe.Dispatcher.CheckAccess())
            {
                fe.Dispatcher.Invoke(new Action(() => UpdateBindings(fe, pick)));
                return;
            }
            var e = fe.GetLocalValueEnumerator();
            while (e.MoveNext())
                if (pick == null || pick(e.Current.Property))
                    BindingOperations.GetBindingExpressionBase(fe, e.Current.Property)?.UpdateTarget();
        }

        /// <summary>Shows the current values of the properties fe is bound to.</summary>
        public static void UpdateDataFrameworkElement(this FrameworkElement fe) { UpdateBindings(fe, null); }

        /// <summary>Refreshes fe's bound colours (Background/Foreground).</summary>
        public static void UpdateBGDataFrameworkElement(FrameworkElement fe)
        {
            UpdateBindings(fe, p => p.Name == "Background" || p.Name == "Foreground" || p.Name == "Fill");
        }

        public static void UpdateVisibleDataFrameworkElement(FrameworkElement fe)
        {
            UpdateBindings(fe, p => p == UIElement.VisibilityProperty || p == UIElement.IsEnabledProperty);
        }

        public static void UpdateEnableFrameworkElement(FrameworkElement fe)
        {
            UpdateBindings(fe, p => p == UIElement.IsEnabledProperty);
        }

        /// <summary>Shows an exception to the developer (debug builds only call it).</summary>
        public static void ExceptionProc(Exception e)
        {
            MessageBox.Show(e.ToString(), e.GetType().Name, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>ExceptionProc on the UI thread, from any thread.</summary>
        public static void ExceptionProcInvoke(Exception e)
        {
            var app = Application.Current;
            if (app != null) app.Dispatcher.Invoke(new Action(() => ExceptionProc(e)));
            else ExceptionProc(e);
        }

        #endregion
    }
}
