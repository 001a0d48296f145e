/*
 * A WPF control that lists test procedures and, for the selected row, shows a matching HTML page
 * in the browser control wb. It can also open a modal check dialog for that row. A row's list
 * position is turned into a command number by GetNumberProwerka. On selection that number names a
 * page, {number}.html, which PrepareData fills with values from Data; on double-click it picks the
 * CheckMain subclass to open. Data is shared by every dialog and by every page fill: it is handed
 * to the dialog, replaced when the dialog reports Result, and saved to LAST.ANKA_AVPA_PRM. The
 * static mediator carries messages out through SendMsg. Both constructors do nothing unless
 * proc.iTypeStartProg is 104, so in any other mode no component is initialised and Data stays
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using common_sp;
using DrvRetHF64;
using proc_func_const;


namespace R64_ANKA_AVPA_PRM
{
    public partial class ANKA_AVPA_PRM_SPEC_PROG
    {
        /// <summary>
        /// Parameter and result set shared with every check dialog and with template filling; it is
        /// enumerated by check number (byNumberProv) and replaced by a dialog's GetParam only when
        /// that dialog reports Result.
        /// </summary>
        public ANKA_AVPA_PRM_Param_and_Result Data;
        /// <summary>
        /// Never read by this control itself; it is handed to each check dialog, both in the
        /// dialog's initializer and again just before SetParam.
        /// </summary>
        public object drv;
        /// <summary>
        /// Static, so every instance of this control shares the last mediator set; SendMsg drops
        /// messages while it is null, and each check dialog is built with it.
        /// </summary>
        public static GroupMediator mediator = null;
        /// <summary>
        /// Ends with a backslash, so plain concatenation such as stPathStartApp + "html.css" or
        /// "{0}{1}.html" gives a path inside this folder.
        /// </summary>
        public string stPathStartApp = AppDomain.CurrentDomain.BaseDirectory + @"ANKA_AVPA_PRM\";

        public ANKA_AVPA_PRM_SPEC_PROG()
        {
            // Returning here skips InitializeComponent and the creation of Data, leaving the
            // control without a visual tree or a parameter set.
            if (proc.iTypeStartProg!=104) return;
            InitializeComponent();
            try
            {
                // The start page is shown only if it exists; any exception from building the Uri
                // or setting Source is swallowed, so Data is still created below.
                string filename = string.Format(@"{0}ANKA_AVPA_PRM.html", stPathStartApp);
                if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                {
                    wb.Source = new Uri(filename);
                }
            }
            catch (Exception)
            {
            }
            Data = new ANKA_AVPA_PRM_Param_and_Result();
        }

        /// <summary>
        /// Runs the parameterless constructor first, then repeats the start-type check so the
        /// mediator is stored only when that constructor went past its own early return.
        /// </summary>
        public ANKA_AVPA_PRM_SPEC_PROG(proc_func_const.GroupMediator Mediator) : this()
        {
            if (proc.iTypeStartProg!=104) return;
            SetMediator(Mediator);
        }

        /// <summary>
        /// Writes the static field, so it changes the mediator for every instance, not only this
        /// one.
        /// </summary>
        public void SetMediator(GroupMediator Mediator)
        {
            mediator = Mediator;
        }

        private void lb_Список_проверок_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Picks the page for the current selection; it returns at once while the control is
        /// disabled. For example, the row at index 6 has number 3, so ...\ANKA_AVPA_PRM\3.html is
        /// filled through PrepareData if it exists. Header rows have number 5000, so they show
        /// 5000.html only if such a file exists; otherwise they, and a missing selection, fall back
        /// to ANKA_AVPA_PRM.html.
        /// </summary>
        private void lb_Список_проверок_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsEnabled == false) return;
            string filename = string.Empty;
            try
            {
                // GetNumberProwerka gives -1 for no selection, an unresolved row or a foreign
                // ItemsSource, which sends the view to the start page.
                if (lb_Список_проверок != null && lb_Список_проверок.SelectedIndex >= 0 && GetNumberProwerka(lb_Список_проверок.SelectedIndex) >= 0)
                {
                    int iProv = GetNumberProwerka(lb_Список_проверок.SelectedIndex);
                    string temp = string.Format(@"{0}{1}.html", stPathStartApp, iProv);
                    if (!string.IsNullOrEmpty(temp) && File.Exists(temp))
                    {
                        // PrepareData returns the path of the filled copy, or the template path
                        // itself when the helper throws, so something is shown either way.
                        filename = PrepareData(temp);//необходимо заменить параметры
                    }
                    else
                    {
                        filename = string.Format(@"{0}ANKA_AVPA_PRM.html", stPathStartApp);
                    }
                }
                else
                {
                    filename = string.Format(@"{0}ANKA_AVPA_PRM.html", stPathStartApp);
                }

                // The file is checked again because PrepareData may return a different path; if it
                // is missing nothing is navigated, and any exception is swallowed.
                if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                {
                    Uri uri = new Uri(filename);
                    wb.Navigate(uri);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Delegates filling to proc_sp.PrepareDataHTML with the app folder and the current Data,
        /// forwarding boMakeFull; on any exception the unfilled template path is returned instead.
        /// </summary>
        private string PrepareData(string path, bool boMakeFull= false)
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
        /// Fills a template locally. It copies html.css and 1.png into
        /// %temp%\dynamics\retomhf64\temp\, then reads the template line by line in code page 1251.
        /// Each &lt;%...%&gt; placeholder is replaced, and the result is written to a same-named
        /// file in that folder, whose path is returned. On any failure the original path is
        /// returned.
        /// </summary>
        private string PrepareData2(string path)
        {
            try
            {
                string srcCss = stPathStartApp + "html.css";
                string srcPng = stPathStartApp + "1.png";
                string Temp = Environment.GetEnvironmentVariable("temp") + @"\dynamics\retomhf64\temp\";
                // The folder is created when needed, and the stylesheet and image are copied with
                // overwrite so they sit beside the generated page.
                proc.CheckCreateDirectory(Temp);

                if (Temp != null)
                {
                    string dstCss = Path.Combine(Temp, "html.css");
                    string dstPng = Path.Combine(Temp, "1.png");
                    proc.FileCopy(srcCss, dstCss, true);
                    proc.FileCopy(srcPng, dstPng, true);

                    if (File.Exists(path))
                    {
                        string fileName = Path.GetFileName(path);
                        if (fileName != null)
                        {
                            string dst = Path.Combine(Temp, fileName);
                            // The old output is deleted first because the writer below opens in
                            // append mode and would otherwise add to the previous contents.
                            proc.FileDelete(dst, true);

                            StreamReader sr = null;
                            StreamWriter sw = null;

                            bool res = false;
                            try
                            {
                                sr = new StreamReader(path, System.Text.Encoding.GetEncoding(1251));
                                sw = new StreamWriter(dst, true, System.Text.Encoding.GetEncoding(1251));

                                string stt;
                                while ((stt = sr.ReadLine()) != null)
                                {
                                    // Placeholder form: "<%", an optional letter G (graph image),
                                    // P (parameter) or D (app folder), then "check-index" with an
                                    // optional "_format", then "%>". Without one of those letters
                                    // i stays 0.
                                    int istart = stt.IndexOf("<%");
                                    string stStart = string.Empty, stEnd = string.Empty;

                                    while (istart != -1)
                                    {
                                        stStart = string.Empty;
                                        stEnd = string.Empty;
                                        if (stt.Length >= istart)
                                        {
                                            stStart = stt.Substring(0, istart);
                                        }

                                        int i = 0;
                                        // Each recognised letter moves istart one further so that,
                                        // after the +2 for "<%", it points at the first digit. For
                                        // "<%P3-2_F2%>" at position 0: crit is 'P', i becomes 2
                                        // and istart becomes 3.
                                        char crit = char.ToUpper(stt[istart + 2]);
                                        if (crit == 'G')
                                        {
                                            istart += 1;
                                            i = 1;
                                        }
                                        else if (crit == 'P')
                                        {
                                            istart += 1;
                                            i = 2;
                                        }
                                        else if (crit == 'D')
                                        {
                                            istart += 1;
                                            i = 3;
                                        }
                                        istart += 2;

                                        // Searched from the start of the current line text, so it
                                        // finds the first "%>" in the line as rewritten so far.
                                        int iend = stt.IndexOf("%>");
                                        if (iend != -1)
                                        {
                                            string str2 = stt.Substring(istart, iend - istart);

                                            // The "-" is looked for only inside the placeholder
                                            // body. Continuing the example: iend is 9, nRT1 is 4
                                            // and nRT2 is 6, so param2 is "3", param3 is "2", and
                                            // the format suffix is "F2".
                                            int nRT1 = stt.IndexOf("-", istart, iend - istart);
                                            if (nRT1 != -1)
                                            {
                                                int nRT2 = stt.IndexOf("_", nRT1, iend - istart);
                                                string param2 = stt.Substring(istart, nRT1 - istart);
                                                string param3 = stt.Substring(nRT1 + 1, (nRT2 != -1 ? nRT2 : iend) - (nRT1 + 1));

                                                // TryParse leaves 0 on failure, and the Parse that
                                                // follows repeats the same value. An index of 0
                                                // fails the check below, so that placeholder stays
                                                // in the line unchanged.
                                                int param2Int = 0;
                                                if (int.TryParse(param2, out param2Int))
                                                {
                                                    param2Int = int.Parse(param2);
                                                }
                                                int param3Int = 0;
                                                if (int.TryParse(param3, out param3Int))
                                                {
                                                    param3Int = int.Parse(param3);
                                                }

                                                string param = string.Empty;
                                                if (param2Int >= 0 && param3Int > 0)
                                                {
                                                    if (Data != null)
                                                    {
                                                        // First Data entry whose check number matches; when
                                                        // none exists, param stays empty and the placeholder
                                                        // is replaced by nothing.
                                                        ListParamProverka par = Data.FirstOrDefault(t => (t.byNumberProv == param2Int));
                                                        if (par != null)
                                                        {
                                                            // The index is 1-based, so "<%G3-1%>" reads
                                                            // CollectionGraph[0]. The link to 1.png in the app
                                                            // folder is kept unless that entry begins with the
                                                            // five characters "iVBOR"; in that case it is
                                                            // embedded inline as a data:image/png;base64 URI.
                                                            if (i == 1)//png file
                                                            {
                                                                param = stPathStartApp + "1.png";
                                                                if (par.CollectionGraph != null && par.CollectionGraph.Count > param3Int - 1)
                                                                {
                                                                    var strPNG = par.CollectionGraph[param3Int - 1];
                                                                    if (strPNG.Length > 4 && strPNG.Substring(0, 5) == "iVBOR")
                                                                    {
                                                                        param = "data:image/png;base64," + strPNG;
                                                                    }
                                                                }
                                                            }
                                                            else if (i == 2)
                                                            {
                                                                // Again 1-based: "<%P3-2%>" inserts
                                                                // CollectionParam[1], or nothing if the list is
                                                                // shorter.
                                                                if (par.CollectionParam != null && par.CollectionParam.Count > param3Int - 1)
                                                                {
                                                                    param = par.CollectionParam[param3Int - 1];
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // Formatting applies only to non-graph placeholders
                                                    // that have a "_" suffix and a value of at least two
                                                    // characters not starting with 'P'. The value goes
                                                    // through proc.FullConvertFrom and then
                                                    // double.ToString with the suffix as a .NET format
                                                    // string, using the current culture; for example
                                                    // 12.345 with "F2" gives "12.35". Results at or
                                                    // below double.MinValue/2 become "---". An invalid
                                                    // format string leaves the raw text in place.
                                                    if (nRT2 != -1 && i != 1 && param.Length > 1 && param[0] != 'P')
                                                    {
                                                        string sPrecession = stt.Substring(nRT2 + 1, iend - (nRT2 + 1));
                                                        {
                                                            double p2 = proc.FullConvertFrom(param); if (p2 > double.MinValue / 2)
                                                            {                                                                
                                                                try
                                                                {
                                                                    param = p2.ToString(sPrecession);
                                                                }
                                                                catch (FormatException)
                                                                {
                                                                }
                                                            }
                                                            else param = "---";
                                                        }
                                                    }
                                                    // Text after "%>" is kept, and the line is rebuilt
                                                    // as prefix + value + suffix, so positions of later
                                                    // placeholders shift by the length difference.
                                                    if (stt.Length >= iend + 2)
                                                    {
                                                        stEnd = stt.Substring(iend + 2);
                                                    }
                                                    stt = stStart + param + stEnd;
                                                }
                                            }
                                            else if (crit == 'D')
                                            {
                                                // A placeholder body with no "-" and the letter D is
                                                // replaced by the app folder path; for example
                                                // "<%D%>html.css" becomes
                                                // "...\ANKA_AVPA_PRM\html.css".
                                                if (stt.Length >= iend + 2)
                                                {
                                                    stEnd = stt.Substring(iend + 2);
                                                }
                                                stt = stStart + stPathStartApp + stEnd;
                                            }
                                        }
                                        // The next search resumes just past where the current
                                        // placeholder began, in the rewritten line. A placeholder
                                        // left unreplaced is therefore skipped rather than found
                                        // again, and the loop ends once the line is shorter than
                                        // that point.
                                        istart = stt.Length > (istart + 1) ? stt.IndexOf("<%", istart + 1) : -1;//<% options -D2- %>
                                    }//while (istart != -1)

                                    // Every line is written out whether or not it held a
                                    // placeholder.
                                    sw.WriteLine(stt);
                                }

                                res = true;
                            }
                            catch (Exception e)
                            {
                                // An error while reading or writing is printed to the console, and
                                // res = false makes the method return the original template path.
                                Console.WriteLine(e.ToString());
                                res = false;
                            }
                            finally
                            {
                                // The streams are closed even after an error, with the writer
                                // flushed first, so a partly written output file can remain in the
                                // temp folder.
                                if (sr != null) sr.Close();
                                if (sw != null)
                                {
                                    sw.Flush();
                                    sw.Close();
                                }

                            }
                            if (res)
                            {
                                return dst;
                            }

                        }//if (fileName != null)
                    }//if (File.Exists(path))

                }//if (Temp != null)
            }
            catch (Exception)
            {
                return path;
            }
            return path;
        }

        /// <summary>
        /// A variant selection handler that builds the file name straight from the list position as
        /// SelectedIndex + 2, so index 0 gives "2.html". It ignores the rows' command numbers and
        /// does no template filling.
        /// </summary>
        private void lb_Список_проверок_SelectionChanged_new(object sender, SelectionChangedEventArgs e)
        {
            if (IsEnabled == false) return;

            try
            {
                if (lb_Список_проверок != null && lb_Список_проверок.SelectedIndex >= 0)
                {
                    string filename = string.Format(@"{0}{1}.html", stPathStartApp, (lb_Список_проверок.SelectedIndex + 2));
                    if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                    {
                        Uri uri = new Uri(filename);
                        wb.Navigate(uri);
                    }
                }
                else
                {
                    string filename = string.Format(@"{0}ANKA_AVPA_PRM.html", stPathStartApp);
                    if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                    {
                        Uri uri = new Uri(filename);
                        wb.Navigate(uri);
                    }
                }

            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Forwards up to six optional objects to the static mediator; nothing is sent while no
        /// mediator has been set.
        /// </summary>
        public void SendMsg(long message, long command, object oParam1 = null, object oParam2 = null, object oParam3 = null,
                                 object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            if (mediator != null)
            {
                mediator.SendMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            }
        }

        private void lb_Список_проверок_TouchEnter(Object sender, TouchEventArgs e)
        {
        }

        /// <summary>
        /// Wraps the whole action in two mediator messages sent through Dispatcher.Invoke: command
        /// 69 before and 70 after. The selected row's number picks the dialog class, and each
        /// dialog gets the mediator and a NumProverka equal to that number. Headers (5000), -1 and
        /// the numbers with an empty case open nothing, so only the two messages are sent.
        /// </summary>
        private void lb_Список_проверок_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
                                             SendMsg(10001L, 69L)
                ));

            if (lb_Список_проверок != null)
            {
                CheckMain NabProv = null;
                switch (GetNumberProwerka(lb_Список_проверок.SelectedIndex))
                {
                    // The first list row has number 0, so double-clicking it opens check_01.
                    case 0: NabProv = new check_01(mediator) { NumProverka = 0 }; break;
                    case 27: NabProv = new check_28(mediator) { NumProverka = 27 }; break; //Проверка электрических характеристик
                    case 300: NabProv = new check_0301(mediator) { NumProverka = 300 }; break;
                    case 301: NabProv = new check_0302(mediator) { NumProverka = 301 }; break;
                    case 302: NabProv = new check_0303(mediator) { NumProverka = 302 }; break;
                    case 3: NabProv = new check_04(mediator) { drv = drv, NumProverka = 3 }; break; //Проверка выходных напряжений
                    case 305: NabProv = new check_0405(mediator) { drv = drv, NumProverka = 305 }; break; //Проверка выходных напряжений приемника
                    case 4: NabProv = new check_05(mediator) { drv = drv, NumProverka = 4 }; break; //Проверка несущих частот
                    case 5: NabProv = new check_06(mediator) { drv = drv, NumProverka = 5 }; break;
                    case 11: NabProv = new check_12(mediator) { drv = drv, NumProverka = 11 }; break;//Проверка и регулирование чувствительности и ограничения
                    case 23: NabProv = new check_24(mediator) { drv = drv, NumProverka = 23 }; break;//Проверка совместной работы Ф.ВЫХ с выходными узлами УВ
                    case 24: NabProv = new check_25(mediator) { drv = drv, NumProverka = 24 }; break; //Проверка выходных узлов (УВ) и выходных реле
                    case 25: NabProv = new check_26(mediator) { drv = drv, NumProverka = 25 }; break;//Проверка частотных характеристик рабочего затухания фильтров Ф.Вых.
                    case 26: NabProv = new check_27(mediator) { drv = drv, NumProverka = 26 }; break;//Проверка напряжений в измерительных гнездах узлов 
                    case 36: NabProv = new check_37(mediator) { drv = drv, NumProverka = 36 }; break;//ВРЕМЯ АНТИДРЕБЕЗГА КОМАНД
                    case 30: NabProv = new check_31(mediator) { drv = drv, NumProverka = 30 }; break;//Частотная характеристика фильтра Фкан
                    case 31: NabProv = new check_32(mediator) { drv = drv, NumProverka = 31 }; break;//Частотная характеристика фильтра Ф3.12
                    case 32: NabProv = new check_33(mediator) { drv = drv, NumProverka = 32 }; break;//Частотная характеристика дискриминатора
                    case 33: NabProv = new check_34(mediator) { drv = drv, NumProverka = 33 }; break;//Частотная характеристика фильтра Фвх
                    case 34: NabProv = new check_35(mediator) { drv = drv, NumProverka = 34 }; break;//Частотная характеристика фильтра ПФВЧ-1
                    case 35: NabProv = new check_36(mediator) { drv = drv, NumProverka = 35 }; break;//Частотная характеристика тракта приема

                    // These numbers have no dialog here; NabProv stays null and only the two
                    // mediator messages are sent.
                    case 1: break;    //Проверка прохождения памяти УСВН
                    case 2: break;    //Проверка согласованности местного и дистанционного управления
                    case 6: break;    //Частотная и фазо частотная характеристика цепей ЛЗО передатчика
                    case 7: break;    //Измерение динамических параметров приемника ч.1
                    case 8: break;    //Измерение динамических параметров приемника ч.2
                    case 10: break;    //Проверка несущих частот устройства АЧР, ЧАПВ
                    case 12: break;    //Проверка работы при граничных значениях напряжений первичных и вторичных источников питания
                    case 13: break;    //Проверка регулирования уровней несущих частот при подаче сигнала изменения уровня
                    case 15: break;    //Проверка гальванической развязки
                    case 18: break;    //Проверка продолжительности включения радиопередатчика
                    case 19: break;    //Измерение параметров модуляции сигнала
                    case 20: break;    //Проверка защиты радиопередатчика от подачи высокочастотного напряжения при отключенных кабелях
                    case 21: break;    //Проверка отсутствия положительной обратной связи в УВВ
                    case 22: break;    //Проверка работы защит УВ
                    case 28: break;    //Проверка обнаружения ложнопринятых и пропущенных предупредительных сигналов
                    case 29: break;    //Частотные характеристики информационных каналов
                    case 303: break;     //Проверка работы при отключенных выходных кабелях с подключенными выходными фильтрами и короткозамыканием 
                    case 304: break; //Проверка падения напряжений в переходных сопротивлениях выходных реле приемника
                    default: break;
                }
                if (NabProv != null)
                {
                    // drv is set again for every dialog, including those whose initializer did not
                    // set it.
                    NabProv.drv = drv;
                    // The dialog runs modally on the current Data; its GetParam result becomes
                    // Data only when it reports Result, otherwise the earlier Data is kept.
                    NabProv.SetParam(Data);
                    NabProv.ShowDialog();
                    if (NabProv.Result)
                    {
                        Data = NabProv.GetParam();
                    }
                    // After the modal dialog returns, its threads are stopped and its mediator
                    // detached before Cancel is cleared and the window closed.
                    NabProv.RequestStopAllThread();
                    NabProv.DisableMediator();
                    NabProv.Cancel = false;
                    NabProv.Close();
                    // Data is saved whether or not the dialog reported Result, and the page for
                    // the current row is then refilled so it shows the latest values.
                    Data.Save("LAST.ANKA_AVPA_PRM");
                    UpdateAndShowWinProtocol(lb_Список_проверок.SelectedIndex);
                }
                NabProv = null;
            }
            // This closing message is sent even when no dialog was opened.
            this.Dispatcher.Invoke(new Action(() =>
                SendMsg(10001L, 70L)
                )); 

        }

        /// <summary>
        /// Delegates to proc_sp with the app folder, the current Data and the list box itself.
        /// </summary>
        public string MakeFullHtml()
        {
            return proc_sp.MakeFullHtml(stPathStartApp, Data, lb_Список_проверок);
        }

        /// <summary>
        /// Turns a list position into its command number. A header row returns 5000, and a missing
        /// list, a missing item or an out-of-range index (also -1, nothing selected) returns -1.
        /// </summary>
        private int GetNumberProwerka(int selectedIndex)
        {
            if (lb_Список_проверок != null && lb_Список_проверок.ItemsSource != null)
            {

                // The as-cast gives null for any other ItemsSource type, which also yields -1.
                ListBoxItems_ANKA_AVPA_PRM curPosition = lb_Список_проверок.ItemsSource as ListBoxItems_ANKA_AVPA_PRM;
                if (curPosition != null && selectedIndex >= 0 && curPosition.Count > selectedIndex)
                {
                    ListBoxItemSP itm = curPosition[selectedIndex];
                    if (itm != null)
                    {
                        return itm.byCommand;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// selectedIndex is not used; the selection handler is re-run with null arguments and reads
        /// the list's current selection itself.
        /// </summary>
        public void UpdateAndShowWinProtocol(int selectedIndex)
        {
            lb_Список_проверок_SelectionChanged(null, null);
        }//UpdateAndShowWinProtocol()

        public void RequestStopAllThread()
        {
        }

        /// <summary>
        /// The start button follows exactly the double-click path for the current selection.
        /// </summary>
        private void btnStartProverka_Click(object sender, RoutedEventArgs e)
        {
            lb_Список_проверок_MouseDoubleClick(null, null) ;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Data is saved on unload only while the control is enabled.
            if (IsEnabled)
            {
                Data.Save("LAST.ANKA_AVPA_PRM");
            }
        }
    }

    /// <summary>
    /// Item source for the list box. Its order fixes the list positions that GetNumberProwerka maps
    /// to numbers, so reordering changes which dialog and page each position opens. Apart from the
    /// 5000 header rows, each numeric third argument matches a case in the double-click switch and
    /// a {number}.html page.
    /// </summary>
    public class ListBoxItems_ANKA_AVPA_PRM : List<ListBoxItemSP>
    {
        public ListBoxItems_ANKA_AVPA_PRM()
        {
            // упорядочение меняет номера листбоксов!!!

            //Инвертор
            Add(new ListBoxItemSP("Файл, предприятие, объект, присоединение", "no", (byte)0,0));
            // Header rows use 5000, which has no case in the switch, so double-clicking them opens
            // nothing.
            Add(new ListBoxItemSP("Инвертор И6", "no", 5000, 0));
            Add(new ListBoxItemSP("Измерение сопротивления изоляции", "no", 300, 1));
            Add(new ListBoxItemSP("Проверка электрических характеристик", "no", 27, 1));
                  
            //АНКА приемник
            Add(new ListBoxItemSP("АНКА приемник", "no", 5000, 0));
            Add(new ListBoxItemSP("Измерение сопротивления изоляции", "no", 301, 1));
            Add(new ListBoxItemSP("Проверка напряжений блока питания и стабилизаторов", "no", 3, 1));
            Add(new ListBoxItemSP("Проверка чувствительности и ограничения", "no", 11, 1));
            Add(new ListBoxItemSP("Проверка совместной работы Ф.ВЫХ с выходными узлами УВ", "no", 23, 1));
            Add(new ListBoxItemSP("Проверка выходных узлов (УВ) и выходных реле", "no", 24, 1));
            Add(new ListBoxItemSP("Проверка частотных характеристик рабочего затухания фильтров Ф.Вых.", "no", 25, 1));
            Add(new ListBoxItemSP("Частотная характеристика фильтра Ф3.12", "no", 31, 1));
            Add(new ListBoxItemSP("Частотная характеристика дискриминатора", "no", 32, 1));
            Add(new ListBoxItemSP("Проверка напряжений в измерительных гнездах узлов ", "no", 26, 1));
            Add(new ListBoxItemSP("Проверка времени антидребезга команд", "no", 36, 1));

            //АВПА приемник
            Add(new ListBoxItemSP("АВПА приемник", "no", 5000, 0));
            Add(new ListBoxItemSP("Измерение сопротивления изоляции", "no", 302, 1));
            Add(new ListBoxItemSP("Проверка напряжений блока питания и стабилизаторов", "no", 305, 1));
            Add(new ListBoxItemSP("Проверка несущих частот", "no", 5, 1));
            Add(new ListBoxItemSP("Частотная характеристика фильтра Фкан", "no", 30, 1));
            Add(new ListBoxItemSP("Частотная характеристика фильтра Фвх", "no", 33, 1));
            Add(new ListBoxItemSP("Частотная характеристика фильтра ПФВЧ-1", "no", 34, 1));
            Add(new ListBoxItemSP("Частотная характеристика тракта приема", "no", 35, 1));
        }
    }//ListBoxItems_ANKA_AVPA_PRM
}
