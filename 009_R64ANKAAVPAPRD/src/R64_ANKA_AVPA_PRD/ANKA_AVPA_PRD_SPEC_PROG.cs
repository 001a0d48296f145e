/*
 * Shows a list of checks next to a web browser pane. Selecting an entry displays that check's HTML
 * page, filled from the shared result data. Double-clicking an entry, or pressing the start
 * button, opens the matching check dialog and passes it drv and the current Data. When the dialog
 * reports success, its returned data replaces Data. In either case the data is saved to
 * LAST.ANKA_AVPA_PRD and the page is rebuilt through the selection handler. Both constructors stop
 * early unless proc.iTypeStartProg is 105. A converter turns step codes into status text, and a
 * list class supplies each entry's command number.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.IO;
using DrvRetHF64;
using proc_func_const;
using common_sp;
using System.Globalization;

namespace R64_ANKA_AVPA_PRD
{
    /// <summary>
    /// One-way conversion of a step code to a label. Bytes 1 to 5 get fixed texts and any other
    /// value gives an empty string. ConvertBack always returns null, so a two-way binding writes
    /// nothing back.
    /// </summary>
    [ValueConversion(typeof(byte), typeof(string))]
    public class Step14ToSTRConverter : System.Windows.Data.IValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var color = Brushes.Transparent;
			// System.Convert.ToByte turns a null value into 0, which yields an empty label. A
			// number outside 0..255 throws instead of returning text.
			byte d1 = System.Convert.ToByte(value);
			string retValue = string.Empty;
			switch (d1)
			{
				case 1:
					retValue = "Поиск Uч.осн, шаг U = +0.02 до замыкания D1";
					break;
				case 2:
					retValue = "Поиск Uч.осн, шаг U = -0.01 до размыкания D1";
					break;
				case 3:
					retValue = "Поиск Uч.осн, шаг U = +0.01 до замыкания D1";
					break;
				case 4:
					retValue = "Поиск f1";
					break;
				case 5:
					retValue = "Поиск f2";
					break;
			}
			return retValue;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
    /// <summary>
    /// Логика взаимодействия для ANKA_AVPA_PRD_SPEC_PROG.xaml
    /// </summary>
    public partial class ANKA_AVPA_PRD_SPEC_PROG : UserControl
    {
        /// <summary>
        /// Base folder for every template, stylesheet and image used here. Each path below is built
        /// by plain concatenation onto it, so the value keeps its trailing backslash.
        /// </summary>
        public string stPathStartApp = AppDomain.CurrentDomain.BaseDirectory + "ANKA_AVPA_PRD\\";
        /// <summary>
        /// Result data shared with every check dialog. It is created only by the parameterless
        /// constructor after the gate, replaced after a successful dialog, and saved after each
        /// dialog and on unload.
        /// </summary>
        public ANKA_AVPA_PRD_Param_and_Result Data;

        /// <summary>
        /// Handed to every check dialog as is; this class only reads it.
        /// </summary>
        public object drv = null;
        /// <summary>
        /// Static, so every instance of this control forwards messages through whichever mediator
        /// was set last.
        /// </summary>
        public static GroupMediator mediator;


        public ANKA_AVPA_PRD_SPEC_PROG()
        {
            // Returning here skips InitializeComponent and leaves Data null, so the rest of the
            // class assumes the gate passed.
            if (proc.iTypeStartProg != 105)
                return;
            InitializeComponent();
            // If the start page is absent, the browser stays empty. Exceptions here are swallowed
            // so that Data is still created.
            try
            {
                string f1 = string.Format(@"{0}{1}", stPathStartApp, "ANKA_AVPA_PRD.html");

                if (!string.IsNullOrEmpty(f1) && System.IO.File.Exists(f1))
                {
                    wb.Source = new Uri(f1);
                }
            }
            catch (Exception e)
            {
            }
            Data = new ANKA_AVPA_PRD_Param_and_Result();
        }

        /// <summary>
        /// this() runs first and applies the same gate, so when it fails the mediator is never set.
        /// </summary>
        public ANKA_AVPA_PRD_SPEC_PROG(GroupMediator Mediator)
            : this()
        {
            if (proc.iTypeStartProg != 105)
                return;
            SetMediator(Mediator);
        }
        public void SetMediator(GroupMediator Mediator)
        {
            mediator = Mediator;
        }

        private void lb_Список_проверок_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{

		}

		/// <summary>
		/// Picks the page to show. If the selected item has a command number of 0 or more and
		/// &lt;number&gt;.html exists, that file goes through PrepareData so results are filled in.
		/// Otherwise the default ANKA_AVPA_PRD.html is shown. Example: the item with command 27
		/// loads 27.html, and a heading with command 5000 falls back to the default when 5000.html
		/// is absent.
		/// </summary>
		private void lb_Список_проверок_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A disabled control ignores selection, which also makes UpdateAndShowWinProtocol do
            // nothing.
            if (!IsEnabled)
                return;
            string p = string.Empty;
            try
            {
                if (lb_Список_проверок != null && lb_Список_проверок.SelectedIndex >= 0 && GetNumberProwerka(lb_Список_проверок.SelectedIndex) >= 0)
                {
                    int nomProv = GetNumberProwerka(lb_Список_проверок.SelectedIndex);
                    string f1 = string.Format(@"{0}{1}.html", stPathStartApp, nomProv);

                    if (!string.IsNullOrEmpty(f1) && System.IO.File.Exists(f1))
                    {
                        p = PrepareData(f1);
                    }
                    else
                    {
                        p = string.Format(@"{0}{1}", stPathStartApp, "ANKA_AVPA_PRD.html");
                    }
                }
                else
                {
                    p = string.Format(@"{0}{1}", stPathStartApp, "ANKA_AVPA_PRD.html");
                }

                // PrepareData may return a generated file or the unchanged template, and only an
                // existing file is navigated to.
                if (!string.IsNullOrEmpty(p) && System.IO.File.Exists(p))
                {
                    Uri uri = new Uri(p);
                    wb.Navigate(uri);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Delegates placeholder filling to proc_sp.PrepareDataHTML with the base folder and
        /// current Data. Any exception returns the unfilled template path, so the page still opens,
        /// just without values.
        /// </summary>
        string PrepareData(string path, bool boMakeFull = false)
        {
            try
            {
                return proc_sp.PrepareDataHTML(path, stPathStartApp, Data, boMakeFull);
            }
            catch (Exception e)
            {
                return path;
            }
        }


        /// <summary>
        /// Copies html.css and 1.png into a temp folder, then rewrites the given HTML into that
        /// folder line by line, replacing &lt;%...%&gt; placeholders. It returns the new file's
        /// path, or the original path when the template is missing or rewriting fails.
        /// </summary>
        string PrepareData2(string path)
        {
            try
            {
                string pathCSS = stPathStartApp + "html.css";
                string pathPNG = stPathStartApp + "1.png";
                // The folder comes from the temp environment variable; CheckCreateDirectory is
                // called before any file is copied there.
                string tempDir = Environment.GetEnvironmentVariable("temp") + @"\testsoft\retomhf64\temp\";
                proc.CheckCreateDirectory(tempDir);
                if (tempDir != null)
                {
                    string fileCSS = Path.Combine(tempDir, "html.css");
                    string filePNG = Path.Combine(tempDir, "1.png");
					proc.FileCopy(pathCSS, fileCSS, true);
					proc.FileCopy(pathPNG, filePNG, true);
                    if (File.Exists(path))
                    {
                        string fileName = Path.GetFileName(path);
                        if (fileName != null)
                        {
                            string pathHTML = Path.Combine(tempDir, fileName);
							// The writer below opens in append mode, so an old copy must be
							// deleted first or the page would be written twice.
							proc.FileDelete(pathHTML, true);

                            StreamReader file1 = null;
                            StreamWriter file = null;
                            bool bResult = false;
                            string line;
                            try
                            {
                                // Both reader and writer use code page 1251, so the template's
                                // Cyrillic text passes through unchanged.
                                file1 = new StreamReader(path, System.Text.Encoding.GetEncoding(1251));
                                file = new StreamWriter(pathHTML, true, System.Text.Encoding.GetEncoding(1251));
                                while ((line = file1.ReadLine()) != null)
                                {
                                    // Placeholder form: <% then an optional G, P or D, then
                                    // <check>-<index>, optionally _<format>, then %>. Example:
                                    // <%P27-3_F2%> takes CollectionParam[2] of check 27 and, if
                                    // proc.FullConvertFrom reads it as 1.234, writes 1.23.
                                    int iPosit = line.IndexOf("<%");
                                    string tagImage = string.Empty;
                                    while (iPosit != -1)
                                    {
                                        string left = string.Empty;
                                        string right = string.Empty;
                                        if (line.Length >= iPosit)
                                        {
                                            left = line.Substring(0, iPosit);
                                        }

                                        //ищем признак символа
                                        char csPriznak = char.ToUpper(line[iPosit + 2]);
                                        // G, P and D each shift the start one character further.
                                        // Without such a letter, the number starts right after <%,
                                        // but no lookup case matches, so the placeholder becomes
                                        // an empty string.
                                        switch (csPriznak)
                                        {
                                            case ('G'):
                                                iPosit++;
                                                break;
                                            case ('P'):
                                                iPosit++;
                                                break;
                                            case ('D'):
                                                iPosit++;
                                                break;
                                        }

                                        iPosit += 2;


                                        int iPositionEnd = line.IndexOf("%>");
                                        if (iPositionEnd != -1)
                                        {
                                            string strNumber = line.Substring(iPosit, iPositionEnd - iPosit);

                                            // The dash separates check number from parameter
                                            // index. Without one, only a D placeholder is
                                            // replaced.
                                            int tylda = line.IndexOf("-", iPosit, iPositionEnd - iPosit);
                                            if (tylda != -1)
                                            {
                                                // An underscore after the dash starts a .NET numeric
                                                // format string that runs up to %>.
                                                int podchericvanie = line.IndexOf("_", tylda, iPositionEnd - iPosit);


                                                string strNumProv = line.Substring(iPosit, tylda - iPosit);

                                                int iEnd = podchericvanie != -1 ? podchericvanie : iPositionEnd;
                                                string strParam = line.Substring(tylda + 1, iEnd - (tylda + 1));
                                                int numProv = 0;
                                                int numParam = 0;
                                                int parsed;
                                                if (int.TryParse(strNumProv, out parsed))
                                                    numProv = parsed;
                                                if (int.TryParse(strParam, out parsed))
                                                    numParam = parsed;

                                                string data = string.Empty;
                                                // The index is 1-based, so 0 or an unparsable index
                                                // leaves the line unchanged. Check number 0 is
                                                // accepted because the list has an entry with
                                                // command 0.
                                                if (numProv >= 0 && numParam > 0)
                                                {
                                                    if (Data != null)
                                                    {
                                                        // Only the first data entry with the matching check
                                                        // number is used.
                                                        ListParamProverka lp = Data.FirstOrDefault(t => t.byNumberProv == numProv);
                                                        if (lp != null)
                                                        {
                                                            switch (csPriznak)
                                                            {
                                                                case ('G'):
                                                                    // Default image used when the graph is missing or is
                                                                    // not in the expected form.
                                                                    data = stPathStartApp + "1.png";
                                                                    if (lp.CollectionGraph != null && lp.CollectionGraph.Count > numParam - 1)
                                                                    {
                                                                        string strGraph = lp.CollectionGraph[numParam - 1];
                                                                        // Only a stored string starting with the five
                                                                        // characters tested here is embedded as a base64 PNG
                                                                        // data URI.
                                                                        if (strGraph.Length > 4 && strGraph.Substring(0, 5) == "iVBOR")
                                                                        {
                                                                            data = "data:image/png;base64," + strGraph;
                                                                        }
                                                                    }
                                                                    break;
                                                                case ('P'):
                                                                    if (lp.CollectionParam != null && lp.CollectionParam.Count > numParam - 1)
                                                                    {
                                                                        data = lp.CollectionParam[numParam - 1];
                                                                    }
                                                                    break;
                                                            }
                                                        }
                                                    }


                                                    // Formatting applies to parameter values, never to
                                                    // graphs, and only when the value has more than one
                                                    // character and does not start with P.
                                                    if (podchericvanie != -1 && csPriznak != 'G')
                                                    {
                                                        if (data.Length > 1 && data[0] != 'P')
                                                        {
                                                            string strF = line.Substring(podchericvanie + 1, iPositionEnd - (podchericvanie + 1));

                                                            double outD = proc.FullConvertFrom(data);
                                                            // A result at or below half of double.MinValue is
                                                            // taken as not numeric and shown as ---. An invalid
                                                            // format string leaves the raw text in place.
                                                            if (outD > double.MinValue / 2)
                                                            {
                                                                try
                                                                {
                                                                    data = outD.ToString(strF);
                                                                }
                                                                catch (FormatException ex)
                                                                {
                                                                }
                                                            }
                                                            else
                                                            {
                                                                data = "---";
                                                            }
                                                        }
                                                    }

                                                    // The text after %> is kept only when the line
                                                    // extends past it.
                                                    if (line.Length >= iPositionEnd + 2)
                                                    {
                                                        right = line.Substring(iPositionEnd + 2);
                                                    }
                                                    line = left + data + right;
                                                }

                                            }
                                            else if (csPriznak == 'D')
                                            {
                                                if (line.Length >= iPositionEnd + 2)
                                                {
                                                    right = line.Substring(iPositionEnd + 2);
                                                }
                                                // A D placeholder without a dash, such as <%D%>,
                                                // becomes the base folder path, so the page can
                                                // reference files kept beside the templates.
                                                line = left + stPathStartApp + right;
                                            }
                                        }
                                        // The next search starts one character past the current
                                        // position in the rebuilt line. When the line is too short
                                        // for that, the loop ends.
                                        iPosit = line.Length > iPosit + 1 ? line.IndexOf("<%", iPosit + 1) : -1;
                                    }
                                    file.WriteLine(line);
                                }
                                bResult = true;
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());
                                bResult = false;
                            }
                            finally
                            {
                                // Both streams are closed even after an error. In that case
                                // bResult stays false and the original path is returned.
                                if (file1 != null)
                                    file1.Close();
                                if (file != null)
                                {
                                    file.Flush();
                                    file.Close();
                                }
                            }
                            if (bResult)
                            {
                                return pathHTML;
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                return path;
            }
            return path;
        }


        /// <summary>
        /// Maps list position straight to a file name without filling data. Index 0 loads 2.html,
        /// and with no selection the default page is shown.
        /// </summary>
        private void lb_Список_проверок_SelectionChanged_new(object sender, SelectionChangedEventArgs e)
        {
            if (!IsEnabled)
                return;
            try
            {
                if (lb_Список_проверок != null && lb_Список_проверок.SelectedIndex >= 0)
                {
                    string f1 = string.Format(@"{0}{1}.html", stPathStartApp, lb_Список_проверок.SelectedIndex + 2);

                    if (!string.IsNullOrEmpty(f1) && System.IO.File.Exists(f1))
                    {
                        Uri uri = new Uri(f1);
                        wb.Navigate(uri);
                    }
                }
                else
                {
                    string f1 = string.Format(@"{0}{1}", stPathStartApp, "ANKA_AVPA_PRD.html");

                    if (!string.IsNullOrEmpty(f1) && System.IO.File.Exists(f1))
                    {
                        Uri uri = new Uri(f1);
                        wb.Navigate(uri);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Messages are dropped silently when no mediator has been set.
        /// </summary>
        public void SendMsg(long message,
                long command,
                Object oParam1 = null,
                Object oParam2 = null,
                Object oParam3 = null,
                Object oParam4 = null,
                Object oParam5 = null,
                Object oParam6 = null
        )
        {
			if (mediator != null)
				mediator.SendMsg(message, command,
					oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
        }

        private void lb_Список_проверок_TouchEnter(object sender, TouchEventArgs e)
        {

        }

        /// <summary>
        /// Sends 10001/69 before and 10001/70 after the dialog, both through the dispatcher. Items
        /// without a case (5000, 5300) and an empty selection (-1) open nothing, but still send
        /// both messages.
        /// </summary>
        private void lb_Список_проверок_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                SendMsg(10001, 69);
            }));

            if (lb_Список_проверок != null)
            {
                CheckMain cm = null;
                switch (GetNumberProwerka(lb_Список_проверок.SelectedIndex))
                {
                    case 0: //Файл, предприятие, объект, присоединение	 
                        cm = new check_01(mediator);
                        cm.NumProverka = 0;
                        break;
                    case 300: //Испытание изоляции
                        cm = new check_0301(mediator);
                        cm.NumProverka = 300;
                        break;
                    case 301: //Испытание изоляции
                        cm = new check_0302(mediator);
                        cm.NumProverka = 301;
                        break;
                    case 302: //Испытание изоляции
                        cm = new check_0303(mediator);
                        cm.NumProverka = 302;
                        break;
                    case 27: //Проверка электрических характеристик
                        cm = new check_28(mediator);
                        cm.NumProverka = 27;
                        break;
                    case 3: //Проверка напряжения
                        cm = new check_04(mediator);
                        (cm as check_04).drv = drv;
                        cm.NumProverka = 3;
                        break;
                    case 305: //Проверка напряжения
                        cm = new check_0405(mediator);
                        (cm as check_0405).drv = drv;
                        cm.NumProverka = 305;
                        break;
                    case 5: //Проверка несущих частот
                        cm = new check_06(mediator);
                        (cm as check_06).drv = drv;
                        cm.NumProverka = 5;
                        break;
                    case 18: //Напряжение срабатывания и возврата реле
                        cm = new check_19(mediator);
                        (cm as check_19).drv = drv;
                        cm.NumProverka = 18;
                        break;
                    case 19: //Измерение частот и выходных напряжений
                        cm = new check_20(mediator);
                        (cm as check_20).drv = drv;
                        cm.NumProverka = 19;
                        break;
                    case 24: //Длительность посылки команд
                        cm = new check_25(mediator);
                        (cm as check_25).drv = drv;
                        cm.NumProverka = 24;
                        break;
                    case 20: //Проверка выходной мощности передатчика
                        cm = new check_21(mediator);
                        (cm as check_21).drv = drv;
                        cm.NumProverka = 20;
                        break;
                    case 30: //частотная характеристика фильтра
                        cm = new check_31(mediator);
						(cm as check_31).drv = drv;
						cm.NumProverka = 30;
                        break;
                    case 33: //проверка избирательности ЛФ
                        cm = new check_34(mediator);
                        (cm as check_34).drv = drv;
                        cm.NumProverka = 33;
                        break;
					case 34: //Частотная характеристика ПФВЧ-1
						cm = new check_35(mediator);
						(cm as check_35).drv = drv;
						cm.NumProverka = 34;
						break;
				}
                // SetParam hands the dialog the current Data before ShowDialog. Only a true Result
                // copies the edited data back, and threads are stopped and the mediator detached
                // before Close.
                if (cm != null)
                {
                    cm.drv = drv;
                    cm.SetParam(Data);
                    cm.ShowDialog();

                    if (cm.Result)
                    {
                        Data = cm.GetParam();
                    }

                    cm.RequestStopAllThread();
                    cm.DisableMediator();
                    cm.Cancel = false;

                    cm.Close();


                    // Saves even when the dialog was cancelled, so the file always matches Data.
                    Data.Save("LAST.ANKA_AVPA_PRD");

                        // Rebuilds the shown page so it reflects the new results.
                        UpdateAndShowWinProtocol(lb_Список_проверок.SelectedIndex);
                }
                cm = null;
            }

            Dispatcher.Invoke(new Action(() =>
            {
                SendMsg(10001, 70);
            }));
        }

        /// <summary>
        /// Builds the complete report from Data and the list; the work is done by
        /// proc_sp.MakeFullHtml.
        /// </summary>
        public string MakeFullHtml()
        {
            return proc_sp.MakeFullHtml(stPathStartApp, Data, lb_Список_проверок);
        }
        /// <summary>
        /// The result is the item's command number, not its list position. It is -1 if the index is
        /// negative (nothing selected), beyond the list, or the item is null.
        /// </summary>
        private int GetNumberProwerka(int selectedIndex)
        {
            if (lb_Список_проверок != null && lb_Список_проверок.ItemsSource != null)
            {
                ListBoxItems_ANKA_AVPA_PRD lb_check_01 = lb_Список_проверок.ItemsSource as ListBoxItems_ANKA_AVPA_PRD;
                if (lb_check_01 != null && selectedIndex >= 0 && lb_check_01.Count > selectedIndex)
                {
                    ListBoxItemSP lb = lb_check_01[selectedIndex];
                    if (lb != null)
                        return lb.byCommand;
                }
            }
            return -1;
        }
        /// <summary>
        /// selectedIndex is ignored. The handler is called with null arguments, which it does not
        /// read, and reloads the page for the current selection.
        /// </summary>
        public void UpdateAndShowWinProtocol(int selectedIndex)
        {
            lb_Список_проверок_SelectionChanged(null, null);
        }
        public void RequestStopAllThread()
        {
        }

        /// <summary>
        /// Same path as a double-click, including the messages sent before and after.
        /// </summary>
        private void btnStartProverka_Click(object sender,
                RoutedEventArgs e)
        {
            lb_Список_проверок_MouseDoubleClick(null, null);
        }

        /// <summary>
        /// Saving is skipped when disabled, which includes the gated case where Data was never
        /// created.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
			if (IsEnabled)
				Data.Save("LAST.ANKA_AVPA_PRD");
		}
	}
    /// <summary>
    /// Fixed order of check entries. The third ListBoxItemSP argument is the command number that
    /// GetNumberProwerka returns and the double-click switch matches. The fourth is 0, 1 or 2,
    /// following the nesting shown by the ├── and └── prefixes.
    /// </summary>
    public class ListBoxItems_ANKA_AVPA_PRD : List<ListBoxItemSP>
    {
        public ListBoxItems_ANKA_AVPA_PRD()  
        {
            base.Add(new ListBoxItemSP("Файл, предприятие, объект, присоединение", "no", 0, 0));
            base.Add(new ListBoxItemSP("Инвертор И6", "no", 5000, 0));
            base.Add(new ListBoxItemSP("Измерение сопротивления изоляции", "no", 300, 1));
            base.Add(new ListBoxItemSP("Проверка электрических характеристик", "no", 27, 1));
            base.Add(new ListBoxItemSP("АНКА передатчик", "no", 5000, 0));
            // Entries with the same title are told apart only by their command numbers 300, 301
            // and 302.
            base.Add(new ListBoxItemSP("Измерение сопротивления изоляции", "no", 301, 1));
            base.Add(new ListBoxItemSP("Проверка напряжений блока питания и стабилизаторов", "no", 3, 1));
            base.Add(new ListBoxItemSP("Проверка передачи сигналов-команд", "no", 5300, 1));
            base.Add(new ListBoxItemSP("├──Напряжение срабатывания и возврата реле", "no", 18, 2));
            base.Add(new ListBoxItemSP("├──Измерение частот и выходных напряжений", "no", 19, 2));
            base.Add(new ListBoxItemSP("└──Длительность посылки команд", "no", 24, 2));

            base.Add(new ListBoxItemSP("АВПА передатчик", "no", 5000, 0));
            base.Add(new ListBoxItemSP("Измерение сопротивления изоляции", "no", 302, 1));
            base.Add(new ListBoxItemSP("Проверка напряжений блока питания и стабилизаторов", "no", 305, 1));
            base.Add(new ListBoxItemSP("Проверка несущих частот", "no", 5, 1));
            base.Add(new ListBoxItemSP("Частотная характеристика фильтра Фкан", "no", 30, 1));
			base.Add(new ListBoxItemSP("Проверка избирательности ЛФ", "no", 33, 1));
			base.Add(new ListBoxItemSP("Частотная характеристика фильтра ПФВЧ-1", "no", 34, 1));
			base.Add(new ListBoxItemSP("Проверка выходной мощности передатчика", "no", 20, 1));

        }
    }

}
