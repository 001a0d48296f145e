/*
 * Hosts the check list and a web browser that shows protocol pages for the ALVEVEL_P3CK checks.
 * Selecting an entry turns its list index into a check code, fills the template "{code}.html" with
 * the results in Data and shows it, or falls back to ALVEVEL_P3CK.html. Double-clicking, or
 * pressing the start button, opens a modal window chosen by that code and hands it Data. When the
 * window reports Result it takes the data back, then saves it to LAST.ALVEVEL_P3CK and refreshes
 * the page. A static mediator shared by all instances carries messages out. Both constructors do
 * nothing unless proc.iTypeStartProg is 109.
 */
#region

using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using DrvRetHF64;
using common_sp;
using proc_func_const;

#endregion

namespace R64_ALVEVEL_P3CK
{
    #region ALVEVEL_P3CK_SPEC_PROG : UserControl

    /// <summary>
    ///     Логика взаимодействия для ALVEVEL_P3CK.xaml
    /// </summary>
    public partial class ALVEVEL_P3CK_SPEC_PROG
    {

        /// <summary>
        /// Results of all checks. Each dialog replaces the whole object through GetParam, and the
        /// page-filling methods read it. It is null when the constructor returned early.
        /// </summary>
        public ALVEVEL_P3CK_Param_and_Result Data;
        /// <summary>
        /// Passed untyped to every check window. It stays null unless something outside sets it
        /// before a dialog is opened.
        /// </summary>
        public object drv = null;


        /// <summary>
        /// Templates, html.css and 1.png are expected in the ALVEVEL_P3CK subfolder next to the
        /// executable. The trailing backslash is needed because the paths below are built by plain
        /// concatenation.
        /// </summary>
        public string stPathStartApp = string.Concat(AppDomain.CurrentDomain.BaseDirectory, @"ALVEVEL_P3CK\");

        /// <summary>
        /// Static, so SendMsg in every instance uses whatever mediator the last SetMediator call
        /// stored.
        /// </summary>
        public static GroupMediator mediator;

        /// <summary>
        /// When the start type is not 109 the constructor returns before InitializeComponent, so
        /// the browser, the list box and Data all stay unset. Otherwise it shows the start page if
        /// the file exists. Any exception there is ignored and leaves the browser blank, and Data
        /// is still created afterwards.
        /// </summary>
        public ALVEVEL_P3CK_SPEC_PROG()
        {
            if (proc.iTypeStartProg != 109) return;
            InitializeComponent();
            //лист интернета
            try
            {
                var st = string.Format("{0}ALVEVEL_P3CK.html", stPathStartApp);
                if (!string.IsNullOrEmpty(st) && File.Exists(st))
                {
                    wb.Source = new Uri(st);
                }

            }
            catch (Exception)
            {
            }

            Data = new ALVEVEL_P3CK_Param_and_Result();
        }

        /// <summary>
        /// Runs this() first, so the same start-type check and setup happen before the mediator is
        /// stored.
        /// </summary>
        public ALVEVEL_P3CK_SPEC_PROG(GroupMediator Mediator):this()
        {
            if (proc.iTypeStartProg != 109) return;
            SetMediator(Mediator);
        }
        /// <summary>
        /// Установка медиатора
        /// </summary>
        /// <param name="Mediator">Медиатор</param>
        public void SetMediator(GroupMediator Mediator)
        {
            // Overwrites the static field, so the change reaches every instance of the control.
            mediator = Mediator;
        }

        
        private void lb_Список_проверок_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        ///     Измнение списка выбраных проверок
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lb_Список_проверок_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A disabled control ignores selection changes, including the forced refresh from
            // UpdateAndShowWinProtocol.
            if (!IsEnabled) return;

            var stPath = string.Empty;
            try
            {
                // GetNumberProwerka gives -1 for no valid entry, while code 0 is accepted.
                // Example: index 6 holds code 0x30, so the template is stPathStartApp + "48.html".
                if (lb_Список_проверок != null && lb_Список_проверок.SelectedIndex >= 0 && GetNumberProwerka(lb_Список_проверок.SelectedIndex) >=0)
                {
                    var iIndex = GetNumberProwerka(lb_Список_проверок.SelectedIndex);

                    var st = string.Format("{0}{1}.html", stPathStartApp, iIndex);
                    // When the template exists, PrepareData returns either the filled copy or, on
                    // error, the template itself. A missing template shows the general page
                    // instead.
                    stPath = !string.IsNullOrEmpty(st) && File.Exists(st) ? PrepareData(st) : string.Format("{0}ALVEVEL_P3CK.html", stPathStartApp);
                }
                else
                {
                    stPath = string.Format("{0}ALVEVEL_P3CK.html", stPathStartApp);
                }

                // If the chosen file does not exist the browser keeps its current page. Any
                // exception is swallowed the same way.
                if (!string.IsNullOrEmpty(stPath) && File.Exists(stPath))
                {
                    var uri = new Uri(stPath);
                    wb.Navigate(uri);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Delegates to proc_sp.PrepareDataHTML with the template folder and Data, passing
        /// boMakeFull through. Any exception returns the unfilled template path, so the browser
        /// still has something to show.
        /// </summary>
        private string PrepareData(string path, bool boMakeFull = false)
        {

            try
            {
                return proc_sp.PrepareDataHTML(path, stPathStartApp, Data, boMakeFull);
            }
            catch (Exception)
            {
                return path;
            }
        }

        /// <summary>
        ///     Подготовка данных для отображения протокола
        /// </summary>
        /// <param name="path">путь к шаблону отчета</param>
        private string PrepareData2(string path)
        {
            try
            {
                string stPathCss = stPathStartApp + "html.css";
                string stPathPng = stPathStartApp + "1.png";

                // Output goes under %temp%\dynamics\retomhf64\temp\. html.css and 1.png are copied
                // there with overwrite so they sit beside the page written there.
                string tempPath = Environment.GetEnvironmentVariable("temp") + @"\dynamics\retomhf64\temp\";
                proc.CheckCreateDirectory(tempPath);
                if (tempPath != null)
                {
                    string pathCss = Path.Combine(tempPath, "html.css");
                    string pathPng = Path.Combine(tempPath, "1.png");
                    proc.FileCopy(stPathCss, pathCss,true);
                    proc.FileCopy(stPathPng, pathPng, true);

                    if (File.Exists(path))
                    {
                        //разбор файла
                        string fileName = Path.GetFileName(path);
                        if (fileName != null)
                        {
                            string file = Path.Combine(tempPath, fileName);

                            // The writer below opens in append mode, so an earlier output file
                            // with the same name must be deleted first or the lines would pile up.
                            proc.FileDelete(file,true);

                            StreamReader sr = null;
                            StreamWriter sw = null;

                            bool boResult;
                            try
                            {
                                // Both the template and the output use code page 1251.
                                sr = new StreamReader(path, System.Text.Encoding.GetEncoding(1251));
                                sw = new StreamWriter(file, true, System.Text.Encoding.GetEncoding(1251));

                                string inStr;
                                while ((inStr = sr.ReadLine()) != null)
                                {
                                    // A placeholder is "<%", an optional G, P or D, then
                                    // "table-string", an optional "_format", and "%>". Example:
                                    // "<%P48-3_0.00%>" takes the Data entry with byNumberProv 48,
                                    // reads CollectionParam[2] and prints it as a number with
                                    // format "0.00".
                                    int begin = inStr.IndexOf("<%");
                                    #region обработка строки

                                    while (begin != -1)
                                    {
                                        #region строковые данные
                                        
                                        string zagl = string.Empty;
                                        string added = string.Empty;
                                        // zagl keeps the text before the placeholder so the line
                                        // can be rebuilt around the replacement.
                                        if (inStr.Length >= begin)
                                            zagl = inStr.Substring(0, begin);

                                        #endregion

                                        char c = char.ToUpper(inStr[(begin + 2)]);
                                        switch (c)
                                        {
                                            case 'G':
                                                begin++;
                                                break;
                                            case 'P':
                                                begin++;
                                                break;
                                            case 'D':
                                                begin++;
                                                break;
                                        }

                                        // After the optional letter and the two opening
                                        // characters, begin sits on the first digit of the table
                                        // number.
                                        begin += 2;

                                        // end is the first "%>" anywhere in the line. This matches
                                        // the current placeholder only because placeholders are
                                        // replaced left to right.
                                        int end = inStr.IndexOf("%>");

                                        if (end != -1)
                                        {
                                            // The dash must lie between begin and end. A
                                            // placeholder without one is replaced only in the D
                                            // case.
                                            int number2 = inStr.IndexOf("-", begin, end - begin);
                                            if (number2 != -1)
                                            {
                                                #region первый параметр
                                                
                                                // The underscore starts the format part. Without
                                                // one, the string number runs up to "%>".
                                                int number = inStr.IndexOf((char)95, number2, end - number2);
                                                string st_tabl = inStr.Substring(begin, number2 - begin);
                                                
                                                int i_end;
                                                if (number != -1)
                                                {
                                                    i_end = number;
                                                }
                                                else
                                                {
                                                    i_end = end;
                                                }
                                                string st_string = inStr.Substring(number2 + 1, i_end - (number2 + 1));
                                                int i_st_tabl, i_st_string;
                                                // A part that is not a number becomes 0. A string
                                                // number of 0 leaves the placeholder untouched,
                                                // because only i_st_string > 0 is replaced, while
                                                // table 0 is valid.
                                                if (!int.TryParse(st_tabl, out i_st_tabl))
                                                    i_st_tabl = 0;
                                                if (!int.TryParse(st_string, out i_st_string))
                                                    i_st_string = 0;
                                                #endregion
                                                
                                                #region извлечение параметра
                                                
                                                string str = string.Empty;

                                                if (i_st_tabl >= 0 && i_st_string > 0)
                                                {
                                                    if (Data != null)
                                                    {
                                                        // Uses the first entry whose byNumberProv equals the
                                                        // table number. With no such entry str stays empty,
                                                        // and the placeholder is removed from the line.
                                                        var tmp = Data.FirstOrDefault(t => t.byNumberProv == i_st_tabl);
                                                        if (tmp != null)
                                                        {
                                                            switch (c)
                                                            {
                                                                case 'G':

                                                                    // G defaults to the 1.png path. A stored graph
                                                                    // string that starts with "iVBOR", the Base64 start
                                                                    // of a PNG file, becomes an inline data URI instead.
                                                                    str = stPathStartApp + "1.png";
                                                                    if (tmp.CollectionGraph != null && tmp.CollectionGraph.Count > (i_st_string - 1))
                                                                    {
                                                                        var graph = tmp.CollectionGraph[i_st_string - 1];
                                                                        if (graph.Length >= 5 && graph.Substring(0, 5) == "iVBOR")
                                                                        {
                                                                            str = string.Concat("data:image/png;base64,", graph);
                                                                        }
                                                                    }
                                                                    break;

                                                                // для таблиц
                                                                case 'P':
                                                                    // P is one-based, so string 1 reads element 0. An
                                                                    // index past the end leaves str empty.
                                                                    if (tmp.CollectionParam != null && tmp.CollectionParam.Count > (i_st_string - 1))
                                                                    {
                                                                        var item = tmp.CollectionParam[i_st_string - 1];
                                                                        str = item;
                                                                    }

                                                                    break;
                                                            }

                                                            // Formatting needs an underscore part and a value
                                                            // longer than one character that does not start with
                                                            // 'P'; G is excluded. Example: "12.5" with "0.00"
                                                            // becomes "12.50" in the current culture. A bad
                                                            // format string keeps the raw text, and a converted
                                                            // value at or below Double.MinValue / 2 prints
                                                            // "---".
                                                            if (number !=  -1 && c != 'G' && str.Length > 1 && str[0] != 'P')
                                                            {
                                                                #region формат вывода
                                                                string frmt = inStr.Substring(number + 1, end - (number + 1));
                                                                double dt = proc.FullConvertFrom(str);
                                                                if (dt > Double.MinValue / 2)
                                                                {
                                                                    try
                                                                    {
                                                                        str = (dt).ToString(frmt);
                                                                    }
                                                                    catch (FormatException)
                                                                    {
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    str = "---";
                                                                }
                                                                #endregion
                                                            }
                                                        }
                                                    }
                                                    #endregion

                                                    // added is everything after "%>", which is two
                                                    // characters from end.
                                                    if (inStr.Length >= (end + 1 + 1))
                                                        added = inStr.Substring(end + 1 + 1);
                                                    inStr = zagl + str + added;
                                                }
                                            }
                                            else if (c == 'D') //добратка данных
                                            {
                                                // D with no dash, such as "<%D%>", is replaced by
                                                // the template folder path.
                                                if (inStr.Length >= (end + 1 + 1))
                                                    added = inStr.Substring(end + 1 + 1);
                                                inStr = zagl + stPathStartApp + added;
                                            }
                                        }
                                        // The next search starts just after begin in the rewritten
                                        // line. If the line is too short to search further, the
                                        // loop ends.
                                        begin = inStr.Length > begin + 1 ? inStr.IndexOf("<%", begin + 1) : -1;
                                    }

                                    #endregion

                                    // Every line is written out, whether or not it held a
                                    // placeholder.
                                    sw.WriteLine(inStr);
                                }

                                boResult = true;
                            }
                            catch (Exception e)
                            {
                                // An error during copying is printed to the console. boResult is
                                // then false, so the caller gets the template path back.
                                System.Console.WriteLine(e);
                                boResult = false;
                            }
                            finally
                            {
                                //Освобождение ресурсов выполняется всегда			
                                if (sr != null)
                                {
                                    // The finally block always releases both streams, and the
                                    // writer is flushed before it is closed.
                                    sr.Close(); //Освобождение ресурсов
                                }

                                if (sw != null)
                                {
                                    sw.Flush();
                                    sw.Close(); //Освобождение ресурсов
                                }
                            }

                            // Only a complete run returns the filled file. Every other path falls
                            // through to return the template path.
                            if (boResult)
                                return file;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return path;
            }

            return path;
        }

        /// <summary>
        ///     Измнение списка выбраных проверок
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lb_Список_проверок_SelectionChanged_new(object sender, SelectionChangedEventArgs e)
        {
            // Unlike the other selection handler, this one maps the index straight to
            // "{index+2}.html" without reading any check code. With nothing selected it shows the
            // general page.
            if (!IsEnabled) return;

            try
            {
                if (lb_Список_проверок != null && lb_Список_проверок.SelectedIndex >= 0)
                {
                    var st = string.Format("{0}{1}.html", stPathStartApp, lb_Список_проверок.SelectedIndex + 2);
                    if (!string.IsNullOrEmpty(st) && File.Exists(st))
                    {
                        wb.Navigate(new Uri(st));
                    }
                }
                else
                {
                    var st = string.Format("{0}ALVEVEL_P3CK.html", stPathStartApp);
                    if (!string.IsNullOrEmpty(st) && File.Exists(st))
                    {
                        wb.Navigate(new Uri(st));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     Отправка сообщения через медиатор
        /// </summary>
        public void SendMsg(long message, long command, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // Without a mediator the message is dropped silently.
            if (mediator != null)
                mediator.SendMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
        }

        private void lb_Список_проверок_TouchEnter(object sender, TouchEventArgs e)
        {
        }

        #region MakeFullHtml() : создание окончательного текста из шаблона
        /// <summary>
        ///     создание окончательного текста из шаблона
        /// </summary>
        /// <returns></returns>
        public string MakeFullHtml()
        {
            // Delegates to proc_sp.MakeFullHtml with the template folder, Data and the list box.
            return proc_sp.MakeFullHtml(stPathStartApp, Data, lb_Список_проверок);
        }

        /// <summary>
        ///     Опредедлить номер проверки
        /// </summary>
        /// <param name="selectedIndex">Выбранный индекс</param>
        /// <returns></returns>
        private int GetNumberProwerka(int selectedIndex)
        {
            // This works only when ItemsSource is a ListBoxItems_ALVEVEL_P3CK. Any other source,
            // or an index out of range, gives -1.
            if (lb_Список_проверок != null && lb_Список_проверок.ItemsSource != null)
            {
                var lbItems = lb_Список_проверок.ItemsSource as ListBoxItems_ALVEVEL_P3CK;
                if (lbItems != null && selectedIndex >= 0 && lbItems.Count > selectedIndex)

                {
                    var lbSelList = lbItems[selectedIndex];
                    if (lbSelList != null)
                        return lbSelList.byCommand;
                }
            }

            return -1;
        }

        /// <summary>
        ///     Обновление списка прожерок
        /// </summary>
        public void UpdateAndShowWinProtocol(int selectedIndex)
        {
            // selectedIndex is ignored. The handler is re-run with null arguments and reads the
            // list box's current selection itself.
            lb_Список_проверок_SelectionChanged(null, null);
        }
        #endregion

        /// <summary>
        ///     Остановка всех потоков (перед закрытием)
        /// </summary>
        public void RequestStopAllThread()
        {
        }

        private void lb_Список_проверок_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Message 10001 is sent with command 69 here and with 70 at the end, around the whole
            // handling including the modal dialog. Dispatcher.Invoke runs each send on the UI
            // thread before going on.
            Dispatcher.Invoke(new Action(() => SendMsg(10001, 69)));

            if (lb_Список_проверок != null)
            {
                CheckMain win = null;

                var num = GetNumberProwerka(lb_Список_проверок.SelectedIndex);
                // For any code other than 0, including -1 when nothing is selected, a check_01 is
                // built, given Data and closed without being shown. This happens before the real
                // window is created.
                if (num != 0)
                {
                    try
                    {
                        var win2 = new check_01(mediator) {NumProverka = 0};
                        win2.SetParam(Data);
                        win2.RequestStopAllThread();
                        win2.Cancel = false;
                        win2.Close();
                    }
                    catch (Exception)
                    {
                    }
                }

                // Mostly the window class number is the check number plus 1. Check 9 uses
                // check_10_new and check 0xE6 (output power) uses check_21. An unlisted number
                // opens nothing.
                switch (num)
                {
                    case 0: //внешний осмотр
                        win = new check_01(mediator) {NumProverka = 0};
                        break;
                    case 1:
                        win = new check_02(mediator) {NumProverka = 1};
                        break;
                    case 2:
                        win = new check_03(mediator) {NumProverka = 2};
                        break;
                    case 0xE6: //проверка выходной мощности
                        win = new check_21(mediator) {drv = drv, NumProverka = 0xE6};
                        break;
                    case 9:
                        win = new check_10_new(mediator) {drv = drv, NumProverka = 9};
                        break;
                    case 11: //проверка чувствительности
                        win = new check_12(mediator) {drv = drv, NumProverka = 11};
                        break;
                    case 16:
                        win = new check_17(mediator) { drv = drv, NumProverka = 16 };
                        break;
                    case 18:
                        win = new check_19(mediator) { drv = drv, NumProverka = 18 };
                        break;
                    case 36:
                        win = new check_37(mediator) { drv = drv, NumProverka = 36 };
                        break;
                    case 37:
                        win = new check_38(mediator) { drv = drv, NumProverka = 37 };
                        break;
                    case 48: //проверка напряжений включения команд
                        win = new check_49(mediator) { drv = drv, NumProverka = 48 };
                        break;
                    default:
                        win = null;
                        break;
                }

                // With no window there is no save and no page refresh.
                if (win != null)
                {
                    // Set again so that check_01 to check_03, whose initializers do not set drv,
                    // also receive it.
                    win.drv = drv;

                    win.SetParam(Data);

                    // ShowDialog blocks until the window closes. Data is replaced only when Result
                    // is true, so a cancelled check keeps the previous results.
                    win.ShowDialog();

                    if (win.Result)
                    {
                        Data = win.GetParam();
                    }
                    // This is the same shutdown sequence as the check_01 above, with
                    // DisableMediator added: stop threads, clear Cancel, then close.
                    win.RequestStopAllThread();
                    win.DisableMediator();
                    win.Cancel = false;
                    win.Close();

                    // Saves after every dialog whatever its Result was, then refreshes the page
                    // for the entry that is still selected.
                    Data.Save("LAST.ALVEVEL_P3CK");

                    UpdateAndShowWinProtocol(lb_Список_проверок.SelectedIndex);

                }

                win = null;
            }

            Dispatcher.Invoke(new Action(() => SendMsg(10001, 70)));
        }

        private void btnStartProverka_Click(object sender, RoutedEventArgs e)
        {
            // The start button takes the same path. The handler never reads its arguments, so
            // passing nulls is fine.
            lb_Список_проверок_MouseDoubleClick(null, null);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Saves on unload only while the control is enabled.
            if (IsEnabled)
                Data.Save("LAST.ALVEVEL_P3CK");
        }
        
    }
    #endregion



}
