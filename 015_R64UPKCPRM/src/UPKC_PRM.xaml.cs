/*
 * Hosts the list of checks next to a web browser pane. Selecting an item maps it to a check
 * number, finds that check's HTML page in the application folder, fills the page with values from
 * the shared Data result set and shows it, falling back to the general UPKC_PRM.html page.
 * Double-clicking an item, or pressing the start button, opens the matching check dialog modally
 * and hands it Data and the driver object. When the dialog succeeds its results are taken back;
 * Data is then saved to LAST.UPKC_PRM and the page is redrawn. Messages to the rest of the program
 * go through a mediator held in a static field, so all instances share the one set last.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Shapes;
using common_sp;
using DrvRetHF64;
using proc_func_const;

namespace R64_UPKC_PRM
{
    public partial class UPKC_PRM_SPEC_PROG
    {
        /// <summary>
        /// Every page, stylesheet and image this control loads or copies is resolved from this
        /// folder. It ends with a backslash so file names can be appended directly.
        /// </summary>
        public String stPathStartApp = AppDomain.CurrentDomain.BaseDirectory + "UPKC_PRM\\";
        /// <summary>
        /// Driver object handed to each check dialog; this code only passes it along and never
        /// assigns it.
        /// </summary>
        public object drv;
        /// <summary>
        /// Results of all checks. Each dialog receives it through SetParam, and on success its
        /// returned copy replaces it. It is then saved and used to fill the HTML pages.
        /// </summary>
        public UPKC_PRM_Param_and_Result Data;
        /// <summary>
        /// Static, so SetMediator on any instance changes the mediator used by every instance and
        /// by every check dialog created here.
        /// </summary>
        public static proc_func_const.GroupMediator mediator;

        public UPKC_PRM_SPEC_PROG()
        {
            // For any start type other than 106 the constructor stops here: the XAML is not
            // loaded, no page is shown and Data stays null.
            if (proc_func_const.proc.iTypeStartProg != 106) return;

            InitializeComponent();
            try
            {
                // The initial page is shown only if the general page exists. Any error here is
                // swallowed, so construction still goes on to create Data.
                string Html_SourcePath = String.Format("{0}UPKC_PRM.html", stPathStartApp);
                if (!String.IsNullOrEmpty(Html_SourcePath) && File.Exists(Html_SourcePath))
                {
                    wb.Source = new Uri(Html_SourcePath);
                }
            }
            catch (Exception ex)
            { }
            Data = new UPKC_PRM_Param_and_Result();

        }

        public UPKC_PRM_SPEC_PROG(proc_func_const.GroupMediator Mediator)
            : this()
        {
            // Same start-type guard as the parameterless constructor, which has already run, so
            // the mediator is stored only when the control was fully initialized.
            if (proc_func_const.proc.iTypeStartProg != 106) return;

            this.SetMediator(Mediator);
        }

        public void SetMediator(proc_func_const.GroupMediator Mediator)
        {
            mediator = Mediator;
        }

        private void lb_Список_проверок_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Resolves the selected item to its check number through GetNumberProwerka and looks for a
        /// page named after that number; for example, the seventh item, sensitivity, has number 11
        /// and loads 11.html. An existing page is passed through PrepareData so it shows current
        /// values from Data. A missing page, no selection or an item with no number shows
        /// UPKC_PRM.html. UpdateAndShowWinProtocol also calls this with null arguments, which works
        /// because neither argument is read.
        /// </summary>
        private void lb_Список_проверок_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While the control is disabled, selection changes leave the page as it is.
            if (!this.IsEnabled)
            {
                return;
            }

            String Html_SourcePath = String.Empty;
            try
            {
                if (lb_Список_проверок != null &&
                    lb_Список_проверок.SelectedIndex >= 0 &&
                    GetNumberProwerka(lb_Список_проверок.SelectedIndex) >= 0)
                {
                    //В этом случае определим выбранную проверку - что посмотреть на страничке
                    int currentCheckPage = GetNumberProwerka(lb_Список_проверок.SelectedIndex);
                    string fn = String.Format("{0}{1}.html", stPathStartApp, currentCheckPage);

                    if (!String.IsNullOrEmpty(fn) && File.Exists(fn))
                    {
                        // PrepareData returns either a filled copy or the original path, so the
                        // result is tested for existence again below.
                        Html_SourcePath = PrepareData(fn, false);
                    }
                    else
                    {
                        Html_SourcePath = String.Format("{0}UPKC_PRM.html", stPathStartApp);
                    }
                }
                else
                {
                    Html_SourcePath = String.Format("{0}UPKC_PRM.html", stPathStartApp);
                }

                // Navigation happens only if the chosen file exists; otherwise the browser keeps
                // its current page. Any exception is swallowed.
                if (!String.IsNullOrEmpty(Html_SourcePath) && File.Exists(Html_SourcePath))
                {
                    Uri to_Navigate = new Uri(Html_SourcePath);
                    wb.Navigate(to_Navigate);
                }

            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Delegates placeholder filling to proc_sp.PrepareDataHTML with the app folder and Data.
        /// If that throws, the untouched template path is returned, so the raw page is still shown.
        /// </summary>
        private string PrepareData(String path, bool boMakeFull = false)
        {
            try
            {
                return proc_sp.PrepareDataHTML(path, stPathStartApp, Data, boMakeFull);
            }
            catch (Exception ex)
            {
            }
            return path;
        }

        /// <summary>
        /// Builds a filled copy of an HTML template in dynamics\retomhf64\temp under the TEMP
        /// directory and returns its path, or returns the template path if anything fails. Each
        /// line is scanned for &lt;%...%&gt; markers, which are replaced in place from Data. The
        /// files html.css and 1.png are first copied into the same folder as the generated page.
        /// </summary>
        private string PrepareData2(String path)
        {
            try
            {
                string fnCSSind = stPathStartApp + "html.css";
                string fnGIF = stPathStartApp + "1.png";
                string fnTempDir2 = Environment.GetEnvironmentVariable("temp") + @"\dynamics\retomhf64\temp\";

                proc_func_const.proc.CheckCreateDirectory(fnTempDir2);

                if (fnTempDir2 != null)
                {
                    string fnCSSind_temp = System.IO.Path.Combine(fnTempDir2, "html.css");
                    string fnGIF_temp = System.IO.Path.Combine(fnTempDir2, "1.png");
                    proc_func_const.proc.FileCopy(fnCSSind, fnCSSind_temp, true);
                    proc_func_const.proc.FileCopy(fnGIF, fnGIF_temp, true);


                    if (File.Exists(path))
                    {
                        string pathFileName = System.IO.Path.GetFileName(path);
                        if (pathFileName != null)
                        {
                            string fn0 = System.IO.Path.Combine(fnTempDir2, pathFileName);
                            // The writer below opens the output in append mode, so any earlier
                            // copy is deleted first; otherwise the new lines would follow the old
                            // ones.
                            proc_func_const.proc.FileDelete(fn0, true);

                            StreamReader sr = null;
                            StreamWriter sw = null;

                            bool fWriteNormal;
                            try
                            {
                                // Both the template and the copy use code page 1251.
                                sr = new StreamReader(path, Encoding.GetEncoding(1251));
                                sw = new StreamWriter(fn0, true, Encoding.GetEncoding(1251));

                                String line;
                                while ((line = sr.ReadLine()) != null)
                                {

                                    int ii;
                                    string stParam = String.Empty;
                                    string stRest = String.Empty;
                                    // Marker form is <%Xn-m_fmt%>. X is a type letter (G, P or D),
                                    // n is a check number, m is a 1-based parameter or graph
                                    // index, and fmt is an optional numeric format after the
                                    // underscore.
                                    ii = line.IndexOf("<%");
                                    string stStart = String.Empty;
                                    while (ii != -1)
                                    {
                                        if (line.Length >= ii) stStart = line.Substring(0, ii);
                                        // The character after <% is the type. For G, P and D, ii
                                        // moves one extra step so that after the +2 below it
                                        // points just past the letter; in <%P11-3_0.00%> it ends
                                        // on the first 1 of 11.
                                        char cType = Char.ToUpper(line[ii + 2]);
                                        if (cType == 'G')
                                        {
                                            ii++;
                                        }
                                        else if (cType == 'P')
                                        {
                                            ii++;
                                        }
                                        else if (cType == 'D')
                                        {
                                            ii++;
                                        }
                                        ii += 2;
                                        // i2 is the first %> in the line. The text between ii and
                                        // i2 is split at the first dash into check number and
                                        // index.
                                        int i2 = line.IndexOf("%>");
                                        if (i2 != -1)
                                        {
                                            string st = line.Substring(ii, i2 - ii);
                                            int i1 = line.IndexOf("-", ii, i2 - ii);
                                            if (i1 != -1)
                                            {
                                                // An underscore after the dash ends the index and
                                                // starts the format text. So <%P11-3_0.00%> gives
                                                // st1 = 11, st2 = 3 and later st4 = 0.00.
                                                int i3 = line.IndexOf("_", i1, i2 - ii);
                                                String st1 = line.Substring(ii, i1 - ii);
                                                int i5 = (i3 != -1) ? i3 : i2;
                                                String st2 = line.Substring(i1 + 1, i5 - (i1 + 1));

                                                // Unparsable numbers leave 0. An index of 0 fails
                                                // the iParN0 > 0 test below, which leaves the marker
                                                // in the line unchanged.
                                                int iProw0 = 0;
                                                int iParN0 = 0;

                                                int next;

                                                if (int.TryParse(st1, out next))
                                                {
                                                    iProw0 = next;
                                                }

                                                if (int.TryParse(st2, out next))
                                                {
                                                    iParN0 = next;
                                                }

                                                string st3 = string.Empty;

                                                if (iProw0 >= 0 && iParN0 > 0)
                                                {
                                                    if (Data != null)
                                                    {
                                                        // The check is looked up by byNumberProv. If Data
                                                        // has no entry for it, st3 stays empty and the
                                                        // marker is replaced by nothing.
                                                        var punkt = Data.FirstOrDefault(t => t.byNumberProv == iProw0);
                                                        if (punkt != null)
                                                        {
                                                            switch (cType)
                                                            {
                                                                case 'G':
                                                                    {
                                                                        // A graph marker falls back to 1.png in the app
                                                                        // folder. Only a stored string beginning with iVBOR,
                                                                        // the start of base64 PNG data, is embedded directly
                                                                        // as a data URI.
                                                                        st3 = stPathStartApp + "1.png";
                                                                        if (punkt.CollectionGraph != null && punkt.CollectionGraph.Count > iParN0 - 1)
                                                                        {
                                                                            string stGraph = punkt.CollectionGraph[iParN0 - 1];
                                                                            if (stGraph.Length > 4 && stGraph.Substring(0, 5) == "iVBOR")
                                                                            {
                                                                                st3 = @"data:image/png;base64," + stGraph;
                                                                            }
                                                                        }
                                                                    }
                                                                    break;
                                                                case 'P':
                                                                    {
                                                                        // Index m maps to CollectionParam[m-1]; an index
                                                                        // beyond the collection leaves st3 empty.
                                                                        if (punkt.CollectionParam != null && punkt.CollectionParam.Count > iParN0 - 1)
                                                                        {
                                                                            st3 = punkt.CollectionParam[iParN0 - 1];
                                                                        }
                                                                        break;
                                                                    }
                                                            }
                                                        }
                                                    }
                                                    // Formatting applies only when a format was given
                                                    // and the marker is not a graph. Values of one
                                                    // character, or values starting with P, are kept as
                                                    // plain text.
                                                    if (i3 != -1 && cType != 'G')
                                                    {
                                                        // а теперь проверим формат        
                                                        if (st3.Length > 1 && st3[0] != 'P')
                                                        {
                                                            string st4 = line.Substring(i3 + 1, i2 - (i3 + 1));
                                                            double ddd = proc.FullConvertFrom(st3);
                                                            // A converted value at or below this threshold is
                                                            // shown as ---. A format string that ToString
                                                            // rejects leaves the value text unchanged.
                                                            if (ddd > -8.988465674311579E+307)
                                                            {
                                                                try
                                                                {
                                                                    st3 = ddd.ToString(st4);
                                                                }
                                                                catch (System.FormatException excep)
                                                                {
                                                                }
                                                            }
                                                            else
                                                            {
                                                                st3 = "---";
                                                            }
                                                        }
                                                    }
                                                    // The line is rebuilt from the text before the
                                                    // marker, the replacement and the text after %>.
                                                    if (line.Length >= i2 + 2) stRest = line.Substring(i2 + 2);
                                                    line = stStart + st3 + stRest;
                                                }

                                            }
                                            else if (cType == 'D')
                                            {
                                                // A D marker without a dash is replaced by the
                                                // application folder path.
                                                if (line.Length >= i2 + 2) stRest = line.Substring(i2 + 2);
                                                line = stStart + stPathStartApp + stRest;
                                            }


                                        }
                                        // The next search starts one character after the current
                                        // index in the rebuilt line. When the line is too short,
                                        // scanning of this line stops.
                                        ii = (line.Length > ii + 1) ? line.IndexOf("<%", ii + 1) : -1;
                                    }


                                    sw.WriteLine(line);
                                }
                                // fWriteNormal becomes true only if the whole file was copied. A
                                // read or write error is printed, and the template path is
                                // returned instead of the partial copy.
                                fWriteNormal = true;
                            }
                            catch (Exception Exc)
                            {
                                Console.WriteLine(Exc.ToString());
                                fWriteNormal = false;
                            }
                            finally
                            {
                                // Streams are closed even on error, and the writer is flushed
                                // first so that everything written so far reaches the file.
                                if (sr != null) sr.Close();
                                if (sw != null)
                                {
                                    sw.Flush();
                                    sw.Close();
                                }
                            }

                            if (fWriteNormal)
                            {
                                return fn0;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return path;
        }

        /// <summary>
        /// Selection handler that maps the list position straight to a file name, index plus 2, so
        /// the first item loads 2.html. It does not consult the item's check number and does not
        /// fill the page. A missing file leaves the current page; no selection shows UPKC_PRM.html.
        /// </summary>
        private void lb_Список_проверок_SelectionChanged_new(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsEnabled)
            {
                return;
            }

            try
            {
                if (lb_Список_проверок != null &&
                   lb_Список_проверок.SelectedIndex >= 0)
                {
                    //В этом случае определим выбранную проверку - что посмотреть на страничке
                    int currentCheckPage = lb_Список_проверок.SelectedIndex + 2;
                    string fn = String.Format("{0}{1}.html", stPathStartApp, currentCheckPage);

                    if (!String.IsNullOrEmpty(fn) && File.Exists(fn))
                    {
                        Uri to_Navigate = new Uri(fn);
                        wb.Navigate(to_Navigate);
                    }
                }
                else
                {
                    string Html_SourcePath2 = String.Format("{0}UPKC_PRM.html", stPathStartApp);
                    if (!String.IsNullOrEmpty(Html_SourcePath2) && File.Exists(Html_SourcePath2))
                    {
                        Uri to_Navigate = new Uri(Html_SourcePath2);
                        wb.Navigate(to_Navigate);
                    }
                }

            }
            catch (Exception ex)
            { }
        }


        /// <summary>
        /// Forwards a message and up to six arguments to the shared mediator. With no mediator set,
        /// the message is dropped.
        /// </summary>
        public void SendMsg(Int64 message, Int64 command,
                            object oParam1 = null, object oParam2 = null,
                            object oParam3 = null, object oParam4 = null,
                            object oParam5 = null, object oParam6 = null)
        {
            if (mediator != null)
                mediator.SendMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
        }

        private void lb_Список_проверок_TouchEnter(object sender, TouchEventArgs e)
        {
        }

        /// <summary>
        /// Запуск текущей проверки.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lb_Список_проверок_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The 10001/69 message here and the 10001/70 message at the end bracket the whole run
            // of a check.
            this.Dispatcher.Invoke(new Action(() => SendMsg(10001, 69)));
            if (lb_Список_проверок != null)
            {
                CheckMain CurrentTest = null;

                // With no selection the number is -1. That still runs the block below but matches
                // no case in the switch, so no dialog opens.
                int currentCheckPage = GetNumberProwerka(lb_Список_проверок.SelectedIndex);           
                
                // Before any check other than number 0, a check_01 is created with the current
                // Data, told to stop its threads and closed without being shown. Errors from this
                // step are ignored.
                if (currentCheckPage != 0)
                {
                    try
                    {
                        check_01 obj = new check_01(mediator);
                        obj.NumProverka = 0;
                        obj.SetParam(Data);
                        obj.RequestStopAllThread();
                        obj.Cancel = false;
                        obj.Close();
                    }
                    catch (System.Exception ex)
                    { }
                }

                // Each check number selects its dialog class, and NumProverka is set to that same
                // number. Numbers without a case leave CurrentTest null.
                switch (currentCheckPage)
                {
                    // 0.	Файл, предприятие, объект, присоединение
                    case 0: { CurrentTest = new check_01(mediator); CurrentTest.NumProverka = 0; break; }
                    case 1: { CurrentTest = new check_02(mediator); CurrentTest.NumProverka = 1; break; }
                    case 2: { CurrentTest = new check_03(mediator); CurrentTest.NumProverka = 2; break; }
                    case 4: { 
                        CurrentTest = new check_05(mediator);
                        CurrentTest.drv = this.drv;
                        CurrentTest.NumProverka = 4;
                        break; }
                    // 3.	Измерение входного сопротивления приемника
                    case 9: { 
                        CurrentTest = new check_10_new(mediator);
                        CurrentTest.drv = this.drv;
                        CurrentTest.NumProverka = 9; 
                        break; }
                    // 4.	Проверка предупредительной и аварийной сигнализации
                    case 10: {
                        CurrentTest = new check_11(mediator);
                        CurrentTest.drv = this.drv;
                        CurrentTest.NumProverka = 10;
                        break; }
                    // 6.	Проверка чувствительности ПРМ
                    case 11: { 
                        CurrentTest = new check_12(mediator);
                        CurrentTest.drv = this.drv;
                        CurrentTest.NumProverka = 11;
                        break; }
                    case 25: {
                        CurrentTest = new check_26(mediator);
                        CurrentTest.drv = this.drv;
                        CurrentTest.NumProverka = 25;
                        break; }
                    case 15: {
                        // check_16 is the only dialog that also receives the check number and the
                        // driver through its constructor.
                        CurrentTest = new check_16(mediator, 15, drv);               
                        CurrentTest.drv = this.drv;
                        CurrentTest.NumProverka = 15;
                        break; }
                    case 16: {
                        CurrentTest = new check_17(mediator);
                        CurrentTest.drv = this.drv;
                        CurrentTest.NumProverka = 16;
                        break; }
                    //40.	Проверка времени антидребезга команд
                    case 36: {
                        CurrentTest = new check_37(mediator);
                        CurrentTest.drv = this.drv;
                        CurrentTest.NumProverka = 36;
                        break; }
                }
                if (CurrentTest != null)
                {           
                    // Every dialog gets the driver here, including checks 0, 1 and 2, which the
                    // switch does not give one.
                    CurrentTest.drv = this.drv;
                    CurrentTest.SetParam(Data);
                    // The dialog is modal, so the steps below run only after it closes. Data is
                    // replaced only when the dialog reports Result true.
                    CurrentTest.ShowDialog();
                    if (CurrentTest.Result)
                    {
                        Data = CurrentTest.GetParam();
                    }
                    CurrentTest.RequestStopAllThread();
                    CurrentTest.DisableMediator();
                    CurrentTest.Cancel = false;
                    CurrentTest.Close();

                    // Data is saved after every run, whether or not the dialog succeeded. The page
                    // is then rebuilt with the new values.
                    Data.Save("LAST.UPKC_PRM");

                    UpdateAndShowWinProtocol(lb_Список_проверок.SelectedIndex);
                }
                CurrentTest = null;
            }
            this.Dispatcher.Invoke(new Action(() => SendMsg(10001, 70)));
        }

        /// <summary>
        /// Passes the app folder, Data and the check list to proc_sp.MakeFullHtml and returns its
        /// result.
        /// </summary>
        public String MakeFullHtml()
        {
            return proc_sp.MakeFullHtml(stPathStartApp, Data, lb_Список_проверок);
        }

        /// <summary>
        /// Returns the byCommand number of the list item at selectedIndex; for example, index 3
        /// gives 9. Returns -1 when the index is out of range or when ItemsSource is not a
        /// ListBoxItems_UPKC_PRM. The first item's number is 0, so only -1 means no check.
        /// </summary>
        private int GetNumberProwerka(int selectedIndex)
        {
            if (lb_Список_проверок != null && lb_Список_проверок.ItemsSource != null)
            {
                ListBoxItems_UPKC_PRM libi = lb_Список_проверок.ItemsSource as ListBoxItems_UPKC_PRM;
                if (libi != null && selectedIndex >= 0 && libi.Count > selectedIndex)
                {
                    ListBoxItemSP lbisp = libi[selectedIndex];
                    if (lbisp != null)
                    {
                        return lbisp.byCommand;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// selectedIndex is ignored: the page is rebuilt from the list's current selection by
        /// rerunning the selection handler.
        /// </summary>
        public void UpdateAndShowWinProtocol(int selectedIndex)
        {
            lb_Список_проверок_SelectionChanged(null, null);
        }

        public void RequestStopAllThread()
        {
        }

        /// <summary>
        /// The start button runs the same path as double-clicking the selected item.
        /// </summary>
        private void btnStartProverka_Click(object sender, RoutedEventArgs e)
        {
            lb_Список_проверок_MouseDoubleClick(null, null);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Data is saved on unload only while the control is enabled.
            if (this.IsEnabled)
            {
                Data.Save("LAST.UPKC_PRM");
            }
        }
    }
}
