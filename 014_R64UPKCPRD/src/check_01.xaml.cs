/*
 * WPF dialog that edits string parameters held in the CheckMain base (Param7, Param16–Param19,
 * Param26–Param28, Param30–Param97 and others) through combo boxes on a tab control, and sends
 * them with SetParamRetom. Each combo box's SelectionChanged handler copies the selected item's
 * text into its parameter. SetParam and TabItem_IsVisibleChanged go the other way: they find the
 * item equal to the stored parameter and select it, or select the first item when none matches.
 * The command list drives the rest. Its index picks the pair of values offered in cbdF and decides
 * which of Param30–Param93 the default-frequency button fills. Digits in its text give the command
 * count kept in Param28.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using proc_func_const;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using DrvRetHF64;


namespace R64_UPKC_PRD
{
    /// <summary>
    /// Логика взаимодействия для check_01.xaml
    /// </summary>
    public partial class check_01 : CheckMain
    {
        /// <summary>
        /// Backing value for XXX.
        /// </summary>
        private double _XXX;
        public double XXX
        {
            get { return _XXX; }
            // Storing the value also asks proc.UpdateDataFrameworkElement to refresh tb2, so the
            // text box follows each assignment.
            set
            {
                _XXX = value;
                proc_func_const.proc.UpdateDataFrameworkElement(tb2);
            }
        }

        public check_01()
            : base()
        {
            // The 300-entry array is allocated before InitializeComponent, so it exists before any
            // control of the window is created.
            _Param = new string[300];
            InitializeComponent();
            // Hands this window's spButton to the base through sbRetomHFConnect.
            sbRetomHFConnect = spButton;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, then attaches the mediator, puts both
        /// running flags in the stopped state and sets the command count to 32, the same value used
        /// when the command text cannot be parsed.
        /// </summary>
        public check_01(proc_func_const.GroupMediator Mediator)
            : this()
        {
            this.SetMediator(Mediator);
            InitializeComponent();
            sbRetomHFConnect = spButton;
            Start_Stop = boStart_Stop = false;
            _CountCommands = 32;
        }

        /// <summary>
        /// Sends the current parameters through SetParamRetom before marking the dialog as accepted
        /// and closing it.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            SetParamRetom(null);
            DialogResult = Result = true;
            Close();
        }

        public override void ReceiveMsg(Int64 message, Int64 command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base handles the message before the visibility check, so base processing happens
            // even while the window is hidden.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            TypeCode tp1, tp2, tp3;
            if (!(this.IsVisible)) return;
            tp1 = (oParam1 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            tp2 = (oParam2 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            tp3 = (oParam3 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());
            if (oParam1 != null)
            {
                switch (Type.GetTypeCode(oParam1.GetType()))
                {
                    case TypeCode.Boolean:
                        {
                            break;
                        }
                    case TypeCode.Int64:
                        {
                            Int64 par = (Int64)oParam1;
                            break;
                        }
                    case TypeCode.Double:
                        {
                            double par = (double)oParam1;
                            break;
                        }
                }
            }
        }

        public override void RequestStopAllThread()
        {
        }

        /// <summary>
        /// Mirrors boStart_Stop for display; every write refreshes btnStartStop through
        /// UpdateDataFrameworkElement.
        /// </summary>
        public bool Start_Stop
        {
            get { return _Start_Stop; }
            set
            {
                _Start_Stop = value;
                proc_func_const.proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }

        public short CountCommand { get; set; } 

        private bool _Start_Stop;
        /// <summary>
        /// Running flag toggled by onStart; being volatile, reads from other threads see the latest
        /// write.
        /// </summary>
        volatile bool boStart_Stop;

        /// <summary>
        /// Command count parsed from the selected command text and copied into Param28; 32 when
        /// parsing fails.
        /// </summary>
        public short _CountCommands{ get; set; }


        int _uупр;
        public int Uупр
        {
            get { return _uупр; }
            set { _uупр = value; }
        }

        public int iFпрм { get; set; }
        public int idF { get; set; }
        public int Telemex { get; set; }


        /// <summary>
        /// Copies the cbUупр text into Param16. It returns, leaving Param16 unchanged, when the
        /// combo box does not exist yet or nothing is selected.
        /// </summary>
        private void Uпит_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbUупр == null || cbUупр.SelectedItem == null || cbUупр.SelectedIndex == -1) return;
            Param16 = (cbUупр.SelectedItem as ComboBoxItem).Content as string;
        }
        /// <summary>
        /// Takes the command index and count from cbCommands, then rebuilds cbdF with the pair of
        /// values for that index. If nothing is selected, f30 and f44 keep the initial 3650 and
        /// 3750 while Param27 and Param28 stay as they were.
        /// </summary>
        private void cbCommands_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string f30, f44;
            
            f30 = "3650";
            f44 = "3750";
            try
            {
                if (  cbCommands != null && cbCommands.SelectedItem != null && cbCommands.SelectedIndex != -1)
                {
                    // The index is stored as text; TabItem_IsVisibleChanged parses it back to
                    // restore the selection.
                    Param27 = cbCommands.SelectedIndex.ToString();
                    string str1 = (cbCommands.SelectedItem as ComboBoxItem).Content as string;
                    if (str1 != null)
                    {
                        // Signs are turned into spaces before LeaveOnlyNumbers, and the result is
                        // parsed as a short.
                        str1 = str1.Replace("-", " ");
                        str1 = str1.Replace("+", " ");
                        str1 = proc_func_const.proc.LeaveOnlyNumbers(str1);
                    }
                    short CountComm;
                    // A null or unparseable string makes TryParse fail, giving 32. For example, if
                    // the filtered text is "16", _CountCommands and Param28 become 16 and "16".
                    _CountCommands = (!short.TryParse(str1, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out CountComm)) ? (short)32 : CountComm;
                    _CountCommands = CheckCountCommands(_CountCommands);
                    Param28 = _CountCommands.ToString();

                    // Indices 0–3 and any other value offer 3650/3750, indices 4–5 offer
                    // 3060/3180, and indices 6–8 offer the single value 0.
                    switch (cbCommands.SelectedIndex)
                    {
                        case (0):
                        case (1):
                        case (2):
                        case (3):
                            {
                                f30 = "3650";
                                f44 = "3750";
                                break;
                            }
                        case (4):
                        case (5):
                            {
                                f30 = "3060";
                                f44 = "3180";
                                break;
                            }
                        case (6):
                        case (7):
                        case (8):
                            {
                                f30 = "0";
                                f44 = "0";
                                break;
                            }
                        default:
                            {
                                f30 = "3650";
                                f44 = "3750";
                                break;
                            }
                    }
                }
            }
            catch (Exception exp) 
            {
                Console.WriteLine(exp);
                // After an exception the count falls back to 32, but Param28 keeps whatever was
                // last written.
                _CountCommands = 32;
            }

            try
            {
                // The previous cbdF choice is read before the list is rebuilt so it can be
                // selected again.
                string Content_ = Param18;
                cbdF.Items.Clear();
                ComboBoxItem cbi1 = new ComboBoxItem() { Content = f30 };
                cbdF.Items.Add(cbi1);
                ComboBoxItem cbi2 = new ComboBoxItem() { Content = f44 };
                // For indices 6–8 both values are "0", so only one item is added and it is
                // selected.
                if (f30 != f44)
                {
                    cbdF.Items.Add(cbi2);
                    // The second value is reselected only if Param18 equals it exactly; otherwise
                    // the first is chosen. For example, with index 4 and Param18 "3180", the items
                    // are 3060 and 3180 and index 1 is selected.
                    cbdF.SelectedIndex = Object.Equals(f44, Content_) ? 1 : 0;
                }
                else
                {
                    cbdF.SelectedIndex = 0;
                }
                // Writes the new selection back into Param18, so afterwards Param18 always holds
                // one of the values just listed.
                dF_SelectionChanged(null, null);
            }
            catch (Exception exp) { Console.WriteLine(exp); }

        }

        /// <summary>
        /// Loads data through the base, then moves each stored value into its combo box. Each
        /// handler is then called, which writes the selected text back. A value that matches no
        /// item is therefore replaced by the first item's text.
        /// </summary>
        public override void SetParam(UPKC_PRD_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            try
            {
                int index = -1;
                for (int i = 0; i < cbTO.Items.Count; i++)
                {
                    ComboBoxItem item = cbTO.Items[i] as ComboBoxItem;
                    if (item != null && Object.Equals(item.Content, Param7))
                    {
                        index = i;
                        break;
                    }
                }
                cbTO.SelectedIndex = (index >= 0) ? index : 0;
                ТО_SelectionChanged(null, null);
            }
            catch (Exception) { };

            try
            {
                int index = -1;
                for (int i = 0; i < cbUупр.Items.Count; i++)
                {
                    ComboBoxItem item = cbUупр.Items[i] as ComboBoxItem;
                    if (item != null && Object.Equals(item.Content, Param16))
                    {
                        index = i;
                        break;
                    }
                }
                cbUупр.SelectedIndex = (index >= 0) ? index : 0;
                Uпит_SelectionChanged(null, null);
            }
            catch (Exception) { };

            // A null sender makes TabItem_IsVisibleChanged refresh the Лист2 controls even when
            // that tab is not shown.
            TabItem_IsVisibleChanged(null, new DependencyPropertyChangedEventArgs());
        }

        short CheckCountCommands(short CountCommands_)
        {
            return (CountCommands_);
        }

        /// <summary>
        /// Runs the same refresh as SetParam, so the parameters match the current controls before
        /// the base builds the result.
        /// </summary>
        public override UPKC_PRD_Param_and_Result GetParam()
        {

            _CountCommands = CheckCountCommands(_CountCommands);
            TabItem_IsVisibleChanged(null, new DependencyPropertyChangedEventArgs());
            return base.GetParam();
        }

        /// <summary>
        /// A click sets the running state, disables Ok and Cancel, sends the parameters and waits.
        /// The recursive call then flips the flag back to false, re-enables the buttons and stops,
        /// because its own if is false. One click therefore performs one send and returns to the
        /// stopped state.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            // Writing through the Start_Stop setter refreshes btnStartStop through
            // UpdateDataFrameworkElement here.
            Start_Stop = boStart_Stop;

            if (boStart_Stop)
            {
                SetParamRetom(null);
                // The arguments 2000 and 50 go to proc.ThreadSleep between sending and the return
                // to the stopped state.
                proc_func_const.proc.ThreadSleep(2000, 50);
                onStart(null, null);
            }
        }

        private void ТО_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTO == null || cbTO.SelectedItem == null || cbTO.SelectedIndex == -1) return;
            Param7 = (cbTO.SelectedItem as ComboBoxItem).Content as string;
        }
        private void dF_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbdF == null || cbdF.SelectedItem == null || cbdF.SelectedIndex == -1) return;
            Param18 = (cbdF.SelectedItem as ComboBoxItem).Content as string;
        }

        /// <summary>
        /// Besides the text in Param17, Param19 records which entry is selected: "+" for the first
        /// item and "-" for any other.
        /// </summary>
        private void Fпрм_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbFпрм == null || cbFпрм.SelectedItem == null || cbFпрм.SelectedIndex == -1) return;
            Param17 = (cbFпрм.SelectedItem as ComboBoxItem).Content as string;
            Param19 = (cbFпрм.SelectedIndex == 0) ? "+" : "-";
        }
        private void Telemex_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTelemex == null || cbTelemex.SelectedItem == null || cbTelemex.SelectedIndex == -1) return;
            Param26 = (cbTelemex.SelectedItem as ComboBoxItem).Content as string;
        }


        /// <summary>
        /// Rebuilds and reselects the Лист2 combo boxes and the command list from the stored
        /// parameters. A null sender marks a call from code and forces the Лист2 part even when the
        /// tab is hidden. The command part always runs.
        /// </summary>
        private void TabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Лист2 != null)
            {
                if (Лист2.IsVisible || sender == null)
                {
                    try
                    {
                        int index = -1;
                        // Param17 is read before the list is cleared. It is put back after the two
                        // items are added, so a selection handler that ran during Clear or Add
                        // cannot leave a different value behind.
                        string Content_ = Param17;
                        cbFпрм.Items.Clear();
                        // The two entries are the current texts of Param11 and Param12.
                        ComboBoxItem cbi1 = new ComboBoxItem() { Content = Param11 };
                        cbFпрм.Items.Add(cbi1);
                        ComboBoxItem cbi2 = new ComboBoxItem() { Content = Param12 };
                        cbFпрм.Items.Add(cbi2);
                        Param17 = Content_;

                        for (int i = 0; i < cbFпрм.Items.Count; i++)
                        {
                            ComboBoxItem item = cbFпрм.Items[i] as ComboBoxItem;
                            if (item != null && Object.Equals(item.Content, Param17))
                            {
                                index = i;
                                break;
                            }
                        }
                        // For example, when Param17 equals Param12 the second item is selected and
                        // Param19 becomes "-". When it matches neither item, the first is selected
                        // and Param19 becomes "+".
                        cbFпрм.SelectedIndex = (index >= 0) ? index : 0;
                        Param19 = (cbFпрм.SelectedIndex == 0) ? "+" : "-";
                    }
                    catch (Exception) { };

                    try
                    {
                        int index = -1;
                        for (int i = 0; i < cbTelemex.Items.Count; i++)
                        {
                            ComboBoxItem item = cbTelemex.Items[i] as ComboBoxItem;
                            if (item != null && Object.Equals(item.Content, Param26))
                            {
                                index = i;
                                break;
                            }
                        }
                        cbTelemex.SelectedIndex = (index >= 0) ? index : 0;
                        Telemex_SelectionChanged(null, null);
                    }
                    catch (Exception) { };
                }
            }
            try
            {
                // Param27 is filtered with LeaveOnlyNumbers and parsed. A failure gives 0 and a
                // negative value is clamped to 0, so "5" restores index 5.
                short cb = short.TryParse(proc_func_const.proc.LeaveOnlyNumbers(Param27), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out cb) ? cb : (short)0;
                cbCommands.SelectedIndex = (cb >= 0) ? cb : 0;
            }
            catch (Exception) { };
            try
            {
                if (cbCommands != null && cbCommands.SelectedItem != null && cbCommands.SelectedIndex != -1)
                {
                    // Here the raw item text is parsed without the sign replacement and filtering
                    // used in cbCommands_SelectionChanged. The call at the end then recomputes the
                    // count from the filtered text, and that result is what remains.
                    string str1 = (cbCommands.SelectedItem as ComboBoxItem).Content as string;
                    short CountComm;
                    _CountCommands = (!short.TryParse(str1, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out CountComm)) ? (short)32 : CountComm;
                    _CountCommands = CheckCountCommands(_CountCommands);
                    Param28 = _CountCommands.ToString();
                }
            }
            catch (Exception exp) { Console.WriteLine(exp); }


            // Rebuilds cbdF for the restored command and updates Param27, Param28 and Param18.
            cbCommands_SelectionChanged(null, null);
        }

        /// <summary>
        /// Fills Param30–Param93 with default values for the selected command. Every entry is first
        /// set to "---", so any slot a case does not assign shows "---". It does nothing when
        /// cbCommands does not exist; an index of -1 goes to the default branches.
        /// </summary>
        private void Button_Click_Default_Freq(object sender, RoutedEventArgs e)
        {
            if (cbCommands == null) return;
            int ind = cbCommands.SelectedIndex;

            Param30 = Param31 = Param32 = Param33 = Param34 = Param35 = Param36 = Param37 = Param38
                   = Param39 = Param40 = Param41 = Param42 = Param43 = Param44 = Param45 = Param46 = Param47
                   = Param48 = Param49 = Param50 = Param51 = Param52 = Param53 = Param54 = Param55
                   = Param56 = Param57 = Param58 = Param59 = Param60 = Param61 = Param62 = Param63
                   = Param64 = Param65 = Param66 = Param67 = Param68 = Param69 = Param70 = Param71
                   = Param72 = Param73 = Param74 = Param75 = Param76 = Param77 = Param78 = Param79
                   = Param80 = Param81 = Param82 = Param83 = Param84 = Param85 = Param86 = Param87
                   = Param88 = Param89 = Param90 = Param91 = Param92 = Param93 = "---";

            // The first group, Param30–Param45, is filled for every index. Indices 0–3 and the
            // default set all sixteen slots. Indices 4–7 set only the even-numbered slots. Index 8
            // sets only Param30–Param38 even, leaving Param40–Param45 as "---".
            switch (ind)
            {
                case (0):
                case (1):
                case (2):
                case (3):
                    {
                        Param30 = "500"; Param31 = "1450"; Param32 = "500"; Param33 = "1550"; Param34 = "500"; Param35 = "1650"; Param36 = "500"; Param37 = "1750"; Param38 = "550"; Param39 = "1500"; Param40 = "550"; Param41 = "1600"; Param42 = "550"; Param43 = "1700"; Param44 = "550"; Param45 = "1800";
                        break;
                    }
                case (4):
                case (5):
                    {
                        Param30 = "1140"; Param32 = "1260"; Param34 = "1380"; Param36 = "1500"; Param38 = "1620"; Param40 = "1740"; Param42 = "1860"; Param44 = "1980"; 
                        break;
                    }
                case (6):
                    {
                        Param30 = "1380"; Param32 = "1500"; Param34 = "1620"; Param36 = "1740"; Param38 = "1860"; Param40 = "1980"; Param42 = "2100"; Param44 = "2200";
                        break;
                    }
                case (7):
                    {
                        Param30 = "1260"; Param32 = "1380"; Param34 = "1500";
                        Param36 = "1620"; Param38 = "1740"; Param40 = "1980"; Param42 = "2100"; 
                        Param44 = "2200";
                        break;
                    }
                 case (8):
                    {
                        Param30 = "100"; Param32 = "200"; Param34 = "300"; Param36 = "400"; Param38 = "500";
                        break;
                    }
                default:
                    {
                        Param30 = "500"; Param31 = "1450"; Param32 = "500"; Param33 = "1550";
                        Param34 = "500"; Param35 = "1650"; Param36 = "500"; Param37 = "1750";
                        Param38 = "550"; Param39 = "1500"; Param40 = "550"; Param41 = "1600";
                        Param42 = "550"; Param43 = "1700"; Param44 = "550"; Param45 = "1800";
                        break;
                    }
            }
            // The second group, Param46–Param61, is filled for indices 0–2 and the default with
            // all sixteen values, and for 4–7 in even slots only. Indices 3 and 8 leave it all
            // "---".
            switch (ind)
            {
                case (0):
                case (1):
                case (2):
                    {
                        Param46 = "600"; Param47 = "1450"; Param48 = "600"; Param49 = "1550"; Param50 = "600"; Param51 = "1650"; Param52 = "600"; Param53 = "1750"; Param54 = "650"; Param55 = "1500"; Param56 = "650"; Param57 = "1600"; Param58 = "650"; Param59 = "1700"; Param60 = "650"; Param61 = "1800";
                        break;
                    }
                case (4):
                case (5):
                    {
                        Param46 = "2100"; Param48 = "2220"; Param50 = "2340"; Param52 = "2460"; Param54 = "2580"; Param56 = "2700"; Param58 = "2820"; Param60 = "2940";
                        break;
                    }
                case (6):
                    {
                        Param46 = "2340"; Param48 = "2460"; Param50 = "2580"; Param52 = "2700"; Param54 = "2820"; Param56 = "2940";
                        break;
                    }
                case (7):
                    {
                        Param46 = "2340"; Param48 = "2460"; Param50 = "2580"; Param52 = "2700"; Param54 = "2820"; Param56 = "2940";
                        break;
                    }
                case (3):
                    {
                        break;
                    }
                case (8):
                    {
                        break;
                    }
                default:
                    {
                        Param46 = "600"; Param47 = "1450"; Param48 = "600"; Param49 = "1550";
                        Param50 = "600"; Param51 = "1650"; Param52 = "600"; Param53 = "1750";
                        Param54 = "650"; Param55 = "1500"; Param56 = "650"; Param57 = "1600";
                        Param58 = "650"; Param59 = "1700"; Param60 = "650"; Param61 = "1800";
                        break;
                    }
            }
            // The third group, Param62–Param77, is filled only for indices 0–1 and the default
            // with all sixteen values, and for index 4 in even slots. Every other index leaves it
            // "---".
            switch (ind)
            {
                case (0):
                case (1):
                    {
                        Param62 = "700"; Param63 = "1450"; Param64 = "700"; Param65 = "1550"; Param66 = "700"; Param67 = "1650"; Param68 = "700"; Param69 = "1750"; Param70 = "900"; Param71 = "1500"; Param72 = "750"; Param73 = "1600"; Param74 = "750"; Param75 = "1700"; Param76 = "750"; Param77 = "1800";
                        break;
                    }
                case (4):
                    {
                        Param62 = "1200"; Param64 = "1320"; Param66 = "1440"; Param68 = "1560"; Param70 = "1680"; Param72 = "1800"; Param74 = "1920"; Param76 = "2040"; 
                        break;
                    }
                case (2):
                        {
                        break;
                    }
                case (3):
                {
                    break;
                }
                case (5):
                    {
                        break;
                    }
                case (6):
                {
                    break;
                }
                case (7):
                    {
                        break;
                    }
                case (8):
                    {
                        break;
                    }
                default:
                    {
                        Param62 = "700"; Param63 = "1450"; Param64 = "700"; Param65 = "1550";
                        Param66 = "700"; Param67 = "1650"; Param68 = "700"; Param69 = "1750";
                        Param70 = "900"; Param71 = "1500"; Param72 = "750"; Param73 = "1600";
                        Param74 = "750"; Param75 = "1700"; Param76 = "750"; Param77 = "1800";
                        break;
                    }
            }

            // The fourth group, Param78–Param93, is filled only for index 0 and the default with
            // all sixteen values, and for index 4 in even slots. For example, index 4 gives
            // Param78 "2160" and Param79 "---".
            switch (ind)
            {
                case (0):
                    {
                        Param78 = "800"; Param79 = "1450"; Param80 = "800"; Param81 = "1550"; Param82 = "800"; Param83 = "1650"; Param84 = "800"; Param85 = "1750"; Param86 = "850"; Param87 = "1500"; Param88 = "850"; Param89 = "1600"; Param90 = "850"; Param91 = "1700"; Param92 = "850"; Param93 = "1800";
                        break;
                    }
                case (4):
                    {
                        Param78 = "2160"; Param80 = "2280"; Param82 = "2400"; Param84 = "2520"; Param86 = "2640"; Param88 = "2760"; Param90 = "2880"; Param92 = "3000"; 
                        break;
                    }
                case (1):
                        {
                        break;
                    }
                case (2):
                {
                    break;
                }
                case (3):
                    {
                        break;
                    }
                case (5):
                    {
                        break;
                    }
                case (6):
                {
                    break;
                }
                case (7):
                    {
                        break;
                    }
                case (8):
                    {
                        break;
                    }
              default:
                    {
                        Param78 = "800"; Param79 = "1450"; Param80 = "800"; Param81 = "1550";
                        Param82 = "800"; Param83 = "1650"; Param84 = "800"; Param85 = "1750";
                        Param86 = "850"; Param87 = "1500"; Param88 = "850"; Param89 = "1600";
                        Param90 = "850"; Param91 = "1700"; Param92 = "850"; Param93 = "1800";
                        break;
                    }
            }

            // These four values are set the same way whatever command is selected.
            Param94 = "850"; Param95 = "1850"; Param96 = "800"; Param97 = "1700";
        }

        /// <summary>
        /// SelectionChanged is a routed event, so selection changes in combo boxes inside the tabs
        /// can also arrive here while Лист2 stays selected. The refresh itself also changes combo
        /// box selections. boSelЛист2 makes the refresh run only on the first event after Лист2
        /// becomes selected. It is cleared when another tab is selected or the sender is not a
        /// TabControl.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                TabControl Source_ = sender as TabControl;
                if (Source_ != null)
                {
                    if (TabControl_check1 != null && Лист2 != null && Source_.SelectedItem == Лист2)
                    {
                        if (boSelЛист2 == false)
                        {
                            boSelЛист2 = true;
                            TabItem_IsVisibleChanged(null, new DependencyPropertyChangedEventArgs());
                        }
                    }
                    else
                    {
                        boSelЛист2 = false;
                    }
                }
                else
                {
                    boSelЛист2 = false;
                }
            }
            catch (Exception) { };
        }

        /// <summary>
        /// True while Лист2 is the selected tab and has already been refreshed.
        /// </summary>
        bool boSelЛист2;

        private void tb11_12_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
