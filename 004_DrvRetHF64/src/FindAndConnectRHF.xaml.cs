/*
 * Lists the instruments that answer a search and connects the one the user picks. A search clears
 * the list and sends 106/11, then 106/15 with the ASCII bytes of Constants.strFOR_FIND. Each reply
 * arrives as 106/14 on the driver's search thread; the driver parses it, and the result is merged
 * into the list on the UI thread. Connecting sends 106/12, then 108/1 with the selected
 * RetomInformation, and hides the window. After binding, 106/116 loads the coefficients from the
 * instrument or from a file, and 108/90 shows and forwards any firmware update that is needed.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Input;
using proc_func_const;

namespace DrvRetHF64
{
    /// <summary>
    /// Поиск приборов (сообщение 106) и подключение выбранного (108/1).
    /// </summary>
    public partial class FindAndConnectRHF : WindowPribor
    {
        /// <summary>
        /// Загружать коэф из Ретома (копия mediator.boLoadKoefFromRetom при открытии окна); 106/116 читает mediator.
        /// </summary>
        public bool boLoadKoefFromRetom;

        /// <summary>
        /// Bound to lvRetoms and changed only on the UI thread, because replies from the search
        /// thread reach it through Dispatcher.BeginInvoke.
        /// </summary>
        private readonly ObservableCollection<RetomInformation> Retoms = new ObservableCollection<RetomInformation>();

        public FindAndConnectRHF(GroupMediator Mediator = null)
        {
            InitializeComponent();
            lvRetoms.ItemsSource = Retoms;
            SetMediator(Mediator);
            // Every hide sends 106/12, the same message RequestStopAllThread sends, including the
            // hides from Connect and Close. On Connect it therefore goes out twice.
            IsVisibleChanged += (s, e) => { if (!IsVisible) SendMsg(106, 12); };
        }

        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            // 106/14 - ответ прибора на поиск (строка), приходит из потока поиска драйвера
            if (message == 106 && command == 14 && oParam1 is string stData && drv != null)
            {
                // The driver must be a CDrvRetom for this cast. A reply that GetRIFromString turns
                // into null is dropped.
                RetomInformation ri = ((CDrvRetom)drv).GetRIFromString(stData);
                if (ri != null)
                    Dispatcher.BeginInvoke(new Action(() => AddRetom(ri)));
            }
            // 106/116 - прибор привязан: коэффициенты из прибора или из файла
            else if (message == 106 && command == 116)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Reads the mediator's flag at the time the message arrives, not the
                    // boLoadKoefFromRetom field of this window.
                    if (mediator.boLoadKoefFromRetom)
                        SendMsg(107, 133);
                    else
                    {
                        string stFile = drv != null ? ((CDrvRetom)drv).GetRI()?.FileNameCoef : null;
                        // Nothing is sent when there is no driver, no RetomInformation or an empty
                        // file name.
                        if (!string.IsNullOrEmpty(stFile))
                            SendMsg(108, 116, stFile);
                    }
                }));
            }
            // 108/90 - параметры прибора после привязки: проверка прошивки
            else if (message == 108 && command == 90)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    CheckNewVerProshiwki();
                    // 10001/10001 is sent only when CheckNewVerProshiwki found older firmware and
                    // wrote the notice.
                    if (!string.IsNullOrEmpty(tbNewVer.Text))
                        SendMsg(10001, 10001, tbNewVer.Text);
                }));
            }
        }

        private void AddRetom(RetomInformation ri)
        {
            for (int i = 0; i < Retoms.Count; i++)
            {
                // A reply counts as the same instrument only when both Number and RetomMAC match.
                // It then replaces the old entry in place, so repeated answers add no new rows.
                if (Retoms[i].Number == ri.Number && Retoms[i].RetomMAC == ri.RetomMAC)
                {
                    Retoms[i] = ri;
                    return;
                }
            }
            Retoms.Add(ri);
        }

        /// <summary>
        /// Подключенному прибору нужна новая прошивка - пишем в окне.
        /// </summary>
        public void CheckNewVerProshiwki()
        {
            RetomInformation ri = drv != null ? ((CDrvRetom)drv).GetRI() : null;
            Version ver = ri != null ? ri.GetVerOnlyNumber() : null;
            // Compares as System.Version, so 1.2.10 is newer than 1.2.9. With no driver, info,
            // parsed version or mediator, the text is cleared.
            tbNewVer.Text = (ver != null && mediator != null && ver < mediator.NeedVersionRetom) ?
                string.Format("Требуется обновление прошивки Ретома ВЧ/64 {0} до {1}", ver, mediator.NeedVersionRetom) : string.Empty;
        }

        public override void RequestStopAllThread()
        {
            SendMsg(106, 12);
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            Retoms.Clear();
            SendMsg(106, 11);
            SendMsg(106, 15, Encoding.ASCII.GetBytes(Constants.strFOR_FIND));
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // Also reached from a double click. With nothing selected the method returns and the
            // window stays open.
            RetomInformation ri = lvRetoms.SelectedItem as RetomInformation;
            if (ri == null)
                return;
            SendMsg(106, 12);
            SendMsg(108, 1, ri);
            Hide();
        }

        private void btnChangeData_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new ChangeDataRetomHF64(mediator) { drv = drv, Owner = this };
            wnd.SetData(drv != null ? ((CDrvRetom)drv).GetRI() : null);
            wnd.ShowDialog();
        }

        private void lvRetoms_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btnConnect_Click(sender, e);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
