/*
 * Builds the row data for a 34-row parameter table and defines three check dialogs, check_0301,
 * check_0302 and check_0303, which share the same code on the CheckMain base.
 * ANKA_AVPA_PRM_Param_Check_18_R is a list that AddElements fills with ListParamProverka_Check_18
 * rows, one per command value, plus two fixed rows labelled КЧ1 and КЧ2. Each dialog allocates a
 * 300-entry _Param array, loads its XAML, points sbRetomHFConnect at spButton and, when given a
 * GroupMediator, registers with it. OK calls SetParamRetom(null), sets DialogResult and Result to
 * true and closes. The start button toggles boStart_Stop and locks OK and Cancel while it is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Data;

using Ellipse = System.Windows.Shapes.Ellipse;
using Line = System.Windows.Shapes.Line;
using Path = System.Windows.Shapes.Path;
using Rectangle = System.Windows.Shapes.Rectangle;
using Label = System.Windows.Controls.Label;
using Symbol = System.Windows.Controls.Primitives.TabPanel;
using TextBox = System.Windows.Controls.TextBox;
using Binding = System.Windows.Data.Binding;
using Clipboard = System.Windows.Clipboard;

using proc_func_const;

namespace R64_ANKA_AVPA_PRM
{
    #region ANKA_AVPA_PRM_Param_Check_18_R
    /// <summary>
    /// A list of table rows that is empty until AddElements or an inherited List method adds rows.
    /// </summary>
    public class ANKA_AVPA_PRM_Param_Check_18_R : List<ListParamProverka_Check_18>
    {
        public Boolean Isbinding
        {
            get;
            set;
        }

        public ANKA_AVPA_PRM_Param_Check_18_R()
        {
            Isbinding = false;
        }

        /// <summary>
        /// Appends maxel numbered rows, then rows 33 and 34, so the default maxel of 32 adds 34
        /// rows in total. A second call appends another set rather than replacing the first. Each
        /// row takes its Col_2 text from CommandFreq when the array is long enough and a single
        /// space otherwise, so a null array gives all-blank rows.
        /// </summary>
        public void AddElements(int[] CommandFreq, int maxel = 32)
        {
            // i is a byte because the row constructor takes its number as Byte.
            byte i = 0;
            // Row i is labelled ПА followed by i and reads CommandFreq[i-1]. Example: an array of
            // length 5 gives ПА1..ПА5 showing CommandFreq[0]..[4], while ПА6..ПА32 show " ".
            for (i = 1; i <= maxel; i++)
                this.Add(CommandFreq != null && CommandFreq.Length > i-1 ? 
                    new ListParamProverka_Check_18(i, string.Format("ПА{0}", i),
                    true, CommandFreq[i-1].ToString(), " ", " ", " ", " ", " ") :
                    new ListParamProverka_Check_18(i, string.Format("ПА{0}", i),
                    true, " ", " ", " ", " ", " ", " "));
            // Row 33 reads index 32 whatever maxel is, so with a maxel below 32 the row numbers
            // jump from maxel straight to 33.
            Add(CommandFreq != null && CommandFreq.Length > 32 ?
                    new ListParamProverka_Check_18(33, "КЧ1",
                    true, CommandFreq[32].ToString(), " ", " ", " ", " ", " ") :
                    new ListParamProverka_Check_18(33, "КЧ1",
                    true, " ", " ", " ", " ", " ", " "));
            // Row 34 reads index 33, so an array of exactly 33 values fills КЧ1 but leaves КЧ2
            // blank.
            Add(CommandFreq != null && CommandFreq.Length > 33 ?
                    new ListParamProverka_Check_18(34, "КЧ2",
                    true, CommandFreq[33].ToString(), " ", " ", " ", " ", " ") :
                    new ListParamProverka_Check_18(34, "КЧ2",
                    true, " ", " ", " ", " ", " ", " "));
        }

    }

    /// <summary>
    /// One table row holding a number, a label in Col_1, a checkbox state in cbC, six more text
    /// columns and three read-only flags. All of these are plain auto-properties that raise no
    /// change notification.
    /// </summary>
    public class ListParamProverka_Check_18
    {
        public Boolean Isbinding
        {
            get;
            set;
        }
        /// <summary>
        /// Row number, from 1 to 34 when the row is built by AddElements.
        /// </summary>
        public Byte bNum
        {
            get;
            set;
        }

        public Boolean bg
        {
            get;
            set;
        }

        public Boolean cbC
        {
            get;
            set;
        }

        public String Col_1
        {
            get;
            set;
        }

        public String Col_2
        {
            get;
            set;
        }

        public String Col_3
        {
            get;
            set;
        }

        public String Col_4
        {
            get;
            set;
        }

        public String Col_5
        {
            get;
            set;
        }

        public String Col_6
        {
            get;
            set;
        }

        public String Col_7
        {
            get;
            set;
        }

        /// <summary>
        /// All three read-only flags start true in the constructor, and nothing here clears them.
        /// </summary>
        public Boolean boReadOnly_1
        {
            get;
            set;
        }
        public Boolean boReadOnly_2
        {
            get;
            set;
        }
        
        public Boolean boReadOnly_3
        {
            get;
            set;
        }


        /// <summary>
        /// The optional text columns default to a single space rather than an empty string,
        /// matching the blank cells that AddElements writes.
        /// </summary>
        public ListParamProverka_Check_18(Byte _bNum, String _Col_1, 
            Boolean _cbC = false, String _Col_2 = " ", 
            String _Col_3 = " ", String _Col_4 = " ", String _Col_5 = " ",
            String _Col_6 = " ", String _Col_7 = " ")
        {
            Isbinding = false;
            boReadOnly_3 = boReadOnly_2 = boReadOnly_1 = true;
            bNum = _bNum;
            // True for even rows: rows 1, 3 … 33 get false and rows 2, 4 … 34 get true, so the
            // value alternates down the table.
            bg = bNum % 2 == 0; 
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
            Col_5 = _Col_5;
            Col_6 = _Col_6;
            Col_7 = _Col_7;
        }
    }
    #endregion

    /// <summary>
    /// Логика взаимодействия для check_0301.xaml
    /// </summary>
    public partial class check_0301 : CheckMain
    {
        /// <summary>
        /// Backing field of Start_Stop; onStart writes it directly, which skips the setter's
        /// refresh of btnStartStop.
        /// </summary>
        Boolean _Start_Stop;
        
        /// <summary>
        /// Marked volatile so that reads from other threads see the latest toggle state.
        /// </summary>
        private volatile Boolean boStart_Stop;

        #region Проверка
        /// <summary>
        /// spButton exists only after InitializeComponent has run, so sbRetomHFConnect is assigned
        /// after that call.
        /// </summary>
        public check_0301()
        {
            _Param = new String[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;

        }

        /// <summary>
        /// Runs the parameterless constructor first, so _Param, the XAML and sbRetomHFConnect are
        /// set up before the mediator is attached.
        /// </summary>
        public check_0301(GroupMediator Mediator) : this()
        {
            SetMediator(Mediator);

            InitializeComponent();
            sbRetomHFConnect = spButton;

            // Assigning through the Start_Stop property rather than the field makes its setter
            // call proc.UpdateDataFrameworkElement on btnStartStop.
            Start_Stop = boStart_Stop = false;
        }

       

        #region Пользовательские функции



        /// <summary>
        /// Sends the parameters before closing; Result is set along with DialogResult, so the
        /// outcome can also be read through the base member.
        /// </summary>
        public override void onOk(Object sender, RoutedEventArgs e)
        {
            SetParamRetom(null);
            DialogResult  = Result = true;
            Close();
        }
      
        #endregion
        #endregion
        public override void ReceiveMsg(long message, long command,
      object oParam1, object oParam2, object oParam3 = null,
      object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            // The base class handles every message; the rest of this method runs only while the
            // window is visible.
            if (!IsVisible) return;

            if (oParam1 != null) System.Type.GetTypeCode(oParam1.GetType());
            if (oParam2 != null) System.Type.GetTypeCode(oParam2.GetType());
            if (oParam3 != null) System.Type.GetTypeCode(oParam3.GetType());


            // Only the type of oParam1 is inspected here; any type other than Boolean, Int64 or
            // Double falls through with no action.
            if (oParam1 != null)
                switch (Type.GetTypeCode(oParam1.GetType()))
                {
                    case TypeCode.Boolean:
                        break;
                    case TypeCode.Int64:
                        var t1 = (long)oParam1;
                        break;
                    case TypeCode.Double:
                        var t11 = (double)oParam1;
                        break;
                }
        }

        /// <summary>
        /// Has no threads of its own to stop, so the override does nothing.
        /// </summary>
        public override void RequestStopAllThread()
        {
           
        }

        
        #region Свойства
        public Boolean Start_Stop

        {
            get { return _Start_Stop; }
            // Setting the value also refreshes btnStartStop through
            // proc.UpdateDataFrameworkElement.
            set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); }
        }
        #endregion

        #region ВСПОМОГАТЕЛЬНЫЕ ФУНКЦИИ
        /// <summary>
        /// Start button handler; it also calls itself with null arguments.
        /// </summary>
        private void onStart(Object sender, RoutedEventArgs e)
        {
            // OK and Cancel are disabled while the toggle is on and enabled again when it goes
            // off. _Start_Stop is updated without the button refresh.
            boStart_Stop = !boStart_Stop; btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop; _Start_Stop = boStart_Stop;
            if (boStart_Stop)
            {
                SetParamRetom(null);
                proc.ThreadSleep(2000d, 50, false);
                // Trace starting from off: the outer call sets the toggle true, disables OK and
                // Cancel, calls SetParamRetom(null) and then proc.ThreadSleep(2000d, 50, false).
                // This nested call flips the toggle back to false and enables the buttons again.
                // Because the toggle is now false, the nested call returns without going deeper.
                onStart(null, null);
            }
        }
    
        #endregion
    }
    #region ПРОВЕРКА
    /// <summary>
    /// Логика взаимодействия для check_0302.xaml
    /// </summary>
    public partial class check_0302: CheckMain
    {
        #region Проверка


        #region Власные переменные
        /// <summary>
        /// Toggle backing field, used the same way as in check_0301.
        /// </summary>
        Boolean _Start_Stop;
        
        private volatile Boolean boStart_Stop;
        #endregion
        public check_0302()
        {
            _Param = new String[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        /// <summary>
        /// Same construction order as check_0301: the shared setup runs through this(), then the
        /// mediator is attached, then the start state is reset through the property.
        /// </summary>
        public check_0302(GroupMediator Mediator) : this()
        {
            SetMediator(Mediator);

            InitializeComponent();

            sbRetomHFConnect = spButton;

            Start_Stop = boStart_Stop = false;
        }

       

        #region Пользовательские функции



        /// <summary>
        /// Same as check_0301: sends the parameters with SetParamRetom(null), reports true and
        /// closes.
        /// </summary>
        public override void onOk(Object sender, RoutedEventArgs e)
        {
            SetParamRetom(null);
            DialogResult = Result = true;
            Close();
        }
       
        #endregion
        #endregion

        public override void ReceiveMsg(long message, long command,
            object oParam1, object oParam2, object oParam3 = null,
            object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            // The rest of the method is skipped while the window is hidden, after the base class
            // has handled the message.
            if (!IsVisible) return;

            if (oParam1 != null) System.Type.GetTypeCode(oParam1.GetType());
            if (oParam2 != null) System.Type.GetTypeCode(oParam2.GetType());
            if (oParam3 != null) System.Type.GetTypeCode(oParam3.GetType());

            

            if (oParam1 != null)
                switch (Type.GetTypeCode(oParam1.GetType()))
                {
                    case TypeCode.Boolean:
                        break;
                    case TypeCode.Int64:
                        var t1 = (long)oParam1;
                        break;
                    case TypeCode.Double:
                        var t11 = (double)oParam1;
                        break;
                }
        }

        /// <summary>
        /// Nothing to stop, so this override is empty.
        /// </summary>
        public override void RequestStopAllThread()
        {
        }


        #region Свойства
        public Boolean Start_Stop

        {
            get { return _Start_Stop; }
            set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); }
        }
        #endregion

        #region ВСПОМОГАТЕЛЬНЫЕ ФУНКЦИИ
        private void onStart(Object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop; btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop; _Start_Stop = boStart_Stop;
            if (boStart_Stop)
            {
                SetParamRetom(null);
                proc.ThreadSleep(2000d, 50, false);
                // Same single cycle as check_0301: the nested call turns the toggle off again
                // after the parameters are sent.
                onStart(null, null);
            }
        }

       
        #endregion
    }
    #endregion
    #region ПРОВЕРКА
    /// <summary>
    /// Логика взаимодействия для check_0303.xaml
    /// </summary>
    public partial class check_0303
  : CheckMain
    {
        #region Проверка


        #region Власные переменные
        /// <summary>
        /// Toggle backing field, written directly by onStart.
        /// </summary>
        Boolean _Start_Stop;

        private volatile Boolean boStart_Stop;
        #endregion
        public check_0303()
        {
            _Param = new String[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        /// <summary>
        /// Attaches the mediator after the shared setup in this(), then resets the start state
        /// through Start_Stop so btnStartStop is refreshed.
        /// </summary>
        public check_0303(GroupMediator Mediator) : this()
        {
            SetMediator(Mediator);

            InitializeComponent();

            sbRetomHFConnect = spButton;

            Start_Stop = boStart_Stop = false;
        }



        #region Пользовательские функции



        /// <summary>
        /// Sends the parameters, reports true through DialogResult and Result, and closes.
        /// </summary>
        public override void onOk(Object sender, RoutedEventArgs e)
        {
            SetParamRetom(null);
            DialogResult = Result = true;
            Close();
        }

        #endregion
        #endregion

        public override void ReceiveMsg(long message, long command,
            object oParam1, object oParam2, object oParam3 = null,
            object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            // Messages are processed past this point only while the dialog is visible.
            if (!IsVisible) return;

            if (oParam1 != null) System.Type.GetTypeCode(oParam1.GetType());
            if (oParam2 != null) System.Type.GetTypeCode(oParam2.GetType());
            if (oParam3 != null) System.Type.GetTypeCode(oParam3.GetType());



            if (oParam1 != null)
                switch (Type.GetTypeCode(oParam1.GetType()))
                {
                    case TypeCode.Boolean:
                        break;
                    case TypeCode.Int64:
                        var t1 = (long)oParam1;
                        break;
                    case TypeCode.Double:
                        var t11 = (double)oParam1;
                        break;
                }
        }

        /// <summary>
        /// Nothing to stop, so this override is empty.
        /// </summary>
        public override void RequestStopAllThread()
        {
        }


        #region Свойства
        public Boolean Start_Stop

        {
            get { return _Start_Stop; }
            // Each assignment refreshes btnStartStop through proc.UpdateDataFrameworkElement.
            set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); }
        }
        #endregion

        #region ВСПОМОГАТЕЛЬНЫЕ ФУНКЦИИ
        private void onStart(Object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop; btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop; _Start_Stop = boStart_Stop;
            if (boStart_Stop)
            {
                SetParamRetom(null);
                proc.ThreadSleep(2000d, 50, false);
                // Returns the toggle to off and enables OK and Cancel again, ending the start
                // cycle begun by the outer call.
                onStart(null, null);
            }
        }


        #endregion
    }
    #endregion
}
