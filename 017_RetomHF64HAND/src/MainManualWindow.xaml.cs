/*
 * Part of the main manual-control window. It holds the window's instrument groups, driver objects,
 * status texts and version-check flags. It also keeps the debug list box: lines go in newest
 * first, are coloured by kind, and once the list passes 500 entries it is appended to a log file
 * in the user's documents folder and cleared. The log file is copied to a timestamped backup and
 * deleted once it exceeds 1,000,000 bytes. Output and input switch flags are exposed as properties
 * whose setters refresh their matching indicator element after storing the value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using System.Windows.Controls.Ribbon;
using System.ComponentModel;
using System.Threading;
using RetomHF64_HAND.pribors;
using System.IO;
using proc_func_const;  //проц-ии
using DrvRetHF64;       //драйвер прибора
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using common_proc.Wait;
using System.Xml.Serialization;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.Net.NetworkInformation;

namespace RetomHF64_HAND
{
    public partial class MainManualWindow : RibbonWindow, INotifyPropertyChanged
    {
        // Groups ==========================================================
        GroupMediator mediator;
        DlgWait dlgWait;
        private pribors.Generator_Out_1 GEN_1;
        private pribors.Generator_Out_2_AC GEN_2_AC;
        private pribors.Generator_Out_2_DC GEN_2_DC;
        private pribors.Mult_ADC1_U Mult_1_U;
        private pribors.Mult_IN_2_UNIVERSAL Mult_2_Uni;
        private pribors.Digital_IN Digital_In;
        private pribors.Digital_OUT Digital_Out;
        private pribors.Digital_INOUT_6432 Digital_InOut_6432;
        private pribors.Mult_IN_1_F Mult_1_F;
        private pribors.SELECT_ADC1 SelV;
        private Ocsil_IN1 Oscil_1;
        private Ocsil_IN1_RMS Oscil_1_RMS;
        private Ocsil_IN2 Oscil_2;
        private Ocsil_IN2_RMS Oscil_2_RMS;
        private AutoAFC_IN1 _AutoAFC_IN1;
        private AFC_T _AFC_T;
        private AFC_T_N _AFC_T_N;
        private AFC _AFC;
        private AX _AX;
        public bool[] arrboStart;
        // ФП
        private ФП_Zвх_кабель _ФП_Zвх_кабель;
        private ФП_Zвх_линия_RZ _ФП_Zвх_линия;
        private ФП_A_кабель _ФП_A_кабель;
        private ФП_A_линия _ФП_A_линия;
        private RZ _RZ;
        private Panorama_ADC1 _Panorama;
        // ==================================================================
        // Таймер 
        private pribors.MSecundomer MSec;
        // Запуск драйвера        
        DrvRetHF64.FindAndConnectRHF FINDANDCONN_RHF;
        DrvRetHF64.WindowPribor[] WP;
        DrvRetHF64.CDrvRetom retdrv; // драйвер устройства
                                     // ==========================
        Brush _bgRibbon = Brushes.White;
        Visibility _vStatus;
        string _stStatus;
        Visibility _vLostPacket;
        string _stLostPacket;
        Visibility _vBadPacket;
        string _stBadPacket;
        Visibility _vNewVer;
        string _stNewVer;
        // ============================================================
        volatile bool boStopCheckNewVersionProgramm = true;
        volatile bool boStartCheckNewVersionProgramm = false;
        volatile byte byErrCheckNewVersionProgrammCount = 0;
        Thread CommunicationThreadCheckNewVersionProgramm;
        private bool boCancelDownload;
        // ============================================================
        public bool boIn1_R_75
        {
            get { return _boIn1R75; }
            // The setter stores the value in the backing field first. Only then does it pass the
            // matching indicator element to proc.UpdateDataFrameworkElement, and the same order
            // holds for each flag property below.
            set { _boIn1R75 = value; proc.UpdateDataFrameworkElement(LD_In1_75); }
        }
        public bool boIn1_R_600
        {
            get { return _boIn1R600; }
            set { _boIn1R600 = value; proc.UpdateDataFrameworkElement(LD_In1_600); }
        }
        public bool boOut1_On 
        {
            get { return _boOut1On; }
            set { _boOut1On = value; proc.UpdateDataFrameworkElement(LD_Gen1); }
        }
        public bool boOut1_R_75
        {
            get { return _boOut1R75; }
            set { _boOut1R75 = value; proc.UpdateDataFrameworkElement(LD_Gen1_75); }
        }
        public bool boOut1_R_600
        {
            get { return _boOut1R600; }
            set { _boOut1R600 = value; proc.UpdateDataFrameworkElement(LD_Gen1_600); }
        }
        public bool boOut2_On 
        {
            get { return _boOut2On; }
            set { _boOut2On = value; proc.UpdateDataFrameworkElement(LD_Gen2); }
        }
        // ============================================================
        GroupMediator mediator_main_win_;
        private static bool done;
        private short _aTypeStartProg;
        private bool _boIn1R75;
        private bool _boIn1R600;
        private bool _boOut1On;
        private bool _boOut1R75;
        private bool _boOut1R600;
        private bool _boOut2On;
        private int iAttemptCounter;

        /// <summary>
        /// Adds one line to the top of the debug list. iType picks the text colour as given in the
        /// parameter note. The method does nothing if the list box or its item collection is null,
        /// and both branches below perform the same steps.
        /// </summary>
        public void AddStringToDebugWindow(string st, int iType = 0 /*0-черный, 1-красный, 2-синий, 3-зеленый*/)
        {
            if (LB_DEBUG != null)
            {
                if (LB_DEBUG.Items != null)
                {
                    // A caller that is off the UI thread gets its work queued with BeginInvoke, so
                    // it returns without waiting. Lines queued at the same priority are added in
                    // the order they were queued.
                    if (!Dispatcher.CheckAccess())
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate()
                        {
                            // Once the list holds more than 500 lines, it is first written to disk
                            // and then emptied before the new line goes in. For example, a list of
                            // 501 lines is saved and cleared, and it ends this call holding only
                            // the new line.
                            if (LB_DEBUG.Items.Count > 500)
                            {
                                SaveToDisk(LB_DEBUG);
                                LB_DEBUG.Items.Clear();
                            }
                            // Inserting at index 0 keeps the newest line on top. As a result, the
                            // oldest line always sits at the highest index.
                            LB_DEBUG.Items.Insert(0, st);
                            var item = LB_DEBUG.Items.GetItemAt(0);
                            // The container can be null when no ListBoxItem exists yet for index
                            // 0. In that case the line stays uncoloured.
                            var obj = LB_DEBUG.ItemContainerGenerator.ContainerFromIndex(0);
                            ListBoxItem lbitem = (ListBoxItem)obj;
                            if (lbitem != null)
                            {
                                SolidColorBrush brFront = Brushes.Black;
                                SolidColorBrush brBack = Brushes.White;
                                // Values 1, 2 and 3 give red, blue and green. Any other value, 0
                                // included, leaves the text black, and the background is always
                                // white.
                                switch (iType)
                                {
                                    case 1:
                                        brFront = Brushes.Red;
                                        break;
                                    case 2:
                                        brFront = Brushes.Blue;
                                        break;
                                    case 3:
                                        brFront = Brushes.Green;
                                        break;
                                }
                                lbitem.Foreground = brFront;
                                lbitem.Background = brBack;
                            }

                            // Forces a layout pass right away, so the newly inserted line is
                            // measured and shown at once.
                            LB_DEBUG.UpdateLayout();
                        });
                    }
                    else
                    {
                        // Same steps as the queued branch, run directly because the caller is
                        // already on the UI thread.
                        if (LB_DEBUG.Items.Count > 500)
                        {
                            SaveToDisk(LB_DEBUG);
                            LB_DEBUG.Items.Clear();
                        }
                        LB_DEBUG.Items.Insert(0, st);
                        var item = LB_DEBUG.Items.GetItemAt(0);
                        var obj = LB_DEBUG.ItemContainerGenerator.ContainerFromIndex(0);
                        ListBoxItem lbitem = (ListBoxItem)obj;
                        if (lbitem != null)
                        {
                            SolidColorBrush brFront = Brushes.Black;
                            SolidColorBrush brBack = Brushes.White;
                            switch (iType)
                            {
                                case 1:
                                    brFront = Brushes.Red;
                                    break;
                                case 2:
                                    brFront = Brushes.Blue;
                                    break;
                                case 3:
                                    brFront = Brushes.Green;
                                    break;
                            }
                            lbitem.Foreground = brFront;
                            lbitem.Background = brBack;
                        }

                        LB_DEBUG.UpdateLayout();
                    }
                }
            }
        }
        /// <summary>
        /// Appends every line of the given list to the log file, oldest first, under a header
        /// holding the current time. Before that it rotates the file if it has grown too large.
        /// </summary>
        private void SaveToDisk(ListBox lbDebug)
        {
            try
            {
                ListBox lb = lbDebug;
                // The folder is the user's Personal (documents) folder with Constants.MainDir
                // appended. It is created first if needed.
                String sDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Constants.MainDir;

                proc.CheckCreateDirectory(sDir);

                string fileName = Constants.NameFileLogRetomHF64;
                string path = System.IO.Path.Combine(sDir, fileName);
                {
                    if (System.IO.File.Exists(path))
                    {//есть старый файл - его копируем и грохаем
                        try
                        {
                            // The existing file is opened only to read its length, then closed
                            // again before any copy or delete touches it.
                            using (System.IO.FileStream fstream = new System.IO.FileStream(path, FileMode.Open))
                            {
                                long lSize = fstream.Length;
                                fstream.Close();
                                // A file over 1,000,000 bytes is copied to a name ending in a dot,
                                // the second-resolution timestamp and ".bak", then deleted. The
                                // append below then starts a new file.
                                if (lSize > 1000000)
                                {
                                    String tmp = DateTime.Now.ToString("yyyy.MM.dd.HH_mm_ss");
                                    tmp = tmp.Replace(":", "_");
                                    string newPath = path + "." + tmp + ".bak";
                                    // If a backup with the same second already exists, the code
                                    // waits through proc.ThreadSleep and rebuilds the timestamp to
                                    // get a later second. Copy still overwrites if that name
                                    // exists too.
                                    if (System.IO.File.Exists(newPath))
                                    {
                                        proc.ThreadSleep(2000, 50, true);
                                        tmp = DateTime.Now.ToString("yyyy.MM.dd.HH_mm_ss");
                                        tmp = tmp.Replace(":", "_");
                                        newPath = path + "." + tmp + ".bak";
                                    }
                                    System.IO.File.Copy(path, newPath, true);
                                    System.IO.File.Delete(path);
                                }
                            }
                        }
                        catch(Exception ex)
                        { System.Console.WriteLine(ex); }
                    }
                }
                // Append mode creates the file when it does not exist, and adds to its end when it
                // does.
                using (System.IO.FileStream fstream = new System.IO.FileStream(path, FileMode.Append))
                {
                    using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fstream))

                    {
                        writer.WriteLine("Запись лога " + DateTime.Now.ToString());
                        if (lb.Items != null)
                        {
                            // Walks from the last index down to 0. Because new lines are inserted
                            // at the top, this writes them in the order they arrived: a list shown
                            // as c, b, a is written as a, b, c.
                            for (int i = lb.Items.Count - 1; i >= 0; i--)
                            {
                                // Re-checks the count before each read, so an index that is no
                                // longer in the list is skipped.
                                if (lb.Items.Count > i)
                                {
                                    var item = lb.Items[i];
                                    // Each item is written using its ToString text.
                                    writer.WriteLine(item);
                                }
                            }
                        }
                        writer.Flush();
                    }
                    fstream.Close();
                }
            }
            catch (Exception ex)
            { System.Console.WriteLine(ex); }
        }

        /// <summary>
        /// Shows obj as the text of a warning box with an OK button. A null argument shows nothing,
        /// and a non-string argument makes the cast throw InvalidCastException.
        /// </summary>
        private void ExMessageWin10sek(object obj)
        {
            if(obj!=null)
            {
                MessageBoxEx.Show((string)obj, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, 10000, false);
            }
        }

        private void MessageWin(object obj)
        {
            if (obj != null)
            {
                string st = (string)obj;
            }
        }
    }
}
