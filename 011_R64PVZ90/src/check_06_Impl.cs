/*
 * Holds the state behind a stepped check window: measured voltage and frequency, a computed output
 * voltage, run flags, a voltage range with a 0.02 step, and the current step number. Each public
 * value setter stores its field and then asks proc.UpdateDataFrameworkElement to refresh one named
 * element, so the screen follows each assignment. The bStep setter calls rb_Set, which checks the
 * radio button for that step and then calls SetEnableDisableButton. rb_Click runs the other way,
 * turning a radio button choice into a bStep value.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using proc_func_const;
using DrvRetHF64;
using System.Windows.Threading;
using OxyPlot;

namespace R64_PVZ_90
{
    partial class check_06 : CheckMain
    {
        const byte iStepMax1 = 4;   // ГСЧ
        const byte iStepMax2 = 5;   // K


        private double _Uizm; // измеренное дежурное напряжение
        public double Uizm
        {
            set
            {
                _Uizm = value;
                proc.UpdateDataFrameworkElement(tbUizm);
            }
            get
            {
                return _Uizm;
            }
        }

        private double _Fizm; // измеренная частота
        public double Fizm
        {
            set
            {
                _Fizm = value;
                proc.UpdateDataFrameworkElement(tbFizm1);
            }
            get
            {
                return _Fizm;
            }
        }

        private double dFtek;                               // номинальная частота


         // расчетное напряжение дежурного источника
        private double _Uout; // расчетное напряжение дежурного источника
        public double Uout
        {
            set
            {
                _Uout = value;
                proc.UpdateDataFrameworkElement(tbUout);
            }
            get
            {
                return _Uout;
            }
        }



        /// <summary>
        /// Volatile, so each read sees the latest write from any thread rather than a cached value.
        /// </summary>
        volatile byte D1 = 0;
        volatile byte D2 = 0;
        private bool _Start_Stop = false;
        volatile bool boStart_Stop = false;
        volatile bool boStopCheck = false;
        volatile bool boStartCheck = false;

        private double Umin = Constants.MIN_U_GEN_1;
        private double Umax = Constants.MAX_U_GEN_1;
        private double Ustep = 0.02;

        private byte _bStep;

        /// <summary>
        /// Starts at the first step limit, 4; the constant for the other limit is 5.
        /// </summary>
        private byte maxstep = iStepMax1;

        public bool Start_Stop
        {
            set
            {
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
            get
            {
                return _Start_Stop;
            }
        }

        /// <summary>
        /// Assigning bStep always resynchronises the radio buttons through rb_Set, so no caller has
        /// to update them separately.
        /// </summary>
        public byte bStep 
        {
            set
            {
                _bStep = value;
                rb_Set();
            }
            get
            {
                return _bStep;
            }
        }

        public byte bStep1
        {
            set
            {
                SetValue(bStepProperty, value);
            }
            get { return (byte)GetValue(bStepProperty); }
        }
        /// <summary>
        /// The first checked button in order rb0 to rb3 wins. If none is checked, bStep keeps its
        /// value, but SetEnableDisableButton still runs.
        /// </summary>
        private void rb_Click(object sender, RoutedEventArgs e)
        {
            if (rb0.IsChecked == true)
                bStep = 0;
            else if (rb1.IsChecked == true)
                bStep = 1;
            else if (rb2.IsChecked == true)
                bStep = 2;
            else if (rb3.IsChecked == true)
                bStep = 3;

            SetEnableDisableButton();
        }

        private void rb_Set()
        {
            bool rb0IsChecked = false;
            bool rb1IsChecked = false;
            bool rb2IsChecked = false;
            bool rb3IsChecked = false;
            // Exactly one flag ends up true, so exactly one radio button is checked. A step above
            // 3 checks rb0 while bStep keeps its value; for example bStep = 4 shows rb0.
            switch (bStep)
            {
                case 0: rb0IsChecked = true; break;
                case 1: rb1IsChecked = true; break;
                case 2: rb2IsChecked = true; break;
                case 3: rb3IsChecked = true; break;
                default: rb0IsChecked = true; break;
            }

            rb0.IsChecked = rb0IsChecked;
            rb1.IsChecked = rb1IsChecked;
            rb2.IsChecked = rb2IsChecked;
            rb3.IsChecked = rb3IsChecked;

            SetEnableDisableButton();
        }
    }
}
