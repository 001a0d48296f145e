/*
 * A user control that lists the checks, shows an HTML page for the selected one and opens a modal
 * check window on double-click or the start button. It does nothing unless proc.iTypeStartProg is
 * 107. Selecting a list entry turns its position into a check number with GetNumberProwerka, then
 * fills that check's "<n>.html" template from Data through proc_sp and navigates wb to it.
 * Double-clicking opens the window for that number, hands it Data, takes back its results if it
 * reports success, saves Data to "LAST.UPKC_PRD" and refreshes the page. The static mediator,
 * shared by every instance, carries the messages sent before and after a check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using DrvRetHF64;
using proc_func_const;
using common_sp;

namespace R64_UPKC_PRD
{
    public class param
    {


        public param()
        { }
    }

    /// <summary>
    /// Maps a measurement step number to its display text for a one-way binding.
    /// </summary>
    [ValueConversion(typeof(byte), typeof(string))]
    public class Step14ToSTRConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.Media.Brush brs = System.Windows.Media.Brushes.Transparent;
            // System.Convert.ToByte turns null into 0 and throws for values outside 0 to 255.
            byte byIzmStep = System.Convert.ToByte(value);
            String stResult = String.Empty;

            switch (byIzmStep)
            {
                case 1:
                    stResult = "Поиск Uч.осн, шаг U = +0.02 до замыкания D1";
                    break;
                case 2:
                    stResult = "Поиск Uч.осн, шаг U = -0.01 до размыкания D1";
                    break;
                case 3:
                    stResult = "Поиск Uч.осн, шаг U = +0.01 до замыкания D1";
                    break;
                case 4:
                    stResult = "Поиск f1";
                    break;
                case 5:
                    stResult = "Поиск f2";
                    break;
            }


            // Any step other than 1 to 5, including 0, gives an empty string.
            return stResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning null makes the conversion one-way, so a binding cannot write the text
            // back.
            return null;
        }
    }

    /// <summary>
    /// Логика взаимодействия для UPKC_PRD.xaml
    /// </summary>
    public partial class UPKC_PRD_SPEC_PROG : System.Windows.Controls.UserControl
    {
        public UPKC_PRD_Param_and_Result Data;
        public object drv;

        /// <summary>
        /// Folder under the application base directory that holds every HTML page, "html.css" and
        /// "1.png" this control uses.
        /// </summary>
        public string stPathStartApp = AppDomain.CurrentDomain.BaseDirectory + "UPKC_PRD\\";

        /// <summary>
        /// Static, so calling SetMediator on any instance replaces the mediator for all of them.
        /// </summary>
        public static GroupMediator mediator = null;

        public UPKC_PRD_SPEC_PROG()
        {
            // With any other start type the constructor returns before InitializeComponent, so the
            // control stays uninitialised and Data stays null.
            if (proc.iTypeStartProg != 107) return;

            InitializeComponent();
            //Загружаем описание программы.

            try
            {
                string pathFileApp;
                pathFileApp = String.Format("{0}UPKC_PRD.html", stPathStartApp);
                if (!String.IsNullOrEmpty(pathFileApp) && File.Exists(pathFileApp))
                {
                    // Shows the general page at start-up only if it exists, and any error is
                    // ignored so construction can go on.
                    wb.Source = new Uri(pathFileApp);
                }
            }
            catch (Exception)
            {
            }
            // Starts with an empty result set, which later checks fill in and which is saved after
            // each check.
            Data = new UPKC_PRD_Param_and_Result();
        }

        public UPKC_PRD_SPEC_PROG(GroupMediator Mediator)
            : this()
        {
            // The base constructor has already run, so this check only stops the mediator from
            // being set under another start type.
            if (proc.iTypeStartProg != 107) return;
            SetMediator(Mediator);
        }

        public void SetMediator(GroupMediator Mediator)
        {
            mediator = Mediator;
        }

        private void lb_Список_проверок_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void lb_Список_проверок_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A disabled control neither loads templates nor navigates.
            if (!this.IsEnabled) return;


            string pathFileApp = String.Empty;
            try
            {
                // The page falls back to "UPKC_PRD.html" when nothing is selected, the entry has
                // no check number, or that number has no "<n>.html" file.
                if (lb_Список_проверок != null && lb_Список_проверок.SelectedIndex >= 0 && GetNumberProwerka(lb_Список_проверок.SelectedIndex) >= 0)
                {
                    int numprov = GetNumberProwerka(lb_Список_проверок.SelectedIndex);
                    string s3 = String.Format("{0}{1}.html", stPathStartApp, numprov);
                    if (!String.IsNullOrEmpty(s3) && File.Exists(s3))
                        pathFileApp = PrepareData(s3);
                    else
                        pathFileApp = String.Format("{0}UPKC_PRD.html", stPathStartApp);
                }
                else
                {
                    pathFileApp = String.Format("{0}UPKC_PRD.html", stPathStartApp);
                }

                // Navigation happens only if the file exists, which covers both the prepared file
                // and the fallback.
                if (!String.IsNullOrEmpty(pathFileApp) && File.Exists(pathFileApp))
                {
                    Uri a = new Uri(pathFileApp);
                    wb.Navigate(a);
                }
            }
            catch (Exception e1)
            {
            }
        }


        /// <summary>
        /// Fills a page template with the current Data through proc_sp.PrepareDataHTML and returns
        /// the path of the filled file.
        /// </summary>
        private string PrepareData(string path, bool boMakeFull = false)
        {
            try
            {
                
                return proc_sp.PrepareDataHTML(path, stPathStartApp, Data, boMakeFull);


            }
            catch (Exception)
            {
                // On any error the unfilled template path is returned, so the caller can still
                // show the raw page.
                return path;
            }
        }

        /// <summary>
        /// Fills a template line by line into a copy under the temp folder and returns that copy's
        /// path, or the original path if the copy is not finished.
        /// </summary>
        private string PrepareData2(string path)
        {
            try
            {
                string localpath = stPathStartApp + "html.css";
                string localpath1 = stPathStartApp + "1.png";
                string tempsys = Environment.GetEnvironmentVariable("temp");
                string tempsys2 = String.Format("\\{0}\\retomhf64\\temp\\", "dynamics");

                // Resolves to "%temp%\dynamics\retomhf64\temp\", created if it is missing.
                string fulltemppath = tempsys + tempsys2;
                proc.CheckCreateDirectory(fulltemppath);

                if (fulltemppath != null)
                {
                    string destFile = Path.Combine(fulltemppath, "html.css");
                    string destFile1 = Path.Combine(fulltemppath, "1.png");
                    // The style sheet and default image are copied next to the filled page,
                    // overwriting older copies, so the page's relative links resolve.
                    proc.FileCopy(localpath, destFile, true);
                    proc.FileCopy(localpath1, destFile1, true);

                    if (File.Exists(path))
                    {
                        var st = Path.GetFileName(path);
                        if (st != null)
                        {
                            string destFile2 = Path.Combine(fulltemppath, st);
                            // The writer below opens in append mode, so the old copy must be
                            // deleted first or the new text would be added after it.
                            proc.FileDelete(destFile2, true);

                            StreamReader sr = null;
                            StreamWriter sw = null;
                            bool boResult = false;
                            try
                            {
                                // The template is read and written in code page 1251, so its
                                // characters pass through unchanged.
                                sr = new StreamReader(path, Encoding.GetEncoding(1251));
                                sw = new StreamWriter(destFile2, true, Encoding.GetEncoding(1251));

                                String str;
                                while ((str = sr.ReadLine()) != null)
                                {
                                    // Every "<%...%>" tag on the line is replaced in turn, and the
                                    // loop ends when no further "<%" is found.
                                    int ind = str.IndexOf("<%");
                                    string stLeft = string.Empty;
                                    string stRight = string.Empty;

                                    while (ind != -1)
                                    {
                                        //цикл по <%
                                        stLeft = String.Empty;
                                        stRight = String.Empty;
                                        if (str.Length >= ind)
                                            stLeft = str.Substring(0, ind);

                                        // The tag letter G, P or D comes right after "<%"; each
                                        // letter moves ind one place further so that the number
                                        // part starts after it.
                                        char charG = char.ToUpper(str[ind + 2]);
                                        if (charG == 'G')
                                        {
                                            ind++;
                                        }
                                        else if (charG == 'P')
                                        {
                                            ind++;
                                        }
                                        else if (charG == 'D')
                                        {
                                            ind++;
                                        }
                                        //ind2 - это для случая, когда несколько начиная с <%G1-1%> <%G1-2%>
                                        ind += 2;
                                        // Only the first "%>" on the line is found, so each pass
                                        // handles the leftmost tag because the tags before it have
                                        // already been replaced.
                                        int ind2 = str.IndexOf("%>");
                                        if (ind2 != -1)
                                        {
                                            string s2 = str.Substring(ind, ind2 - ind);
                                            // A dash splits the check number from the item number,
                                            // as in "3-2"; a tag with no dash is handled only when
                                            // it is a D tag.
                                            int ind4 = str.IndexOf("-", ind, ind2 - ind);
                                            if (ind4 != -1)
                                            {
                                                // An underscore after the dash starts a number
                                                // format, as in "3-2_F2", and the item number ends
                                                // at the underscore or else at "%>".
                                                int ind5 = str.IndexOf("_", ind4, ind2 - ind);
                                                string a1 = str.Substring(ind, ind4 - ind);
                                                int ind7 = ind5 != -1 ? ind5 : ind2;
                                                string b1 = str.Substring(ind4 + 1, ind7 - (ind4 + 1));
                                                int c1 = 0;
                                                // Numbers that do not parse stay 0, so a bad item
                                                // number fails the d1 > 0 test and the tag is left
                                                // in the text.
                                                int i; if (int.TryParse(a1, out i)) c1 = i;
                                                int d1 = 0; if (int.TryParse(b1, out i)) d1 = i;
                                                string a2 = string.Empty;
                                                if (c1 >= 0 && d1 > 0)
                                                {


                                                    if (Data != null)
                                                    {
                                                        // The first Data entry whose byNumberProv equals the
                                                        // check number is used; with no match, a P tag
                                                        // becomes empty text and a G tag becomes the default
                                                        // image.
                                                        var d2 = Data.FirstOrDefault(t => t.byNumberProv == c1);
                                                        if (d2 != null)
                                                        {
                                                            switch (charG)
                                                            {
                                                                // Item numbers start at 1, so item d1 is read from
                                                                // position d1 - 1 of the collection.
                                                                case 'G':
                                                                    a2 = stPathStartApp + "1.png";
                                                                    if (d2.CollectionGraph != null && d2.CollectionGraph.Count > d1 - 1)
                                                                    {
                                                                        string g = d2.CollectionGraph[d1 - 1];
                                                                        // A stored string that starts with that prefix is
                                                                        // embedded inline as a PNG data URI; any other value
                                                                        // keeps the local "1.png".
                                                                        if (g.Length > 4 && g.Substring(0, 5) == "iVBOR")
                                                                        {
                                                                            a2 = "data:image/png;base64," + g;
                                                                        }
                                                                    }
                                                                    break;
                                                                // P tags take the item text as it is stored, or
                                                                // empty text if the index is out of range.
                                                                case 'P':
                                                                    if (d2.CollectionParam != null && d2.CollectionParam.Count > d1 - 1)
                                                                        a2 = d2.CollectionParam[d1 - 1];
                                                                    break;
                                                            }
                                                        }
                                                    }


                                                    // Trace for "x<%P3-2_F2%>y": check 3, item 2, format
                                                    // "F2", so the value of CollectionParam[1] is parsed
                                                    // and written with two decimals between "x" and "y";
                                                    // values starting with 'P' or one character or
                                                    // shorter are left as they are.
                                                    if (ind5 != -1 && charG != 'G' && a2.Length > 1 && a2[0] != 'P')
                                                    {
                                                        //Значит есть пресision значит конвертим,если это число
                                                        string e = str.Substring(ind5 + 1, ind2 - (ind5 + 1));
                                                        double d = proc.FullConvertFrom(a2);
                                                        // A result at or below Double.MinValue / 2 counts as
                                                        // not a number, and "---" is shown instead.
                                                        if (d > Double.MinValue / 2)
                                                        {
                                                            try
                                                            {
                                                                a2 = d.ToString(e);
                                                            }
                                                            catch (FormatException)
                                                            {

                                                            }
                                                        }
                                                        else
                                                        {
                                                            a2 = "---";
                                                        }
                                                    }
                                                    if (str.Length >= ind2 + 2)
                                                    {
                                                        stRight = str.Substring(ind2 + 2);
                                                    }
                                                    // The tag and its "%>" are removed, and the value
                                                    // takes their place in the line.
                                                    str = stLeft + a2 + stRight;
                                                }
                                            }
                                            else if (charG == 'D')
                                            {
                                                // A D tag with no dash is replaced by the
                                                // application folder path, so page links can point
                                                // to files there.
                                                if (str.Length >= ind2 + 2)
                                                {
                                                    stRight = str.Substring(ind2 + 2);
                                                }
                                                str = stLeft + stPathStartApp + stRight;
                                            }
                                        }
                                        // The search goes on from just after the last tag start,
                                        // so text that was just inserted before that point is not
                                        // scanned again.
                                        ind = str.Length > ind + 1 ? str.IndexOf("<%", ind + 1) : -1;
                                    }
                                    sw.WriteLine(str);
                                }
                                // The filled copy is returned only if every line was read and
                                // written without error.
                                boResult = true;
                            }
                            catch (Exception e1)
                            {
                                Console.WriteLine(e1.ToString());
                                boResult = false;
                            }
                            finally
                            {
                                if (sr != null) sr.Close();
                                if (sw != null)
                                {
                                    sw.Flush();
                                    sw.Close();
                                }
                            }

                            if (boResult)
                                return destFile2;
                        }
                    }
                }


            }
            catch (Exception)
            {
                // Errors outside the copy loop, such as a failure to create the folder, give back
                // the original template path.
                return path;
            }
            return path;
        }


        /// <summary>
        /// Picks the page from the list position, not from the check number: position 0 opens
        /// "2.html", and position 4 opens "6.html", with no template filling.
        /// </summary>
        private void lb_Список_проверок_SelectionChanged_new(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!this.IsEnabled) return;

            try
            {
                if (lb_Список_проверок != null && lb_Список_проверок.SelectedIndex >= 0)
                {
                    string s3 = String.Format("{0}{1}.html", stPathStartApp, lb_Список_проверок.SelectedIndex + 2);
                    if (!String.IsNullOrEmpty(s3) && File.Exists(s3))
                    {
                        Uri a = new Uri(s3);
                        wb.Navigate(a);
                    }
                }
                else
                {
                    string s3 = String.Format("{0}UPKC_PRD.html", stPathStartApp);
                    if (!String.IsNullOrEmpty(s3) && File.Exists(s3))
                    {
                        Uri a = new Uri(s3);
                        wb.Navigate(a);
                    }
                }
            }
            catch (Exception e1)
            {
            }
        }



        /// <summary>
        /// Forwards to the shared mediator and does nothing when none has been set.
        /// </summary>
        public void SendMsg(Int64 message, Int64 command, object oParam1 = null, object oParam2 = null,
            object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            if (mediator != null)
                mediator.SendMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
        }

        private void lb_Список_проверок_TouchEnter(object sender, System.Windows.Input.TouchEventArgs e)
        {
        }

        private void lb_Список_проверок_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            // Message 10001 with command 69 goes out before the check runs, and command 70 goes
            // out after it, even when no window is opened.
            this.Dispatcher.Invoke(new Action(() => SendMsg(10001, 69)));
            if (lb_Список_проверок != null)
            {
                CheckMain CurrentWinProtokol = null;
                int numprov;
                // Returns -1 when nothing is selected; -1 is not a case in the switch below, so no
                // window opens.
                numprov = GetNumberProwerka(lb_Список_проверок.SelectedIndex);
                // For any number other than 0, a check_01 window is first built with Data, told to
                // stop its threads and closed, before the real window is made.
                if (numprov != 0)
                    try
                    {
                        check_01 w1 = new check_01(mediator) { NumProverka = 0 };
                        w1.SetParam(Data);
                        w1.RequestStopAllThread();
                        w1.Cancel = false;
                        w1.Close();
                    }
                    catch (Exception ee)
                    {

                    }
                // Each check number gets its own window class with NumProverka set to that number;
                // a number with no case leaves the window null.
                switch (numprov)
                {
                    case 0:
                        CurrentWinProtokol = new check_01(mediator) { NumProverka = 0 }; break;
                    case 1:
                        CurrentWinProtokol = new check_02(mediator) { NumProverka = 1 }; break;
                    case 2:
                        CurrentWinProtokol = new check_03(mediator) { NumProverka = 2 }; break;
                    case 4:
                        CurrentWinProtokol = new check_05(mediator) { drv = drv, NumProverka = 4 }; break;
                    case 5:
                        CurrentWinProtokol = new check_20(mediator) { drv = drv, NumProverka = 5 }; break;
                    case 9:
                        CurrentWinProtokol = new check_10_new(mediator) { drv = drv, NumProverka = 9 }; break;
                    case 11:
                        CurrentWinProtokol = new check_12(mediator) { drv = drv, NumProverka = 11 }; break;
                    case 14:
                        CurrentWinProtokol = new check_15(mediator) { drv = drv, NumProverka = 14 }; break;
                    case 20:
                        CurrentWinProtokol = new check_21(mediator) { drv = drv, NumProverka = 20 }; break;
                    case 19:
                        CurrentWinProtokol = new check_19(mediator) { drv = drv, NumProverka = 19 }; break;
                    case 24:
                        CurrentWinProtokol = new check_25(mediator) { drv = drv, NumProverka = 24 }; break;
                    case 25:
                        CurrentWinProtokol = new check_26(mediator) { drv = drv, NumProverka = 25 }; break;
                    case 16:
                        CurrentWinProtokol = new check_17(mediator) { drv = drv, NumProverka = 16 }; break;
                     case 17:
                        CurrentWinProtokol = new check_18(mediator) { drv = drv, NumProverka = 17 }; break;
                }
                // Saving and refreshing happen only when a window was opened.
                if (CurrentWinProtokol != null)
                {
                    CurrentWinProtokol.drv = drv;
                    CurrentWinProtokol.SetParam(Data);
                    // Blocks until the user closes the window.
                    CurrentWinProtokol.ShowDialog();

                    // Data is replaced only when the window reports success, so a cancelled check
                    // keeps the earlier results.
                    if (CurrentWinProtokol.Result)
                    {
                        Data = CurrentWinProtokol.GetParam();
                    }
                    // Threads are stopped and the mediator detached before Close, with Cancel
                    // cleared first so that the close is not blocked.
                    CurrentWinProtokol.RequestStopAllThread();
                    CurrentWinProtokol.DisableMediator();
                    CurrentWinProtokol.Cancel = false;
                    CurrentWinProtokol.Close();
                    // Results are saved after every opened check, whether it succeeded or not.
                    Data.Save("LAST.UPKC_PRD");
                    // Fills the page again so that it shows the new results.
                    UpdateAndShowWinProtocol(lb_Список_проверок.SelectedIndex);
                }
                CurrentWinProtokol = null;
            }
            this.Dispatcher.Invoke(new Action(() => SendMsg(
                10001, 70)));
        }



        public string MakeFullHtml()
        {
            return proc_sp.MakeFullHtml(stPathStartApp, Data, lb_Список_проверок);
        }

        /// <summary>
        /// Reads byCommand from the entry at that position, and it works only when ItemsSource is a
        /// ListBoxItems_UPKC_PRD.
        /// </summary>
        private int GetNumberProwerka(int selectedIndex)
        {
            if (lb_Список_проверок != null && lb_Список_проверок.ItemsSource != null)
            {
                ListBoxItems_UPKC_PRD currentListItemName = lb_Список_проверок.ItemsSource as ListBoxItems_UPKC_PRD;
                if (currentListItemName != null)
                {
                    if (selectedIndex >= 0 && currentListItemName.Count > selectedIndex)
                    {
                        ListBoxItemSP SelectedItem = currentListItemName[selectedIndex];
                        if (SelectedItem != null)
                        {
                            return SelectedItem.byCommand;
                        }
                    }
                }
            }
            // -1 covers no list, a different source type, an index out of range and a null entry.
            return -1;
        }

        public void UpdateAndShowWinProtocol(int selectedIndex)
        {
            // The index argument is ignored, and the page follows the current selection.
            lb_Список_проверок_SelectionChanged(null, null);
        }

        public void RequestStopAllThread()
        {
        }


        private void btnStartProverka_Click(object sender, RoutedEventArgs e)
        {
            // The start button runs the same path as a double-click on the current selection.
            lb_Список_проверок_MouseDoubleClick(null, null);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Keeps the latest results on disk when the control leaves the tree, unless the
            // control is disabled.
            if (!this.IsEnabled) return;
            Data.Save("LAST.UPKC_PRD");
        }




    }


    /// <summary>
    /// Fixed list of checks in display order, and the third arguments 0, 1, 2, 4, 19, 5, 24 and 20
    /// are all cases that the double-click switch handles.
    /// </summary>
    public class ListBoxItems_UPKC_PRD : List<ListBoxItemSP>
    {
        public ListBoxItems_UPKC_PRD()
            : base()
        {
            base.Add(new ListBoxItemSP("Файл, предприятие, объект, присоединение", "no", 0, 0));
            base.Add(new ListBoxItemSP("Осмотр, проверка механической части",
                           "no", 1, (byte)0));
            base.Add(new ListBoxItemSP("Проверка сопротивления изоляции",
                            "no", 2, (byte)0));
            base.Add(new ListBoxItemSP("Измерение АЧХ по входу 'Транзит'",
                            "no", 4, (byte)0));
            base.Add(new ListBoxItemSP("Определение мощности КС передатчика при работе на линию",
                           "no", 19, (byte)0));
            base.Add(new ListBoxItemSP("Проверка частоты контрольного сигнала передатчика",
                           "no", 5, (byte)0));
            base.Add(new ListBoxItemSP("Определение задержки передачи команды с момента поступления управляющего напряжения на передатчик до появления сигнала на выходе усилителя мощности",
                           "no", 24, (byte)0));
            base.Add(new ListBoxItemSP("Определение мощности на выходе передатчика на внутренней нагрузке 75 Ом",
                           "no", 20, (byte)0));
        }
    }

}
