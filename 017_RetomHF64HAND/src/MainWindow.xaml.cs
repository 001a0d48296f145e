/*
 * Ribbon command handlers for the manual window: loading a saved check protocol, building the full
 * HTML report, opening help, showing or hiding instrument panels, and switching device power. The
 * integer aTypeStartProg picks which of ten check programs (codes 100 to 109) the load and report
 * handlers act on; any other value gets a generic xml dialog and no further work. The protocol
 * path chosen last is stored through SetReesterData and read back with GetReesterData, so the next
 * load dialog opens in that folder. Power on goes through ConnectToLastDevice, while power off
 * sends two messages with a short sleep between them.
 */
using System;
using System.Windows;


using System.ComponentModel;
using System.Runtime.CompilerServices;

using System.Windows.Controls.Ribbon;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Diagnostics;
using System.Security.Policy;
using System.Windows.Forms;

using System.Xml.Serialization;

using proc_func_const;

using DrvRetHF64;
using common_proc.Wait;

namespace RetomHF64_HAND
{
    public partial class MainManualWindow : RibbonWindow, INotifyPropertyChanged
    {
        /// /////////////////////////////////////////////////////////////////////////////////
        private void FileLoadButt_Click(object sender, RoutedEventArgs e)
        {
            // Stays null when there is no driver or boRI returns false; the default file name then
            // uses "XXXX" in place of the device number.
            proc_func_const.RetomInformation riТекущ = null;

            if (retdrv != null)
                if (retdrv.boRI()) riТекущ = retdrv.GetRI();

            // Сначала определим директорию и имя файла, используемых по умолчанию  
            string sDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // The stored value is a full file path written by this handler after a previous load,
            // and only its directory part is used. If the value is missing or has no directory
            // part, the dialog starts in the application base directory.
            string sData = (string)proc_func_const.proc.GetReesterData((Byte)EnumCommonCommandsInReester.AppPath2Protocols);

            if (!string.IsNullOrEmpty(sData))
            {
                string sDir = proc_func_const.proc.GetDirectoryName(sData);

                if (!string.IsNullOrEmpty(sDir))
                {
                    sDirectory = sDir;
                }
            }

            // These defaults remain for any aTypeStartProg outside 100 to 109: an "xml" extension
            // and an empty title in the filter text.
            string sExtens = "xml";
            string sTitFile = string.Empty;

            switch (aTypeStartProg)
            {
                case 100: sExtens = "pvzu_e"; sTitFile = "ПВЗУ-Е"; break;
                case 101: sExtens = "pvz_90"; sTitFile = "ПВЗ-90М"; break;
                case 102: sExtens = "AKA_KEDR_PRM"; sTitFile = "АКА КЕДР ПРМ"; break;
                case 103: sExtens = "AKA_KEDR_PRD"; sTitFile = "АКА КЕДР ПРД"; break;
                case 104: sExtens = "ANKA_AVPA_PRM"; sTitFile = "АНКА АВПА ПРМ"; break;
                case 105: sExtens = "ANKA_AVPA_PRD"; sTitFile = "АНКА АВПА ПРД"; break;
                case 106: sExtens = "UPKC_PRM"; sTitFile = "УПКЦ ПРМ"; break;
                case 107: sExtens = "UPKC_PRD"; sTitFile = "УПКЦ ПРД"; break;
                case 108: sExtens = "PVZL"; sTitFile = "ПВЗЛ"; break;
                case 109: sExtens = "ALVEVEL_P3CK"; sTitFile = "ALVEVEL P3CK"; break;
            }

            // Example: type 101 with device number 1234 gives the default name
            // RETOM_HF64_1234.pvz_90 and the filter "Файлы проверок ПВЗ-90М  (*.pvz_90)|*.pvz_90".
            // The number is formatted with "0".
            OpenFileDialog fileDialog = new OpenFileDialog
            {
                DefaultExt = string.Format("{0}", sExtens),
                Filter = string.Format("Файлы проверок {1}  (*.{0})|*.{0}", sExtens, sTitFile),
                InitialDirectory = sDirectory,
                FileName = string.Format("RETOM_HF64_{0}.{1}", (riТекущ != null) ? riТекущ.Number.ToString("0") : "XXXX", sExtens)
            };

            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (fileDialog.FileName != string.Empty)
                {
                    // The path is stored before Load runs, so it is already saved even if loading
                    // the file then fails.
                    proc_func_const.proc.SetReesterData((Byte)EnumCommonCommandsInReester.AppPath2Protocols, fileDialog.FileName);

                    // Each branch loads the file into that program's Data and then refreshes its
                    // protocol window with argument 0. For types outside 100 to 109 nothing
                    // happens after the dialog.
                    switch (aTypeStartProg)
                    {
                        /// /////////////////
                        case 100: prog_PVZU_E.Data.Load(fileDialog.FileName);
                            prog_PVZU_E.UpdateAndShowWinProtocol(0);
                            break;
                        case 101: prog_PVZ_90.Data.Load(fileDialog.FileName);
                            prog_PVZ_90.UpdateAndShowWinProtocol(0);
                            break;
                        case 102: prog_AKA_KEDR_PRM.Data.Load(fileDialog.FileName);
                            prog_AKA_KEDR_PRM.UpdateAndShowWinProtocol(0);
                            break;
                        case 103: prog_AKA_KEDR_PRD.Data.Load(fileDialog.FileName);
                            prog_AKA_KEDR_PRD.UpdateAndShowWinProtocol(0);
                            break;
                        case 104: prog_ANKA_AVPA_PRM.Data.Load(fileDialog.FileName);
                            prog_ANKA_AVPA_PRM.UpdateAndShowWinProtocol(0);
                            break;
                        case 105: prog_ANKA_AVPA_PRD.Data.Load(fileDialog.FileName);
                            prog_ANKA_AVPA_PRD.UpdateAndShowWinProtocol(0);
                            break;
                        case 106: prog_UPKC_PRM.Data.Load(fileDialog.FileName);
                            prog_UPKC_PRM.UpdateAndShowWinProtocol(0);
                            break;
                        case 107: prog_UPKC_PRD.Data.Load(fileDialog.FileName);
                            prog_UPKC_PRD.UpdateAndShowWinProtocol(0);
                            break;
                        case 108: prog_PVZL.Data.Load(fileDialog.FileName);
                            prog_PVZL.UpdateAndShowWinProtocol(0);
                            break;
                        case 109: prog_ALVEVEL_P3CK.Data.Load(fileDialog.FileName);
                            prog_ALVEVEL_P3CK.UpdateAndShowWinProtocol(0);
                            break;
                        /// /////////////////                    
                    }
                }
            }
        }
        /// /////////////////////////////////////////////////////////////////////////////////
        private void ribProtoclWord_Click(object sender, RoutedEventArgs e)
        {
            // The wait dialog is created on first use and then kept in the field. It is hidden
            // rather than closed at the end, so later clicks can Show the same instance again.
            if (dlgWait == null)
                dlgWait = new DlgWait { Visibility = Visibility.Visible };

            dlgWait.Show();

            // Only the program selected by aTypeStartProg builds its report. For any other value
            // the wait dialog is shown and hidden with no work in between.
            switch (aTypeStartProg)
            {
                /// //////////////////////////
                case 100: prog_PVZU_E.MakeFullHtml();
                    break;
                case 101: prog_PVZ_90.MakeFullHtml();
                    break;
                case 102: prog_AKA_KEDR_PRM.MakeFullHtml();
                    break;
                case 103: prog_AKA_KEDR_PRD.MakeFullHtml();
                    break;
                case 104: prog_ANKA_AVPA_PRM.MakeFullHtml();
                    break;
                case 105: prog_ANKA_AVPA_PRD.MakeFullHtml();
                    break;
                case 106: prog_UPKC_PRM.MakeFullHtml();
                    break;
                case 107: prog_UPKC_PRD.MakeFullHtml();
                    break;
                case 108: prog_PVZL.MakeFullHtml();
                    break;
                case 109: prog_ALVEVEL_P3CK.MakeFullHtml();
                    break;
                    /// //////////////////////////
            }

            dlgWait.Hide();
        }
        /// /////////////////////////////////////////////////////////////////////////////////
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The help page is HELP\index.htm under the application base directory, opened
                // through Process.Start with the file path.
                string t = AppDomain.CurrentDomain.BaseDirectory + "HELP\\" + "index.htm";

                Process.Start(t);
            }
            catch (System.ComponentModel.Win32Exception win32Ex)
            {
                // Only a Win32Exception with this exact ErrorCode shows its message. Any other
                // Win32Exception is caught and ignored without a message.
                if (win32Ex.ErrorCode == -2147467259)
                    System.Windows.MessageBox.Show(win32Ex.Message);
            }
            catch (Exception ex)
            {
                // Any exception that is not a Win32Exception is reported by showing its message.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// /////////////////////////////////////////////////////////////////////////////////
        private void OnZ_FP_l(object sender, RoutedEventArgs e)
        {
            // Each of these four handlers passes one instrument panel field to onShowHidePribor,
            // which does the actual show or hide.
            onShowHidePribor(_ФП_Zвх_линия);
        }
        private void OnZ_FP_k(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(_ФП_Zвх_кабель);
        }
        private void On_A_FP_k(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(_ФП_A_кабель);
        }
        private void On_Aнс_FP_l(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(_ФП_A_линия);
        }
        /// /////////////////////////////////////////////////////////////////////////////////
        private void btn_SwitchPower_Click(object sender, RoutedEventArgs e)
        {
            // A checked toggle sets iAttemptCounter to 10, calls ConnectToLastDevice and returns.
            // An unchecked toggle, or a null button, falls through to the power-off sequence
            // below.
            if (btn_SwitchPower != null)
            {
                if (btn_SwitchPower.IsChecked.Value == true)
                {
                    iAttemptCounter = 10;
                    ConnectToLastDevice();

                    return;
                }
            }

            // The power-off sequence sends message (108, 4) first. After ThreadSleep(50, 50) it
            // sends message (10001, 100).
            SendMsg(108, 4); ///// СНЯТЬ С ПРИБОРА ПИТАНИЕ

            proc_func_const.proc.ThreadSleep(50, 50);

            SendMsg(10001, 100);
        }
        /// /////////////////////////////////////////////////////////////////////////////////
        private void InOutContacts6432(object sender, RoutedEventArgs e)
        {
            // Uses the same onShowHidePribor helper as the four handlers above, here for the
            // Digital_InOut_6432 panel.
            onShowHidePribor(Digital_InOut_6432);
        }
        /// /////////////////////////////////////////////////////////////////////////////////
    }
    /// /////////////////////////////////////////////////////////////////////////////////////////
}
