/*
 * Shows the PVZU-E list of checks and a browser pane with the HTML page for the selected check,
 * and opens the dialog that runs that check. Each list entry's byCommand value picks both the page
 * file and the dialog type, through GetNumberProwerka. Every dialog receives the shared Data and
 * driver object. After the dialog closes, Data is saved to LAST.pvzu_e and the page is rebuilt.
 * The mediator is static, so all instances of this control share one message channel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using proc_func_const;
using common_sp;
using DrvRetHF64;
using System.IO;

namespace R64_PVZU_E
{
    /// <summary>
    /// Interaction logic for PVZU_E_SPEC_PROG.xaml
    /// </summary>
    public partial class PVZU_E_SPEC_PROG : UserControl
    {
        /// <summary>
        /// Parameters and results shared by all checks; replaced by the dialog's copy only when the
        /// dialog reports Result.
        /// </summary>
        public PVZU_E_Param_and_Result Data;
        /// <summary>
        /// Driver object passed unchanged to every check dialog; check_09_возврат casts it to
        /// CDrvRetom.
        /// </summary>
        public object drv;

        public static GroupMediator mediator;

        /// <summary>
        /// Folder holding PVZU.html and the numbered per-check pages, under the application base
        /// directory.
        /// </summary>
        public string stPathStartApp = $"{AppDomain.CurrentDomain.BaseDirectory}PVZU_E\\";

        public PVZU_E_SPEC_PROG()
        {
            // When iTypeStartProg is not 100, InitializeComponent is skipped, so wb and the list
            // box are never created and Data stays null.
            if (proc.iTypeStartProg != 100) return;
                
            InitializeComponent();
            try
            {
                // The default page is shown only if the file exists; any failure while setting the
                // Uri is swallowed and leaves the pane blank.
                string fName_ = $"{stPathStartApp}PVZU.html";
                if (!string.IsNullOrEmpty(fName_))
                    if (File.Exists(fName_))
                        wb.Source = new Uri(fName_);
            }
            catch (Exception) { }
            // Data is created after the page load, so it exists even if loading the page threw.
            Data = new PVZU_E_Param_and_Result();
        }

        public PVZU_E_SPEC_PROG(GroupMediator Mediator)
            : this()
        {
            // The this() chain has already run, so the same start-mode gate also keeps the
            // mediator unset.
            if (proc.iTypeStartProg != 100) return;

            SetMediator(Mediator);
        }

        /// <summary>
        /// Because the field is static, calling this on any instance replaces the mediator for
        /// every instance.
        /// </summary>
        public void SetMediator(GroupMediator Mediator) { mediator = Mediator; }


        private void lb_Список_проверок_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void lb_Список_проверок_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored while the control is disabled, so neither the page nor Data is touched.
            if (!IsEnabled) return;
            string s = string.Empty;
            try
            {
                // The page name comes from the item's byCommand and not from the list position;
                // for example, an item with byCommand 5 loads 5.html after it has been filled with
                // Data.
                if (lb_Список_проверок != null && lb_Список_проверок.SelectedIndex >= 0 && GetNumberProwerka(lb_Список_проверок.SelectedIndex) >= 0)
                {
                    int selectedIndex_ = GetNumberProwerka(lb_Список_проверок.SelectedIndex);
                    string fName_ = $"{stPathStartApp}{selectedIndex_}.html";

                    // PrepareData may return a different path, holding the generated page; when
                    // the numbered file is missing, the general PVZU.html is used instead.
                    if (!string.IsNullOrEmpty(fName_) && File.Exists(fName_))
                        s = PrepareData(fName_, false);
                    else
                        s = $"{stPathStartApp}PVZU.html";
                }
                else
                {
                    s = $"{stPathStartApp}PVZU.html";
                }
                // The navigation happens only if the final path exists; a bad path or a navigation
                // error leaves the current page as it is.
                if (!string.IsNullOrEmpty(s))
                    if (File.Exists(s))
                    {
                        Uri uri = new Uri(s);
                        wb.Navigate(uri);

                    }
            }
            catch {}
        }

        /// <summary>
        /// Passes the template, the base folder and Data to proc_sp.PrepareDataHTML; if that
        /// throws, the original template path is returned, so the unfilled page is still shown.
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
        /// This variant names the page by list position plus two (index 0 gives 2.html, index 1
        /// gives 3.html) and shows it without filling it from Data.
        /// </summary>
        private void lb_Список_проверок_SelectionChanged_new(object sender, SelectionChangedEventArgs e)
        {
            if (!IsEnabled) return;

            try
            {

                if (lb_Список_проверок != null && lb_Список_проверок.SelectedIndex >= 0)
                {
                    string fName_ = $"{stPathStartApp}{lb_Список_проверок.SelectedIndex + 2}.html";
                    if (!string.IsNullOrEmpty(fName_))
                        if (File.Exists(fName_))
                        {
                            Uri uri = new Uri(fName_);
                            wb.Navigate(uri);

                        }
                }
                else
                {
                    string fName_ = $"{stPathStartApp}PVZU.html";
                    if (!string.IsNullOrEmpty(fName_))
                        if (File.Exists(fName_))
                        {
                            Uri uri = new Uri(fName_);
                            wb.Navigate(uri);

                        }
                }
            }
            catch { }
        }

        /// <summary>
        /// Forwards to the shared mediator; the message is dropped when no mediator has been set.
        /// </summary>
        public void SendMsg(long message, long command, object oParam1 = null, object oParam2 = null,
            object oParam3 = null,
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
            // Resets the host's progress indicator before the dialog opens; it is stopped at the
            // end even if no dialog was created.
            this.Dispatcher.Invoke(new Action(() => SendMsg(10001, MessageType.MS_10001_RULLBACK_PROGRESS_VALUE)));
            if (lb_Список_проверок != null)
            {
                CheckMain ch = null;
                // The value -1 (nothing selected or an unknown item) and any value above 14 match
                // no case, so ch stays null and nothing runs.
                switch (GetNumberProwerka(lb_Список_проверок.SelectedIndex))
                {
                    case 0: ch = new check_01(mediator) { NumProverka = 0 };
                        break;
                    case 1: ch = new check_02(mediator) { NumProverka = 1 }; 
                        break;
                    case 2: ch = new check_03(mediator) { NumProverka = 2 };
                        break;
                    case 3: ch = new check_04(mediator) { drv = this.drv, NumProverka = 3 };
                        break;
                    case 4: ch = new check_05(mediator) { drv = this.drv, NumProverka = 4 };
                        break;
                    case 5: ch = new check_06(mediator) { drv = this.drv, NumProverka = 5 };
                        break;
                    case 6: ch = new check_07(mediator) { drv = this.drv, NumProverka = 6 };
                        break;
                    case 7: ch = new check_08_NO_SEL(mediator) { drv = this.drv, NumProverka = 7 };
                        break;
                    // check_09 also takes the check number and driver in its constructor; the
                    // initializer then assigns the same values again.
                    case 8: ch = new check_09(mediator, 8, drv) { drv = this.drv, NumProverka = 8 };
                        break;
                    case 9: ch = new check_10_new(mediator) { drv = this.drv, NumProverka = 9 };
                        break;
                     case 10: ch = new check_11(mediator) { drv = this.drv, NumProverka = 10 };
                        break;
                    case 11: ch = new check_12(mediator) { drv = this.drv, NumProverka = 11 };
                        break;
                    case 12: ch = new check_13(mediator) { drv = this.drv, NumProverka = 12 };
                        break;
                    case 13: ch = new check_14(mediator) { drv = this.drv, NumProverka = 13 };
                        break;
                    case 14: ch = new check_15(mediator) { drv = this.drv, NumProverka = 14 };
                        break;
                }
                if (ch != null)
                {
                    // The driver is assigned again for every check, so cases 0–2, whose
                    // initializers omit it, still receive it.
                    ch.drv = drv; ch.SetParam(Data);
                    // ShowDialog blocks until the dialog closes; Data is replaced only when the
                    // dialog set Result, so a cancelled check keeps the earlier values.
                    ch.ShowDialog(); if (ch.Result) Data = ch.GetParam();
                    // Worker threads are stopped and the mediator is detached before Close, so the
                    // closed dialog no longer reacts to device messages.
                    ch.RequestStopAllThread(); ch.DisableMediator(); 
                    ch.Cancel = false;
                    ch.Close();
                    // Saved whether or not the result was accepted.
                    Data.Save("LAST.pvzu_e");
                    // The argument is not used; the page for the current selection is regenerated
                    // from the possibly updated Data.
                    UpdateAndShowWinProtocol(lb_Список_проверок.SelectedIndex);
                }
                ch = null;
            }
            this.Dispatcher.Invoke(new Action(() => SendMsg(10001, MessageType.MS_10001_PROGRESS_STOP)));
        }

        /// <summary>
        /// Returns -1 when there is no items source, when the source is not a ListBoxItems_PVZU_E,
        /// when the index is out of range, or when the item is null.
        /// </summary>
        private int GetNumberProwerka(int selectedIndex)
        {
            if(lb_Список_проверок != null && lb_Список_проверок.ItemsSource != null)
            {
                ListBoxItems_PVZU_E li = lb_Список_проверок.ItemsSource as ListBoxItems_PVZU_E;
                if(li != null)
                    if(selectedIndex >= 0 && li.Count > selectedIndex)
                    {
                        ListBoxItemSP l = li[selectedIndex];
                        if (l != null)
                            return l.byCommand;
                    }
            }
            return -1;
        }

        public void UpdateAndShowWinProtocol(int selectedIndex)
        {
            // Null sender and arguments are fine here, because the handler reads only the list
            // box's current selection.
            lb_Список_проверок_SelectionChanged(null, null);
        }

        public void RequestStopAllThread()
        {
        }

        private void btnStartProverka_Click(object sender, RoutedEventArgs e)
        {
            // The start button takes exactly the same path as a double-click on the list.
            lb_Список_проверок_MouseDoubleClick(null, null);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only an enabled control saves, which matches the selection handler's guard.
            if (IsEnabled)
                Data.Save("LAST.pvzu_e");
        }

        public string MakeFullHtml()
        {
              // Builds the full report from every list entry together with the current Data.
              return proc_sp.MakeFullHtml(stPathStartApp, Data, lb_Список_проверок);
        }
    }

    /// <summary>
    /// The fixed list of fifteen checks; the third constructor argument runs from 0 to 14 in list
    /// order.
    /// </summary>
    public class ListBoxItems_PVZU_E : List<ListBoxItemSP>
    {
        public ListBoxItems_PVZU_E()
            : base()
        {

            // The first entry holds the file, enterprise, object and connection details rather
            // than a measurement.
            Add(new ListBoxItemSP("Файл, предприятие, объект, присоединение", "no", 0, 0));

            Add(new ListBoxItemSP("Внешний осмотр, проверка механической части", "no", (short)(1), 0));
            Add(new ListBoxItemSP("Проверка изоляции поста", "no", (short)(2), 0));
            Add(new ListBoxItemSP("Проверка блока питания", "no", (short)(3), 0));
            Add(new ListBoxItemSP("Проверка линейного фильтра", "no", (short)(4), 0));
            Add(new ListBoxItemSP("Измерение частот гетеродинов и несущей (пост пущен на 75 Ом)", "no", (short)(5), 0));
            Add(new ListBoxItemSP("Выходная мощность передатчика", "no", (short)(6), 0));
            Add(new ListBoxItemSP("Остаточное напряжение передатчика", "no", (short)(7), 0));
            Add(new ListBoxItemSP("Проверка БИ пуска", "no", (short)(8), 0));
            Add(new ListBoxItemSP("Характеристика входного сопротивления поста", "no", (short)(9), 0));
            Add(new ListBoxItemSP("Установка тока приемника", "no", (short)(10), 0));
            Add(new ListBoxItemSP("Проверка чувствительности приемника", "no", (short)(11), 0));
            Add(new ListBoxItemSP("Проверка избирательности приемника", "no", (short)(12), 0));
            Add(new ListBoxItemSP("Проверка полосы пропускания приемника", "no", (short)(13), 0));
            Add(new ListBoxItemSP("Проверка характеристики манипуляции", "no", (short)(14), 0));
        }
    }
}
