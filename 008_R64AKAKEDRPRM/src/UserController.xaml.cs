/*
 * Code-behind for a WPF control that shows a list of checks and, for the selected one, an HTML
 * protocol page in the web browser control wb. Selecting an item maps its list position to a check
 * number, fills that check's page template with values from the shared Data results, and navigates
 * the browser to the result. A double-click or the start button opens the matching check window as
 * a modal dialog. When the check succeeds, the window's results replace Data, and after every run
 * Data is saved and the page is refreshed. Messages sent around a run go through a static mediator
 * shared by every instance. None of this is set up unless proc.iTypeStartProg equals 102.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using DrvRetHF64;

using proc_func_const;
using common_sp;

namespace R64_AKA_KEDR_PRM
{
    public partial class AKA_KEDR_PRM_SPEC_PROG
    {
        /// <summary>
        /// Results of all checks. Each check window receives it, and it is replaced by the window's
        /// output when Result is true. It is saved to "LAST.AKA_KEDR_PRM" after each run and on
        /// unload, and it stays null if the constructor returns early.
        /// </summary>
        public AKA_KEDR_PRM_Param_and_Result Data;
        /// <summary>
        /// Handed unchanged to every check window before it is shown.
        /// </summary>
        public object drv; // драйвер (протокол)

        /// <summary>
        /// Static, so every instance shares the mediator most recently passed to SetMediator. It is
        /// also passed to each check window's constructor.
        /// </summary>
        public static proc_func_const.GroupMediator mediator;
        /// <summary>
        /// Forwards the message and all six optional parameters. When no mediator has been set, the
        /// message is dropped without error.
        /// </summary>
        public void SendMsg(long message, long command, 
            object oParam1 = null,
            object oParam2 = null,
            object oParam3 = null,
            object oParam4 = null,
            object oParam5 = null,
            object oParam6 = null)
        {
            if (mediator != null)
            {
                mediator.SendMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            }
        }
        /// <summary>
        /// The AKA_KEDR_PRM folder under the application base directory, with a trailing backslash,
        /// so page and image file names can be appended directly.
        /// </summary>
        public string stPathStartApp = String.Format("{0}AKA_KEDR_PRM\\", AppDomain.CurrentDomain.BaseDirectory);

        /// <summary>
        /// When the start type is not 102, the constructor returns before InitializeComponent,
        /// which leaves the control without its XAML content and Data null. Otherwise it shows the
        /// main page, if it exists, and creates empty results.
        /// </summary>
        public AKA_KEDR_PRM_SPEC_PROG()
        {
            if (proc.iTypeStartProg != 102)
                return; 

            InitializeComponent();

            // Any failure to build the URI or load the page is swallowed, so Data is still
            // created.
            try
            {
                string path = String.Format("{0}AKA_KEDR_PRM.html", stPathStartApp);
                if (!String.IsNullOrEmpty(path))
                {
                    if (File.Exists(path))
                    {
                        wb.Source = new Uri(path);
                    }
                }
            }
            catch (Exception)
            {
            }

            Data = new AKA_KEDR_PRM_Param_and_Result();
        }
        /// <summary>
        /// this() runs first. The 102 test is repeated here so that the mediator is stored only in
        /// that mode.
        /// </summary>
        public AKA_KEDR_PRM_SPEC_PROG(GroupMediator Mediator):this()
        {
            if (proc.iTypeStartProg != 102)
                return;

            this.SetMediator(Mediator);
        }
        public void SetMediator(GroupMediator Mediator)
        {
            mediator = Mediator;
        }

        #region События

        private void lb_Список_проверок_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Picks the page to show. A check page is used when the selected item maps to a check
        /// number and "&lt;number&gt;.html" exists; otherwise the main page is shown.
        /// UpdateAndShowWinProtocol also calls this with null arguments to refresh after a check. A
        /// disabled control ignores selection.
        /// </summary>
        private void lb_Список_проверок_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsEnabled)
                return;

            string path = string.Empty;

            try
            {
                if (lb_Список_проверок != null && lb_Список_проверок.SelectedIndex >= 0)
                {
                    // For example, the item at position 1 maps to check 2, which gives "2.html" in
                    // the app folder.
                    int id_prov = GetNumberProwerka(lb_Список_проверок.SelectedIndex);
                    if (GetNumberProwerka(lb_Список_проверок.SelectedIndex) >= 0)
                    {
                        path = String.Format("{0}{1}.html", stPathStartApp, id_prov);
                        if (!String.IsNullOrEmpty(path) && File.Exists(path))
                        {
                            // PrepareData returns the generated file's path, or the template path
                            // if generation fails. The File.Exists test further down is applied to
                            // whichever one comes back.
                            path = PrepareData(path);
                        }
                        else
                        {
                            path = String.Format("{0}AKA_KEDR_PRM.html", stPathStartApp);
                        }
                    }
                    else
                    {
                        path = String.Format("{0}AKA_KEDR_PRM.html", stPathStartApp);
                    }
                }
                else
                {
                    path = String.Format("{0}AKA_KEDR_PRM.html", stPathStartApp);
                }

                // Navigates only to an existing file. Exceptions are swallowed, so the browser
                // keeps its previous page.
                if (!String.IsNullOrEmpty(path))
                {
                    if (File.Exists(path))
                    {
                        Uri url = (new Uri(path));
                        wb.Navigate(url);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Delegates template filling to proc_sp.PrepareDataHTML with the app folder and the
        /// current Data. If it throws, the unfilled template path is returned so that it can still
        /// be shown.
        /// </summary>
        private string PrepareData(string path, bool boMakeFull = false)
        {
            try
            {
                return proc_sp.PrepareDataHTML(path, stPathStartApp, Data, boMakeFull);
            }
            catch (Exception) { return path; }
        }

        /// <summary>
        /// Fills a page template directly. It copies html.css and 1.png into
        /// %temp%\dynamics\retomhf64\temp\, then rewrites the template line by line into a file of
        /// the same name there, replacing "&lt;%...%&gt;" markers with values taken from Data. It
        /// returns the new file's path only when the whole template was processed; otherwise it
        /// returns the original path.
        /// </summary>
        private string PrepareData2(string path)
        {
            try
            {
                string stSourceFileCss = stPathStartApp + "html.css";
                string stSourceFileImg = stPathStartApp + "1.png";

                string dynPath;
                dynPath = System.Environment.GetEnvironmentVariable("temp") + "\\dynamics\\retomhf64\\temp\\";
                proc.CheckCreateDirectory(dynPath);

                if (dynPath != null)
                {
                    String fileCssdest = System.IO.Path.Combine(dynPath, "html.css");

                    String fileImgdest = System.IO.Path.Combine(dynPath, "1.png");
                    // Copies the stylesheet and image next to the generated page so that the
                    // page's relative references still resolve; existing copies are overwritten.
                    proc.FileCopy(stSourceFileCss, fileCssdest, true);
                    proc.FileCopy(stSourceFileImg, fileImgdest, true);

                    if (System.IO.File.Exists(path))
                    {
                        // достаем имя файла
                        string dethtm = System.IO.Path.GetFileName(path);
                        if (dethtm != null)
                        {
                            string dest = System.IO.Path.Combine(dynPath, dethtm);

                            // The writer below opens in append mode, so an earlier output must be
                            // deleted first or the new page would be appended to it.
                            proc.FileDelete(dest, true);

                            StreamReader sr = null;
                            StreamWriter file = null;
                            bool boResult = false;
                            try
                            {
                                // создаем потоки для чтения и записи
                                sr = new System.IO.StreamReader(path, Encoding.GetEncoding(1251));
                                // Reader and writer both use code page 1251, so Cyrillic text
                                // passes through unchanged.
                                file = new System.IO.StreamWriter(dest, true, Encoding.GetEncoding(1251));
                                // построчно считываем
                                string line;
                                // A line can hold several markers, which are processed left to
                                // right until no "<%" remains after the current position.
                                while ((line = sr.ReadLine()) != null)
                                {
                                    // A marker has the form "<%", an optional mode letter G, P or
                                    // D, a check number, "-", an index, an optional "_format", and
                                    // then "%>". For example, "<%P3-2_0.00%>" means mode P, check
                                    // 3, the second parameter, and format "0.00".
                                    int start_index_for_replace = line.IndexOf("<%");
                                    string stFirst = string.Empty;
                                    while (start_index_for_replace != -1)
                                    {
                                        string strPart4 = String.Empty;
                                        if (line.Length >= start_index_for_replace)
                                        {
                                            // Text before the marker; it is kept when the line is
                                            // rebuilt.
                                            stFirst = line.Substring(0, start_index_for_replace);
                                        }

                                        // The mode is compared case-insensitively. If "<%" ends
                                        // the line, this read goes past the end, and the exception
                                        // aborts the rewrite so that the original path is
                                        // returned.
                                        char chMode = Char.ToUpper(line[start_index_for_replace + 2]);
                                        if (chMode == 'G')
                                        {
                                            start_index_for_replace += 1;
                                        }
                                        else if (chMode == 'P')
                                        {
                                            start_index_for_replace += 1;
                                        }
                                        else if (chMode == 'D')
                                        {
                                            start_index_for_replace += 1;
                                        }
                                        // After these steps, start points past "<%" and the mode
                                        // letter, at the first character of the check number.
                                        start_index_for_replace += 2;

                                        // Searches from the start of the line, so this finds the
                                        // first "%>" anywhere in the current text.
                                        int end_index_for_replace = line.IndexOf("%>");
                                        if (end_index_for_replace != -1)
                                        {
                                            string strPart2 = line.Substring(start_index_for_replace, end_index_for_replace - start_index_for_replace);

                                            // проверяем есть ли в полученной строке "-"
                                            int indexMinus = line.IndexOf("-", start_index_for_replace,
                                                end_index_for_replace - start_index_for_replace);

                                            // Without a "-", only a D marker is replaced; other
                                            // markers without one are left as they are.
                                            if (indexMinus != -1)
                                            {
                                                //формат/индекс
                                                int indexSemicolon = line.IndexOf("_", indexMinus,
                                                    end_index_for_replace - start_index_for_replace);
                                                // The check number lies between the marker start and
                                                // the "-". The index follows the "-" and ends at "_"
                                                // if there is one, otherwise at "%>".
                                                string strP1 = line.Substring(start_index_for_replace, indexMinus - start_index_for_replace);
                                                string strP2;
                                                if (indexSemicolon != -1)
                                                {
                                                    strP2 = line.Substring(indexMinus + 1, indexSemicolon - (indexMinus + 1));
                                                }
                                                else
                                                {
                                                    strP2 = line.Substring(indexMinus + 1, end_index_for_replace - (indexMinus + 1));
                                                }


                                                // Text that fails to parse becomes 0. Because the
                                                // index must be at least 1, a marker such as
                                                // "<%P3-x%>" is left untouched.
                                                int iP1 = 0;
                                                Int32 tP1;
                                                if (Int32.TryParse(strP1, out tP1))
                                                {
                                                    iP1 = tP1;
                                                }
                                                int iP2 = 0;
                                                if (Int32.TryParse(strP2, out tP1))
                                                {
                                                    iP2 = tP1;
                                                }

                                                string stResultParam = string.Empty;

                                                if ((iP1 >= 0) && (iP2 > 0))
                                                {
                                                    if (Data != null)
                                                    {
                                                        // Takes the first record whose byNumberProv equals
                                                        // the check number. With no match, the marker is
                                                        // replaced by an empty string.
                                                        ListParamProverka temp = Data.FirstOrDefault(t => t.byNumberProv == iP1);
                                                        if (temp != null)
                                                        {
                                                            switch (chMode)
                                                            {
                                                                case 'G':
                                                                    {
                                                                        // Defaults to the placeholder image. The index is
                                                                        // 1-based, so index 1 reads CollectionGraph[0].
                                                                        stResultParam = stPathStartApp + "1.png";
                                                                        if ((temp.CollectionGraph != null) && (temp.CollectionGraph.Count > (iP2 - 1)))
                                                                        {
                                                                            String strTemp = temp.CollectionGraph[iP2 - 1];
                                                                            // "iVBOR" is the Base64 form of the start of the PNG
                                                                            // signature. The stored string is embedded as a data
                                                                            // URI only when it has that prefix; Length > 4 makes
                                                                            // Substring(0, 5) valid.
                                                                            if ((strTemp.Length > 4) && (strTemp.Substring(0, 5) == "iVBOR"))
                                                                            {
                                                                                stResultParam = "data:image/png;base64," + strTemp;
                                                                            }
                                                                        }
                                                                        break;
                                                                    }
                                                                case 'P':
                                                                    {
                                                                        // The index is 1-based; a missing collection or an
                                                                        // index out of range leaves the value empty.
                                                                        if ((temp.CollectionParam != null) && (temp.CollectionParam.Count > (iP2 - 1)))
                                                                        {
                                                                            stResultParam = temp.CollectionParam[iP2 - 1];
                                                                        }
                                                                        break;
                                                                    }
                                                            }
                                                        }
                                                    }


                                                    // Formatting applies only with a "_format" part,
                                                    // outside G mode, and to a value longer than one
                                                    // character that does not begin with 'P'. A
                                                    // converted value at or below Double.MinValue / 2 is
                                                    // shown as "---". An invalid format string leaves
                                                    // the raw text in place. For example, "12.5" with
                                                    // "0.00" becomes "12.50", using the current
                                                    // culture's decimal separator.
                                                    if ((indexSemicolon != -1) && (chMode != 'G') &&
                                                        (stResultParam.Length > 1) && (stResultParam[0] != 'P'))
                                                    {
                                                        string strP3 = line.Substring(indexSemicolon + 1,
                                                            end_index_for_replace - (indexSemicolon + 1));
                                                        double d = proc.FullConvertFrom(stResultParam);
                                                        if (d > Double.MinValue / 2)
                                                        {
                                                            try
                                                            {
                                                                stResultParam = d.ToString(strP3);
                                                            }
                                                            catch (System.FormatException) { }
                                                        }
                                                        else
                                                        {
                                                            stResultParam = "---";
                                                        }
                                                    }

                                                    // Text after "%>" is appended after the replacement
                                                    // value to rebuild the line.
                                                    if (line.Length >= (end_index_for_replace + 2))
                                                    {
                                                        strPart4 = line.Substring(end_index_for_replace + 2);
                                                    }

                                                    line = stFirst + stResultParam + strPart4;
                                                }
                                            }
                                            else
                                            {
                                                // A D marker without a "-" is replaced by the app
                                                // folder path. For example, "<%D%>img.png" becomes
                                                // the folder path followed by "img.png".
                                                if (chMode == 'D')
                                                {
                                                    if (line.Length >= (end_index_for_replace + 2))
                                                    {
                                                        strPart4 = line.Substring(end_index_for_replace + 2);
                                                    }
                                                    line = stFirst + stPathStartApp + strPart4;
                                                }
                                            }
                                        }


                                        // The next search starts one character past the current
                                        // position in the rebuilt line, so a marker left unchanged
                                        // is skipped.
                                        start_index_for_replace = line.Length > (start_index_for_replace + 1)
                                            ? line.IndexOf("<%", start_index_for_replace + 1)
                                            : -1;
                                    }
                                    // Each line is written whether or not it held any markers.
                                    file.WriteLine(line);
                                }
                                boResult = true;
                            }
                            catch (Exception e)
                            {
                                // On an error the output file may be partly written, but boResult
                                // stays false and the template path is returned.
                                Console.WriteLine(e.ToString());
                                boResult = false;
                            }
                            finally
                            {
                                // Both streams are closed on every path, and the writer is flushed
                                // first so that buffered lines reach the file.
                                if (sr != null)
                                    sr.Close();
                                if (file != null)
                                {
                                    file.Flush();
                                    file.Close();
                                }
                            }
                            if (boResult)
                                return dest;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Also covers failures in the directory and file-copy steps before any rewriting.
                return path;
            }
            return path;
        }

        /// <summary>
        /// Navigates straight to "&lt;position + 2&gt;.html" without filling the template. For
        /// example, position 0 opens "2.html". With no selection, the main page is opened.
        /// </summary>
        private void lb_Список_проверок_SelectionChanged_new(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsEnabled)
                return;

            try
            {
                if (lb_Список_проверок != null && lb_Список_проверок.SelectedIndex >= 0)
                {
                    string path = String.Format("{0}{1}.html", stPathStartApp, lb_Список_проверок.SelectedIndex+2);
                    if (!String.IsNullOrEmpty(path))
                    {
                        if (File.Exists(path))
                        {
                            Uri url = (new Uri(path));
                            wb.Navigate(url);
                        }
                    }
                }
                else
                {
                    string path = String.Format("{0}AKA_KEDR_PRM.html", stPathStartApp);
                    if (!String.IsNullOrEmpty(path))
                    {
                        if (File.Exists(path))
                        {
                            Uri url = (new Uri(path));
                            wb.Navigate(url);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        private void lb_Список_проверок_TouchEnter(object sender, TouchEventArgs e)
        {
            
        }

        /// <summary>
        /// Builds the complete report through proc_sp from the app folder, Data and the check list,
        /// and returns whatever that call produces.
        /// </summary>
        public string MakeFullHtml()
        {

                // Окончание создания HTML-страницы

                return proc_sp.MakeFullHtml(stPathStartApp, Data, lb_Список_проверок);
        }

        /// <summary>
        /// Maps a list position to the byCommand of the item at that position. It returns -1 when
        /// the list is missing, when ItemsSource is not a ListBoxItems_AKA_KEDR_PRM, when the
        /// position is out of range, or when the item is null.
        /// </summary>
        private int GetNumberProwerka(int selectedIndex)
        {
            if (lb_Список_проверок != null && lb_Список_проверок.ItemsSource != null)
            {
                var items = lb_Список_проверок.ItemsSource as ListBoxItems_AKA_KEDR_PRM;

                if (items != null && selectedIndex >= 0 && items.Count > selectedIndex)
                {
                    var _byte = items[selectedIndex];
                    if (_byte != null)
                    {
                        return _byte.byCommand;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Двойной щелчок мыши на списке проверок - запуск проверки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lb_Список_проверок_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Sent before the check window opens. Command 70 is sent at the end whether or not a
            // window was shown.
            Dispatcher.Invoke(new Action(() =>
            {
                SendMsg(10001, 69);
            }));

            if (lb_Список_проверок != null)
            {
                CheckMain CheckWinPribor = null;

                // Определяем какую вызывать окно прибора
                switch (GetNumberProwerka(lb_Список_проверок.SelectedIndex))
                {
                    case 0:
                    {
                        CheckWinPribor = new R64_AKA_KEDR_PRM.check_01(mediator) {NumProverka = 0};
                        break;
                    }
                    case 2:
                    {
                        CheckWinPribor = new R64_AKA_KEDR_PRM.check_03(mediator) {NumProverka = 2};
                        break;
                    }
                    case 3:
                    {
                        CheckWinPribor = new R64_AKA_KEDR_PRM.check_04(mediator) {drv = drv, NumProverka = 3};
                        break;
                    }
                    case 4:
                    {
                        CheckWinPribor = new R64_AKA_KEDR_PRM.check_05(mediator) {drv = drv, NumProverka = 4};
                        break;
                    }
                    case 9:
                    {
                        CheckWinPribor = new R64_AKA_KEDR_PRM.check_10_new(mediator) {drv = drv, NumProverka = 9};
                        break;
                    }
                    case 11:
                    {
                        CheckWinPribor = new R64_AKA_KEDR_PRM.check_12_oscil(mediator) {drv = drv, NumProverka = 11};
                        break;
                    }
                    case 12:
                    {
                        CheckWinPribor = new R64_AKA_KEDR_PRM.check_13_oscil(mediator) {drv = drv, NumProverka = 12};
                        break;
                    }
                    case 15:
                    {
                        CheckWinPribor = new check_16(mediator) {drv = drv, NumProverka = 15};
                        break;
                    }

                    case 16:
                        {
                            CheckWinPribor = new check_17(mediator) { drv = drv, NumProverka = 16 };
                            break;
                        }
                    case 17:
                    {
                        CheckWinPribor = new check_18(mediator) {drv = drv, NumProverka = 17};
                        break;
                    }
                    case 36:
                        {
                            CheckWinPribor = new check_37(mediator) { drv = drv, NumProverka = 36 };
                            break;
                        }

                    default:

                        break;
                }

                if (CheckWinPribor != null)
                {

                    // Set for every window here, including those whose initializers do not set
                    // drv.
                    CheckWinPribor.drv = drv;
                    // The window receives the current Data, and ShowDialog blocks until it closes.
                    CheckWinPribor.SetParam(Data);
                    CheckWinPribor.ShowDialog();

                    // Если результат проверки корректен, то обновляем 
                    // список проверок и WebBrowser
                    if (CheckWinPribor.Result)
                    {
                        // On a failed or cancelled check, the earlier Data is kept.
                        Data = CheckWinPribor.GetParam();
                    }
                    // Worker threads are stopped and the mediator is detached before Cancel is
                    // cleared and the window is closed.
                    CheckWinPribor.RequestStopAllThread();
                    CheckWinPribor.DisableMediator();
                    CheckWinPribor.Cancel = false;
                    CheckWinPribor.Close();

                    // Saved after every run, whether or not the check succeeded.
                    Data.Save("LAST.AKA_KEDR_PRM");

                    // Regenerates and shows the protocol page for the current selection, so the
                    // new results appear.
                    UpdateAndShowWinProtocol(lb_Список_проверок.SelectedIndex);
                }

                CheckWinPribor = null;
            }
            Dispatcher.Invoke(new Action(() =>
            {
                SendMsg(10001, 70);
            }));
        }
        /// <summary>
        /// The argument is ignored; the refresh always uses the list's current selection.
        /// </summary>
        public void UpdateAndShowWinProtocol(int selectedIndex)
        {
            lb_Список_проверок_SelectionChanged(null, null);
        }

        public void RequestStopAllThread()
        {
            
        }

        /// <summary>
        /// Runs the same path as a double-click; the null sender and arguments are not used there.
        /// </summary>
        private void btnStartProverka_Click(object sender, RoutedEventArgs e)
        {
            lb_Список_проверок_MouseDoubleClick(null, null);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Saves the results on unload, but only while the control is enabled.
            if (this.IsEnabled)
            {
                Data.Save("LAST.AKA_KEDR_PRM");
            }
        }
    }

    /// <summary>
    /// The order of the entries defines the list positions. The third constructor argument matches
    /// the check numbers used by the double-click switch; for example, position 3 carries 9.
    /// </summary>
    public class ListBoxItems_AKA_KEDR_PRM : List<ListBoxItemSP>
    {
        public ListBoxItems_AKA_KEDR_PRM()
        {
            this.Add(new ListBoxItemSP("Файл, предприятие, объект, присоединение", "no", 0, 0));
            this.Add(new ListBoxItemSP("Проверка изоляции поста", "no", 2, 0));
            this.Add(new ListBoxItemSP("Напряжения источников", "no", 3, 0));
            this.Add(new ListBoxItemSP("Характеристика входного сопротивления поста", "no", 9, 0));
            this.Add(new ListBoxItemSP("Проверка линейного фильтра", "no", 4, 0));
            this.Add(new ListBoxItemSP("Параметры команд", "no", 16, 0));
            this.Add(new ListBoxItemSP("Проверка напряжений чувствительности и предупреждения", "no", 11, 0));
            this.Add(new ListBoxItemSP("Граничные частоты команд", "no", 17, 0));
            this.Add(new ListBoxItemSP("Проверка избирательности приемника", "no", 12, 0));
            this.Add(new ListBoxItemSP("Амплитудная характеристика", "no", 15, 0));
            this.Add(new ListBoxItemSP("Проверка времени антидребезга команд", "no", 36, 0));
        }
    }
}
