/*
 * Shows a list of checks next to a web browser and opens a modal check window for the selected
 * entry when the list is double-clicked or the start button is pressed. The command number stored
 * in each list item decides two things: which HTML page the browser shows and which check window
 * class is created. When a check window closes, its result replaces Data if the window reports
 * success. Data is then saved to "LAST.AKA_KEDR_PRD" and the page is reloaded through the
 * selection handler. Outgoing messages go through a static mediator that every instance shares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DrvRetHF64;

using proc_func_const;
using common_sp;

namespace R64_AKA_KEDR_PRD
{
    public partial class AKA_KEDR_PRD_SPEC_PROG
    {
        /// <summary>
        /// Parameters and results handed to each check window through SetParam and replaced from
        /// GetParam after a successful check; also the data source PrepareData uses to fill the
        /// HTML pages.
        /// </summary>
        public AKA_KEDR_PRD_Param_and_Result Data;
        /// <summary>
        /// Passed unchanged to every check window opened from this panel.
        /// </summary>
        public object drv; // драйвер (протокол)

        /// <summary>
        /// Static, so the last SetMediator call on any instance applies to all instances.
        /// </summary>
        public static proc_func_const.GroupMediator mediator;
        /// <summary>
        /// Forwards up to six parameters to the mediator; does nothing while no mediator has been
        /// set.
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
        /// BaseDirectory ends with a separator, so this folder path also ends with one and page
        /// file names are appended directly, as in "{0}AKA_KEDR_PRD.html".
        /// </summary>
        public string stPathStartApp = String.Format("{0}AKA_KEDR_PRD\\", AppDomain.CurrentDomain.BaseDirectory);

        public AKA_KEDR_PRD_SPEC_PROG()
        {
            // Every constructor stops here unless the start mode is 103; then InitializeComponent
            // is skipped, Data stays null and wb and the list box are never created.
            if (proc.iTypeStartProg != 103)
                return; 

            InitializeComponent();

            // A failure to load the default page is swallowed, so Data is still created below.
            try
            {
                string path = String.Format("{0}AKA_KEDR_PRD.html", stPathStartApp);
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

            Data = new AKA_KEDR_PRD_Param_and_Result();
        }
        /// <summary>
        /// this() runs first and does the UI setup; the mode test is repeated so the mediator is
        /// also left unset outside mode 103.
        /// </summary>
        public AKA_KEDR_PRD_SPEC_PROG(GroupMediator Mediator):this()
        {
            if (proc.iTypeStartProg != 103)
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
        /// Picks the page to show: "&lt;command&gt;.html", filled through PrepareData, when that
        /// file exists; otherwise the default AKA_KEDR_PRD.html. Example: with the default list,
        /// selecting index 2 gives command 19 and looks for "19.html". Navigation happens only if
        /// the final path exists. Any exception is swallowed. Also called with null arguments from
        /// UpdateAndShowWinProtocol; the arguments are not used.
        /// </summary>
        private void lb_Список_проверок_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A disabled panel ignores selection changes and leaves the current page in place.
            if (!this.IsEnabled)
                return;

            string path = string.Empty;

            try
            {
                if (lb_Список_проверок != null && lb_Список_проверок.SelectedIndex >= 0)
                {
                    int id_prov = GetNumberProwerka(lb_Список_проверок.SelectedIndex);
                    // GetNumberProwerka returns -1 when the index has no command, which falls
                    // through to the default page.
                    if (GetNumberProwerka(lb_Список_проверок.SelectedIndex) >= 0)
                    {
                        path = String.Format("{0}{1}.html", stPathStartApp, id_prov);
                        if (!String.IsNullOrEmpty(path) && File.Exists(path))
                        {
                            // PrepareData may return a different file (the filled page) or, on
                            // failure, the same template path.
                            path = PrepareData(path);
                        }
                        else
                        {
                            path = String.Format("{0}AKA_KEDR_PRD.html", stPathStartApp);
                        }
                    }
                    else
                    {
                        path = String.Format("{0}AKA_KEDR_PRD.html", stPathStartApp);
                    }
                }
                else
                {
                    path = String.Format("{0}AKA_KEDR_PRD.html", stPathStartApp);
                }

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
        /// boMakeFull is passed straight to proc_sp.PrepareDataHTML; any exception falls back to
        /// showing the unfilled template at path.
        /// </summary>
        private string PrepareData(string path, bool boMakeFull = false)
        {
            try
            {
                return proc_sp.PrepareDataHTML(path, stPathStartApp, Data, boMakeFull);
            }
            catch (Exception) { return path; }
        }
        #endregion

        private void lb_Список_проверок_TouchEnter(object sender, TouchEventArgs e)
        {
            
        }

        /// <summary>
        /// Builds the combined page through proc_sp from the folder, Data and the list box.
        /// </summary>
        public string MakeFullHtml()
        {

                // Окончание создания HTML-страницы

                return proc_sp.MakeFullHtml(stPathStartApp, Data, lb_Список_проверок);
        }

        /// <summary>
        /// Maps a list index to the item's byCommand. Returns -1 when ItemsSource is not a
        /// ListBoxItems_AKA_KEDR_PRD, the index is out of range or the item is null. Example: index
        /// 1 of the default list gives 21.
        /// </summary>
        private int GetNumberProwerka(int selectedIndex)
        {
            if (lb_Список_проверок != null && lb_Список_проверок.ItemsSource != null)
            {
                var items = lb_Список_проверок.ItemsSource as ListBoxItems_AKA_KEDR_PRD;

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
            // Messages 10001/69 here and 10001/70 at the end bracket the whole check session,
            // including the case where no window opens.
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
                    // Command numbers map to window classes: 0 to check_01, 19 to check_20, 21 to
                    // check_22 and 22 to check_23. Any other number opens nothing and skips the
                    // save below.
                    case 0:
                    {
                        CheckWinPribor = new check_01(mediator) {NumProverka = 0};
                        break;
                    }
                    case 19:
                    {
                        CheckWinPribor = new check_20(mediator) {drv = drv, NumProverka = 19};
                        break;
                    }
                    case 21:
                    {
                        CheckWinPribor = new check_22(mediator) {drv = drv, NumProverka = 21};
                        break;
                    }
                    case 22:
                    {
                        CheckWinPribor = new check_23(mediator) {drv = drv, NumProverka = 22};
                        break;
                    }
                    default:

                        break;
                }

                if (CheckWinPribor != null)
                {

                    // Assigned for every window, including check_01, whose initializer does not
                    // set drv.
                    CheckWinPribor.drv = drv;
                    CheckWinPribor.SetParam(Data);
                    // Blocks until the operator closes the window.
                    CheckWinPribor.ShowDialog();

                    // Если результат проверки корректен, то обновляем 
                    // список проверок и WebBrowser
                    if (CheckWinPribor.Result)
                    {
                        // On failure or cancel the previous Data is kept.
                        Data = CheckWinPribor.GetParam();
                    }
                    // This teardown runs whether or not the check succeeded.
                    CheckWinPribor.RequestStopAllThread();
                    CheckWinPribor.DisableMediator();
                    CheckWinPribor.Cancel = false;
                    CheckWinPribor.Close();

                    // Saved after every check, successful or not.
                    Data.Save("LAST.AKA_KEDR_PRD");

                    // The index argument is ignored; this only reruns the selection handler to
                    // reload the page.
                    UpdateAndShowWinProtocol(lb_Список_проверок.SelectedIndex);
                }

                CheckWinPribor = null;
            }
            Dispatcher.Invoke(new Action(() =>
            {
                SendMsg(10001, 70);
            }));
        }
        public void UpdateAndShowWinProtocol(int selectedIndex)
        {
            lb_Список_проверок_SelectionChanged(null, null);
        }

        public void RequestStopAllThread()
        {
            
        }

        /// <summary>
        /// The start button behaves exactly like a double-click on the list.
        /// </summary>
        private void btnStartProverka_Click(object sender, RoutedEventArgs e)
        {
            lb_Список_проверок_MouseDoubleClick(null, null);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Saves on unload only when enabled; a panel created outside start mode 103 has a null
            // Data and would throw here.
            if (this.IsEnabled)
            {
                Data.Save("LAST.AKA_KEDR_PRD");
            }
        }
    }

    /// <summary>
    /// The four list entries. The third constructor argument is the command number that
    /// GetNumberProwerka returns and the double-click switch uses. Their order fixes which index
    /// maps to which command: 0, 21, 19, 22.
    /// </summary>
    public class ListBoxItems_AKA_KEDR_PRD : List<ListBoxItemSP>
    {
        public ListBoxItems_AKA_KEDR_PRD()
        {
            this.Add(new ListBoxItemSP("Файл, предприятие, объект, присоединение", "no", 0, 0));
            this.Add(new ListBoxItemSP("Напряжения источников", "no", 21, 0));
            this.Add(new ListBoxItemSP("Параметры команд", "no", 19, 0));
            this.Add(new ListBoxItemSP("Уровень передатчика в полосе частот", "no", 22, 0));
        }
    }
}
