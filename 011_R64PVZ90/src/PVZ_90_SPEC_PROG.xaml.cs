/*
 * Hosts a list of equipment checks next to a web browser pane that shows an HTML protocol page for
 * the selected check, built from templates in the application's PVZ_90 folder. Selecting a list
 * entry maps its position to a check number and fills that number's template with values from the
 * shared Data object. If there is no template, the summary page PVZ_90.html is shown instead. A
 * double-click or the start button opens the matching modal check window between busy and ready
 * messages sent through the static mediator. The window is seeded with Data and its results are
 * taken back on success, then Data is saved to LAST.PVZ_90 and the page is rebuilt.
 * ListBoxItems_PVZ_90 supplies the list entries and the numbers that drive all of this.
 */
using common_sp;
using proc_func_const;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace R64_PVZ_90
{
    /// <summary>
    /// Логика взаимодействия для PVZ_90.xaml
    /// </summary>
    public partial class PVZ_90_SPEC_PROG : UserControl
    {
        /// <summary>
        /// Results of all checks. Template filling looks entries up in it by byNumberProv. It is
        /// handed to each check window before the window opens and is replaced by that window's
        /// output when the window reports success. It stays null when the parameterless constructor
        /// returns early.
        /// </summary>
        public PVZ_90_Param_and_Result Data;
        /// <summary>
        /// Static, so every instance of the control shares one mediator, and setting it on any
        /// instance changes it for all of them.
        /// </summary>
        public static GroupMediator mediator = null;
        /// <summary>
        /// Opaque object passed unchanged to every check window, both through constructors and
        /// through the window's drv property.
        /// </summary>
        public object drv = null;
        /// <summary>
        /// Folder that holds every template this control reads: PVZ_90.html, the numbered check
        /// pages, html.css and 1.png. It ends in a backslash so file names can be appended
        /// directly.
        /// </summary>
        public string stPathStartApp = AppDomain.CurrentDomain.BaseDirectory + @"PVZ_90\";

        /// <summary>
        /// Constructor
        /// </summary>
        public PVZ_90_SPEC_PROG()
        {
            // In any other start mode the constructor stops here, before InitializeComponent, so
            // the browser and list are never created and Data stays null.
            if (proc.iTypeStartProg != 101) //остальное сделано из общего конструктора без mediator для неспецифических
                return;
            InitializeComponent();
            // открыть HTML со сводными результатами
            try
            {
                // The summary page is loaded only if it exists, and any error is swallowed, so a
                // missing or unreadable file leaves the browser empty rather than failing
                // construction.
                string path = string.Format(@"{0}PVZ_90.html", stPathStartApp);
                if (!string.IsNullOrEmpty(path))
                    if (File.Exists(path))
                        wb.Source = new Uri(path);
            }
            catch (Exception)
            {
            }
            // Data is created only after the guard, so it exists only in the start mode that
            // builds the UI.
            Data = new PVZ_90_Param_and_Result();
        }

        /// <summary>
        /// Constructor inherited
        /// </summary>
        public PVZ_90_SPEC_PROG(GroupMediator Mediator): this()
        {
            // this() has already run by now; the same guard is repeated so that the mediator is
            // stored only in that start mode.
            if (proc.iTypeStartProg != 101) //остальное сделано из общего конструктора без mediator для неспецифических
                return;
            // Because the field is static, this also replaces the mediator used by any other
            // instance.
            SetMediator(Mediator);
        }

        /// <summary>
        /// установка медиатора
        /// </summary>
        /// <param name="Mediator"></param>
        public void SetMediator(GroupMediator Mediator)
        {
            mediator = Mediator;
        }

        private void lb_Список_проверок_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void lb_Список_проверок_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A disabled control ignores selection changes, so the browser keeps its current page.
            if (!IsEnabled)
                return;
            //
            //// открыть HTML 
            string path = string.Empty;
            try
            {
                if (lb_Список_проверок != null) // если выбрали и проверка активна, то ее вывести
                {
                    // GetNumberProwerka returns -1 when the index is out of range or the list's
                    // items are not a ListBoxItems_PVZ_90, so such selections fall through to the
                    // summary page.
                    if ((lb_Список_проверок.SelectedIndex >=0) && (GetNumberProwerka(lb_Список_проверок.SelectedIndex) >=0))
                    {
                        int num = GetNumberProwerka(lb_Список_проверок.SelectedIndex);
                        // The file name is the check number, not the list position. For example,
                        // list position 4 holds number 5, so 5.html is used.
                        string path2 = string.Format(@"{0}{1}.html", stPathStartApp, num); //получить окончательный (новый) и проверить
                        // Only an existing template is filled. PrepareData returns the path of the
                        // filled result, or the template itself if filling throws.
                        if (!string.IsNullOrEmpty(path2) && File.Exists(path2))
                        {
                            //открыть файл из системы и в нем подставить данные после обработки<%n%>
                            path = PrepareData(path: path2);
                        }
                        else //если проверки не состоялась или нет файла - 
                            path = string.Format(@"{0}PVZ_90.html", stPathStartApp); //сделать локальный и отправить
                    }
                    else //для всех остальных строк также, как если нет проверкок 
                        path = string.Format(@"{0}PVZ_90.html", stPathStartApp); //сделать локальный и отправить
                }
                else //если объект не существует сделать локальный и отправить
                    path = string.Format(@"{0}PVZ_90.html", stPathStartApp); //сделать локальный и отправить
                // Navigation happens only when the chosen file exists; otherwise the browser keeps
                // its previous page. Any exception here is swallowed.
                if (!string.IsNullOrEmpty(path))
                    if (File.Exists(path))
                    {
                        Uri uri = new Uri(path);
                        wb.Navigate(uri);
                    }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Delegates template filling to proc_sp.PrepareDataHTML with the template folder and the
        /// current Data. boMakeFull is passed through unchanged. On any exception the untouched
        /// template path is returned, so the caller still has something to show.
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
        /// Fills a template by replacing each &lt;%...%&gt; marker with a value from Data. It
        /// writes the result under the same file name into a folder below TEMP, next to copies of
        /// html.css and 1.png. It returns that copy's path on success and the original path
        /// otherwise.
        /// </summary>
        private string PrepareData2(string path)
        {
            try
            {
                //создать с «измененным именем» html.css и 1.png в подкаталоге из их файлов шаблонов
                string cssPathSource = stPathStartApp + "html.css";
                string pngPathSource = stPathStartApp + "1.png";
                // The folder is built from the TEMP environment variable and created if needed
                // before any copy is made.
                string pathNewTemp = Environment.GetEnvironmentVariable("temp") + @"\devvendor\retomhf64\temp\";
                proc.CheckCreateDirectory(pathNewTemp);
                if (pathNewTemp != null)
                {
                    string cssPathDest = Path.Combine(pathNewTemp, "html.css");
                    string pngPathDest = Path.Combine(pathNewTemp, "1.png");
                    // Both support files are copied with overwrite enabled, so each call refreshes
                    // them from the template folder.
                    proc.FileCopy(cssPathSource, cssPathDest, true);
                    proc.FileCopy(pngPathSource, pngPathDest, true);
                    //открыть path как файл, обработать его конструкцией<%x-x%> и записать на диск с новым именем в path_new
                    if (File.Exists(path))
                    {
                        string stFileName = Path.GetFileName(path);
                        if (stFileName != null)
                        {
                            string mulfileTarget = Path.Combine(pathNewTemp, stFileName);
                            // The old output is deleted first, so the writer opened below with
                            // append enabled starts a fresh file.
                            proc.FileDelete(mulfileTarget, true);
                            StreamReader sourceFile = null;
                            StreamWriter targetFile = null;
                            bool boRezult = false;
                            try
                            {
                                // Source and target both use code page 1251, so Cyrillic text
                                // survives the round trip unchanged.
                                sourceFile = new StreamReader(path: path, encoding: System.Text.Encoding.GetEncoding(1251));
                                targetFile = new StreamWriter(path: mulfileTarget, 
                                    append: true, encoding: System.Text.Encoding.GetEncoding(1251));
                                string line;
                                while ((line = sourceFile.ReadLine()) != null)
                                {
                                    // Each line is scanned for marker starts. A line without
                                    // markers is written out as it is.
                                    int indexStart = line.IndexOf("<%");
                                    string szTemp = string.Empty;
                                    while (indexStart != -1) //при их наличии
                                    {
                                        string stUp = string.Empty;
                                        string stDown = string.Empty;
                                        //начало от начала
                                        if (line.Length >= indexStart)
                                            stUp = line.Substring(0, indexStart);
                                        // The character after "<%" selects the marker type. G, P
                                        // and D consume one extra character, so indexStart ends on
                                        // the first digit. For example, in "<%P3-2%>" it ends on
                                        // '3'. Any other character is not consumed, so in
                                        // "<%3-2%>" the type is '3' and parsing starts at that
                                        // same '3'.
                                        char chType = char.ToUpper(line[indexStart + 2]);
                                        if (chType == 'G')
                                            indexStart++;
                                        else if (chType == 'P')
                                            indexStart++;
                                        else if (chType == 'D')
                                            indexStart++;
                                        indexStart += 2;
                                        // The stop marker is searched from the start of the line,
                                        // not from indexStart.
                                        int indexStop = line.IndexOf("%>");
                                        if (indexStop != -1)
                                        {
                                            string paramnames = line.Substring(indexStart, indexStop - indexStart);
                                            // получить тип и параметры и вернуть значение: 
                                            // в случае ошибки результата или несоответствия проверки или
                                            // отсутствия значения - пусто
                                            int indexStartSecondary = line.IndexOf("-", indexStart, indexStop - indexStart);
                                            // A marker with a dash carries a check number and a
                                            // parameter number. A marker without one is handled
                                            // only when its type is D.
                                            if (indexStartSecondary != -1)
                                            {
                                                int indexStartSecondary2 = line.IndexOf("_", indexStartSecondary, indexStop - indexStart);
                                                string stNumberProv = line.Substring(indexStart, indexStartSecondary - indexStart); //получить номер проверки
                                                int indexFormat = indexStartSecondary2 != -1 ? indexStartSecondary2 : indexStop;
                                                // Worked example: "<%P3-2_0.00%>" gives check "3",
                                                // parameter "2" and, after the underscore, format
                                                // "0.00". Without an underscore, the parameter runs
                                                // up to "%>".
                                                string stNumberParam = line.Substring(indexStartSecondary + 1, indexFormat - (indexStartSecondary + 1));
                                                int valueP = 0;
                                                // A check number that does not parse becomes 0. A
                                                // parameter number that does not parse also becomes
                                                // 0, which leaves the marker in place below.
                                                if (int.TryParse(stNumberProv, out int valueP2))
                                                    valueP = valueP2;
                                                int valueN = 0;
                                                if (int.TryParse(stNumberParam, out valueP2))
                                                    valueN = valueP2;
                                                string stValue = string.Empty;
                                                if (valueP >= 0)
                                                {
                                                    // With a parameter number of 0 the line is not
                                                    // changed for this marker, and the search simply
                                                    // moves past it.
                                                    if (valueN > 0) //если номера нет, то проверку проводить не стоит (по умолчанию 0)
                                                    {
                                                        //получить класс выбранной проверки
                                                        // data как лист
                                                        if (Data != null)
                                                        {
                                                            // The first Data entry with this check number is
                                                            // used. If there is none, stValue stays empty and
                                                            // the marker is replaced with nothing.
                                                            var prov = Data.FirstOrDefault(t => t.byNumberProv == valueP);
                                                            if (prov != null)
                                                            {
                                                                switch (chType)
                                                                {
                                                                    case 'G':
                                                                        {
                                                                            // The default graph is the template folder's 1.png,
                                                                            // used whenever the requested graph is missing.
                                                                            stValue = stPathStartApp + "1.png";
                                                                            if (prov.CollectionGraph != null && prov.CollectionGraph.Count > valueN - 1)
                                                                            {
                                                                                string stGraph = prov.CollectionGraph[valueN - 1];
                                                                                // Graph numbers in markers start at 1, so number 2
                                                                                // reads element 1. Only strings longer than four
                                                                                // characters that begin with "iVBOR" are embedded,
                                                                                // as a PNG data URI.
                                                                                if (stGraph.Length > 4)
                                                                                    if (stGraph.Substring(0, 5) == "iVBOR")
                                                                                        stValue = "data:image/png;base64," + stGraph;
                                                                            }
                                                                        }
                                                                        break;
                                                                    case 'P':
                                                                        {
                                                                            // Parameter numbers also start at 1. An index past
                                                                            // the end of the list leaves the value empty.
                                                                            if (prov.CollectionParam != null)
                                                                                if (prov.CollectionParam.Count > valueN - 1)
                                                                                    stValue = prov.CollectionParam[valueN - 1];
                                                                        }
                                                                        break;
                                                                }
                                                            } //if (prov != null)
                                                        }
                                                        // Numeric formatting applies only when a format was
                                                        // given, the marker is not a graph, the value has at
                                                        // least two characters and the value does not start
                                                        // with 'P'. Otherwise the raw text is inserted.
                                                        if ((indexStartSecondary2 != -1) && (chType != 'G') && (stValue.Length > 1) && (stValue[0] != 'P'))
                                                        {
                                                            string stValueFormat = line.Substring(indexStartSecondary2 + 1, indexStop - (indexStartSecondary2 + 1));
                                                            double dd = proc.FullConvertFrom(stValue);
                                                            // A converted value at or below this threshold is
                                                            // written as "---". Otherwise, for example, 12.3456
                                                            // with format "0.00" becomes 12.35, using the
                                                            // current culture's decimal separator.
                                                            if (dd > -8.988465674311579e+307)
                                                                try
                                                                {
                                                                    // A format string that double.ToString rejects
                                                                    // leaves the unformatted value in place.
                                                                    stValue = dd.ToString(stValueFormat);
                                                                }
                                                                catch (FormatException)
                                                                {
                                                                }
                                                            else
                                                                stValue = "---";
                                                        }
                                                        if (line.Length >= indexStop + 2)
                                                            stDown = line.Substring(indexStop + 2);
                                                        // The marker is replaced by its value. An unknown
                                                        // type such as "<%3-2%>" matches neither graph nor
                                                        // parameter, so it is simply removed.
                                                        line = stUp + stValue + stDown;
                                                    } //номер не нулевой
                                                } //номер не отрицательный
                                            } //if (indexStartSecondary != -1)
                                            else
                                                if (chType == 'D')
                                            {
                                                //получить корневую папку и вставить ее в png
                                                if (line.Length >= indexStop + 2)
                                                    stDown = line.Substring(indexStop + 2);
                                                // A D marker without a dash is replaced by the
                                                // template folder path, so files it references
                                                // resolve there.
                                                line = stUp + stPathStartApp + stDown;
                                            }
                                        } //indexStop != -1
                                        // The search resumes one character after the last marker
                                        // start, in the line as rewritten so far. This lets later
                                        // markers on the same line be processed.
                                        indexStart = line.Length > indexStart + 1 ? line.IndexOf("<%", indexStart + 1) : -1; //продолжить для других конструкций
                                    } //while (indexStart != -1)
                                    // Every line is written out, whether it was changed or not.
                                    targetFile.WriteLine(line);
                                }
                                boRezult = true;
                            }
                            catch (Exception er)
                            {
                                Console.WriteLine(er.ToString());
                                boRezult = false;
                            }
                            finally
                            {
                                if (sourceFile != null)
                                    sourceFile.Close();
                                if (targetFile != null)
                                {
                                    targetFile.Flush();
                                    targetFile.Close();
                                }
                            }
                            // The temp copy is returned only if every line was read and written;
                            // after a failure the caller gets the original template.
                            if (boRezult)
                                return mulfileTarget;
                        }
                    } //if (File.Exists(path))
                }
            }
            catch (Exception)
            {
                return path;
            }
            return path;
        }

        /// <summary>
        /// Alternative selection handler that takes the file name from the list position plus 2
        /// instead of the check number. For example, position 0 opens 2.html. The page is shown as
        /// it is, without filling.
        /// </summary>
        private void lb_Список_проверок_SelectionChanged_new(object sender, SelectionChangedEventArgs e)
        {
            if (!IsEnabled)
                return;
            //
            //// открыть HTML 
            try
            {
                if (lb_Список_проверок != null) // если выбрали и проверка активна, то ее вывести
                {
                    if (lb_Список_проверок.SelectedIndex >= 0) //при совпадении
                    {
                        string path = string.Format(@"{0}{1}.html", stPathStartApp, lb_Список_проверок.SelectedIndex+2); 
                        if (!string.IsNullOrEmpty(path) && File.Exists(path))
                        {
                            Uri uri = new Uri(path);
                            wb.Navigate(uri);
                        }
                        // Once a position is selected the handler returns, even when the file does
                        // not exist, so the summary page is used only when nothing is selected.
                        return;
                    }
                } 
                //вывод оставшихся вариантов для пустых и других случаев (все не соответствующее результатам проверок)
                string path1 = string.Format(@"{0}PVZ_90.html", stPathStartApp);
                if (!string.IsNullOrEmpty(path1) && File.Exists(path1))
                {
                    Uri uri1 = new Uri(path1);
                    wb.Navigate(uri1);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Forwards a message with up to six optional arguments to the shared mediator. It does
        /// nothing when no mediator has been set.
        /// </summary>
        public void SendMsg(long message, long command, 
            object oParam1 = null, object oParam2 = null, object oParam3 = null, 
            object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            if (mediator != null)
                mediator.SendMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
        }

        private void lb_Список_проверок_TouchEnter(object sender, TouchEventArgs e)
        {
        }

        private void lb_Список_проверок_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Invoke runs the send synchronously on the control's dispatcher thread before the
            // check window is created.
            Dispatcher.Invoke(new Action(() =>
            {
                SendMsg(10001, 69); // Режим Занято на сервере
            }));
            //
            if (lb_Список_проверок != null)
            {
                CheckMain checkWindow = null;
                // Each list entry's number has a case here. Any other value, including -1 for no
                // usable selection, leaves checkWindow null, so no dialog opens and only the busy
                // and ready messages are sent.
                switch (GetNumberProwerka(lb_Список_проверок.SelectedIndex))
                {
                    case 0://"Файл, предприятие, объект, присоединение"
                        checkWindow = new check_01(mediator) { NumProverka = 0 };
                        break;
                    case 1://"Внешний осмотр, проверка механической части"
                        checkWindow = new check_02(mediator) { NumProverka = 1 };
                        break;
                    case 2://"Сопротивление изоляции приемопередатчика"
                        checkWindow = new check_03(mediator) { NumProverka = 2 };
                        break;
                    case 3://"Проверка блока питания"
                        // Some windows also receive their check number and drv through the
                        // constructor, in addition to the initializer.
                        checkWindow = new check_04_a(mediator, 3, drv) { drv = this.drv, NumProverka = 3 };
                        break;
                    case 4://"АЧХ фильтров приемника"
                        checkWindow = new check_05_a(mediator, 4, drv) { drv = this.drv, NumProverka = 4 };
                        break;
                    case 5://"Проверка генератора сетки частот (ГСЧ)"
                        checkWindow = new check_06(mediator) { drv = this.drv, NumProverka = 5 };
                        break;
                    case 6://"Выходная мощность передатчика"
                        checkWindow = new check_07(mediator) { drv = this.drv, NumProverka = 6 };
                        break;
                    case 7://"Остаточное напряжение передатчика"
                        checkWindow = new check_08(mediator) { drv = this.drv, NumProverka = 7 };
                        break;
                    case 8://"Проверка блока УПР"
                        checkWindow = new check_09(mediator, 8, drv) { drv = this.drv, NumProverka = 8 };
                        break;
                    case 9://"Характеристика входного сопротивления"
                        checkWindow = new check_10_new(mediator) { drv = this.drv, NumProverka = 9 };
                        break;
                    case 11://"Проверка чувствительности приемника"
                        checkWindow = new check_12(mediator) { drv = this.drv, NumProverka = 11 };
                        break;
                    case 14://"Проверка характеристики манипуляции"
                        checkWindow = new check_15(mediator) { drv = this.drv, NumProverka = 14 };
                        break;
                    case 28://"Частотная характеристика затухания линейного фильтра"
                        checkWindow = new check_29(mediator) { drv = this.drv, NumProverka = 28 };
                        break;
                    case 29://"Проверка распределения усиления по тракту приема"
                        checkWindow = new check_30(mediator) { drv = this.drv, NumProverka = 29 };
                        break;
                    case 30://"Проверка амплитудной характеристики тракта приема"
                        checkWindow = new check_31(mediator) { drv = this.drv, NumProverka = 30 };
                        break;
                    case 31://"Проверка затухания ВЧ кабеля и фильтра присоединения"
                        checkWindow = new check_32(mediator) { drv = this.drv, NumProverka = 31 };
                        break;
                    case 32://"Проверка Zвх ВЧ кабеля"
                        checkWindow = new check_33(mediator) { drv = this.drv, NumProverka = 32 };
                        break;
                    case 33://"Проверка затухания ВЧ канала"
                        checkWindow = new check_34_a(mediator, 33, drv) { drv = this.drv, NumProverka = 33 };
                        break;
                }
                if (checkWindow != null)
                {
                    // drv is assigned again here, so every window gets it, including the first
                    // three cases whose initializers do not set it.
                    checkWindow.drv = this.drv;
                    //
                    checkWindow.SetParam(Data);
                    // ShowDialog blocks until the user closes the check window, so the steps below
                    // run only after the check has finished.
                    checkWindow.ShowDialog();
                    // Results replace Data only when the window reports success. After a cancelled
                    // check the previous Data is kept.
                    if (checkWindow.Result)
                        Data = checkWindow.GetParam();
                    // Threads are asked to stop and mediator messages are turned off before the
                    // window is closed.
                    checkWindow.RequestStopAllThread();
                    checkWindow.DisableMediator(); //отключить медиаторные посылки
                    checkWindow.Cancel = false; //доп защита - исключить выход
                    checkWindow.Close();
                    // Data is saved after every dialog, accepted or not, and then the protocol
                    // page for the current selection is rebuilt.
                    Data.Save("LAST.PVZ_90");
                    //обновить и показать
                    UpdateAndShowWinProtocol(lb_Список_проверок.SelectedIndex);
                }
                checkWindow = null;
            }
            // The ready message is sent even when no window was opened.
            Dispatcher.Invoke(new Action(() =>
            {
                SendMsg(10001, 70); // Режим Готов на сервере
            }));
        }

        /// <summary>
        /// Подготовить все проверки в один html
        /// </summary>
        /// <returns>Путь к готовому файлу</returns>
        public string MakeFullHtml()
        {
            // Builds the combined page for all checks from the template folder, the current Data
            // and the list. The path it returns comes from proc_sp.MakeFullHtml.
            return proc_sp.MakeFullHtml(stPathStartApp, Data, lb_Список_проверок);
        }

        /// <summary>
        /// Maps a list position to a check number by reading that entry's byCommand. It returns -1
        /// when the list, its item source, the cast or the index is not usable.
        /// </summary>
        int GetNumberProwerka(int selectedIndex) //по индексу выбранного пункта в списке получить команду
        {
            if (lb_Список_проверок != null)
                if (lb_Список_проверок.ItemsSource != null)
                {
                    // The cast succeeds only when the items are a ListBoxItems_PVZ_90; any other
                    // item source gives -1.
                    ListBoxItems_PVZ_90 ls = lb_Список_проверок.ItemsSource as ListBoxItems_PVZ_90;
                    if (ls != null)
                        if (selectedIndex >= 0 && ls.Count > selectedIndex)
                        {
                            ListBoxItemSP lss = ls[selectedIndex];
                            if (lss != null)
                                return lss.byCommand;
                        }
                }
            return -1;
        }

        public void UpdateAndShowWinProtocol(int selectedIndex)
        {
            // Re-runs the selection handler, which reads the list's current selection itself, so
            // the page is rebuilt from the latest Data. The handler ignores sender and event
            // arguments, so passing nulls is harmless.
            lb_Список_проверок_SelectionChanged(null, null);
        }

        /// <summary>
        /// Запрос принудительной остановки потоков
        /// </summary>
        public void RequestStopAllThread()
        {
        }

        //
        // методы обработки взаимодействия пользователя с интерфейсом
        private void btnStartProverka_Click(object sender, RoutedEventArgs e)
        {
            // The start button behaves exactly like double-clicking the currently selected entry.
            lb_Список_проверок_MouseDoubleClick(null, null);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Data is saved on unload only while the control is enabled.
            if (IsEnabled)
                Data.Save("LAST.PVZ_90");
        }
    }

    /// <summary>
    /// Список стартовых проверок параметров
    /// </summary>
    public class ListBoxItems_PVZ_90 : System.Collections.Generic.List<ListBoxItemSP>
    {
        /// <summary>
        /// конструктор, заполняющий лист данными
        /// </summary>
        public ListBoxItems_PVZ_90()
        {
            // The list order differs from the numeric order. For example, position 4 carries
            // number 5 and position 7 carries number 6. The short argument matches the case labels
            // in the double-click switch, so reordering entries changes which template and window
            // a position opens.
            Add(new ListBoxItemSP("Файл, предприятие, объект, присоединение", "no", (short)0, (byte)0));
            Add(new ListBoxItemSP("Внешний осмотр, проверка механической части", "no", (short)1, (byte)0));
            Add(new ListBoxItemSP("Сопротивление изоляции приемопередатчика", "no", (short)2, (byte)0));
            Add(new ListBoxItemSP("Проверка блока питания", "no", (short)3, (byte)0));
            Add(new ListBoxItemSP("Проверка генератора сетки частот (ГСЧ)", "no", (short)5, (byte)0));
            Add(new ListBoxItemSP("Характеристика входного сопротивления", "no", (short)9, (byte)0));
            Add(new ListBoxItemSP("Частотная характеристика затухания линейного фильтра", "no", (short)28, (byte)0));
            Add(new ListBoxItemSP("Выходная мощность передатчика", "no", (short)6, (byte)0));
            Add(new ListBoxItemSP("АЧХ фильтров приемника", "no", (short)4, (byte)0));
            Add(new ListBoxItemSP("Проверка распределения усиления по тракту приема", "no", (short)29, (byte)0));
            Add(new ListBoxItemSP("Проверка амплитудной характеристики тракта приема", "no", (short)30, (byte)0));
            Add(new ListBoxItemSP("Проверка блока УПР", "no", (short)8, (byte)0));
            Add(new ListBoxItemSP("Остаточное напряжение передатчика", "no", (short)7, (byte)0));
            Add(new ListBoxItemSP("Проверка характеристики манипуляции", "no", (short)14, (byte)0));
            Add(new ListBoxItemSP("Проверка чувствительности приемника", "no", (short)11, (byte)0));
            Add(new ListBoxItemSP("Проверка затухания ВЧ кабеля и фильтра присоединения", "no", (short)31, (byte)0));
            Add(new ListBoxItemSP("Проверка Zвх ВЧ кабеля", "no", (short)32, (byte)0));
            Add(new ListBoxItemSP("Проверка затухания ВЧ канала", "no", (short)33, (byte)0));
        }
    }
}
