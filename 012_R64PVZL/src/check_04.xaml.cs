/*
 * Drives one step-by-step measurement check in a WPF dialog. The start/stop button brings the
 * measuring channel up or down, ReceiveMsg turns instrument responses into voltage, frequency and
 * input-state readouts, and Back, Next and the radio buttons move through steps 0 to 14. The
 * shared state is bStep together with the volatile run flags. ReceiveMsg accepts voltage and
 * frequency only while a run is active and bStep is nonzero, and every bStep change resyncs the
 * radio buttons and the enabled buttons. Results live in Param slots that map in pairs onto list
 * view rows: SetParam and UpdateLV copy slots into rows, and GetParam copies rows back.
 */
using DrvRetHF64;
using proc_func_const;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace R64_PVZL
{
    public partial class check_04 : CheckMain
    {
        private const byte iStepMax = 4;

        /// <summary>
        /// Backing value for Uizm. double.MinValue is the 'no reading' value given at construction
        /// and again when a run stops.
        /// </summary>
        private double _Uizm;
        /// <summary>
        /// Measured voltage shown in tbUizm. ReceiveMsg sets it on the UI thread, and its text is
        /// what onSave stores for the current step. Every assignment refreshes the text block, even
        /// when the value is unchanged.
        /// </summary>
        public double Uizm
        {
            get => _Uizm;
            set
            {
                _Uizm = value;
                proc_func_const.proc.UpdateDataFrameworkElement(tbUizm); //устанавливаем текущее значение на канве
            }
        }

        private double _Fizm;
        /// <summary>
        /// Measured frequency. ReceiveMsg sets it either from a double payload or from a 32-bit
        /// value assembled out of a byte array.
        /// </summary>
        public double Fizm
        {
            get => _Fizm;
            set
            {
                _Fizm = value;
                proc_func_const.proc.UpdateDataFrameworkElement(tbFizm); //устанавливаем текущее значение на канве
            }
        }

        private double _Iizm;
        /// <summary>
        /// Within this class it is only reset to double.MinValue in the constructor, together with
        /// the other readouts.
        /// </summary>
        public double Iizm
        {
            get => _Iizm;
            set
            {
                _Iizm = value;
                proc_func_const.proc.UpdateDataFrameworkElement(tbIizm); //устанавливаем текущее значение на канве
            }
        }

        /// <summary>
        /// Set in onStart from Param1 through FullConvertFrom.
        /// </summary>
        private double dFtek;

        private double _Uout;
        /// <summary>
        /// Output voltage readout. onStart sets it to Umin when a run begins, and stopping resets
        /// it to double.MinValue.
        /// </summary>
        public double Uout
        {
            get => _Uout;
            set
            {
                _Uout = value;
                proc_func_const.proc.UpdateDataFrameworkElement(tbUout);  //устанавливаем текущее значение на канве
            }
        }

        /// <summary>
        /// Umin is the starting value that onStart gives to Uout.
        /// </summary>
        private double Umin = proc_func_const.Constants.MIN_U_GEN_1;
        private double Umax = proc_func_const.Constants.MAX_U_GEN_1;
        private double Ustep = 0.02;

        /// <summary>
        /// Bits 1 and 2 of the input-state byte carried by message 190, command 44. ReceiveMsg
        /// writes them on its calling thread, and they are read inside the lambda it dispatches to
        /// the UI thread.
        /// </summary>
        private volatile byte D1 = 0;
        private volatile byte D2 = 0;
        /// <summary>
        /// True while a run is active. ReceiveMsg drops voltage and frequency data while it is
        /// false, and onStart flips it on every button press.
        /// </summary>
        private volatile bool boStart_Stop = false;
        /// <summary>
        /// Raised by RequestStopAllThread and on stop, and cleared at the start of a run.
        /// </summary>
        private volatile bool boStopCheck = false;
        /// <summary>
        /// Raised only at the very end of onStart's start branch, after the channel commands and
        /// the move to step 1, and lowered on stop.
        /// </summary>
        private volatile bool boStartCheck = false;


        private bool _Start_Stop;
        /// <summary>
        /// Public mirror of the run state for btnStartStop. onStart writes the backing field and
        /// IsChecked directly, so this setter's refresh runs only from the mediator constructor.
        /// </summary>
        public bool Start_Stop
        {
            get { return _Start_Stop; }
            set { _Start_Stop = value;
                proc_func_const.proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }
        public check_04() : base()
        {
            //обязательно первая строка
            this.DataContext = this;

            //объявляем и лиициализируем массив типа string для щранения введенных параметров
            _Param = new string[300];

            // The readout setters below pass XAML-named elements such as tbUizm, which are
            // assigned by this call, so it must come before them.
            InitializeComponent();

            // Done after InitializeComponent, since spButton is a XAML element.
            sbRetomHFConnect = spButton;

            //установка переменных в визуальный элемент
            Iizm = Uout = Fizm = Uizm = double.MinValue;

            // Goes through the bStep setter, so rb_Set checks rb0 and recomputes the buttons. Step
            // 0 leaves Back, Next and Save disabled.
            bStep = 0;


            SetEnableDisableButton();

        }

        /// <summary>
        /// Runs the parameterless constructor first, then attaches the mediator. Assigning
        /// Start_Stop through the property refreshes btnStartStop to the stopped state.
        /// </summary>
        public check_04(proc_func_const.GroupMediator Mediator) : this()
        {
            SetMediator(Mediator);

            Start_Stop = boStart_Stop = false;

        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            // WPF lets DialogResult be set only on a window opened with ShowDialog and throws
            // otherwise. Result is set alongside it before closing.
            this.DialogResult = Result = true;
            this.Close();
        }

        /// <summary>
        /// Dispatches instrument responses by message and command: 180/35 and 121/35 carry RMS
        /// voltage, 121/72 frequency, and 190/44 input states. UI properties are set through
        /// Dispatcher.Invoke, which blocks this caller until the UI thread has run the lambda and
        /// rethrows any exception from it.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base handler sees every message, even when this window is hidden and the rest of
            // the method is skipped.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            //внеслочный хак
            if (!IsVisible) return;



            // Type codes are computed once per payload. A null payload yields Empty, so every
            // later type test fails without attempting a cast.
            TypeCode type1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode type2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode type3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

            //переменная для разгребания response от прибора
            switch (message)
            {
                // Message 180 with command 35 is a voltage whose sign and measurement range are
                // handled on the UI thread.
                case 180:

                    //данные по каналу 1
                    if (command == 35) //напряжение переменного тока RMS
                    {
                        if (!IsVisible) return;

                        //данные - только в Старт-Стоп, и не в нулевом шаге
                        if (!boStart_Stop) break;
                        // onStart sends its channel commands while bStep is still 0 and only then
                        // sets it to 1. Readings arriving in between are dropped here.
                        if (bStep == 0) break;


                        //работаем только в тех шагах и режимах, которые нам нужны



                        double dU = double.MinValue;
                        if (oParam1 == null) break;

                        // Raw UInt64 values are scaled as sqrt(raw / divisor). Here message is
                        // 180, so the divisor is DIV_RMS_ADC2; for example, a raw 400 with a
                        // divisor of 4 gives sqrt(100) = 10. A payload that is neither UInt64 nor
                        // Double leaves dU at double.MinValue, and that value is still written to
                        // Uizm.
                        if (type1 == TypeCode.UInt64)
                        {
                            ulong qqq = (ulong)oParam1;

                            dU = Math.Sqrt(qqq / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                        }

                        if (type1 == TypeCode.Double)
                        {
                            dU = (double)oParam1;
                        }

                        //подстройка верхнего предела (понижение нижнего предела безусловного срабатывания)
                        Dispatcher.Invoke(() =>
                        {
                            // oParam2 selects the sign when it is a byte. A value of 2 shows the
                            // reading negated, while any other value or a missing byte shows it as
                            // is; for example, dU 5 with oParam2 2 gives Uizm -5.
                            byte b = 1;
                            if ((oParam2 != null) && (type2 == TypeCode.Byte))
                            {
                                b = (byte)oParam2;
                            }

                            // predel starts at 1 and is replaced by the driver's current ADC2
                            // range. This happens only when drv is set, its parameters exist and
                            // that range is not null.
                            byte predel = 1;
                            if (drv != null)
                            {
                                // drv must be of the driver class cast to here. Any other type
                                // makes the cast throw inside the lambda, and Dispatcher.Invoke
                                // passes that exception back to the caller.
                                RetomHF64_Parameters Parameters = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                if (Parameters != null)
                                {
                                    if (Parameters.ADC2.ParamADC.bPredel != null)
                                    {
                                        predel = (byte)Parameters.ADC2.ParamADC.bPredel;

                                        // When CalcPredelAuto returns true, predel holds the range
                                        // to use. Channel 2 is started again with it and message
                                        // 80/901 is sent, the same pair onStart uses to begin
                                        // measuring.
                                        if (CorrectParam.CalcPredelAuto(80, dU, ref predel, 0, drv))
                                        {
                                            //устанавливаем 2 канал
                                            StartIn2(predel, (byte)0, (byte)1, (byte)0);

                                            SendMsg(80, 901, null);
                                        }
                                    }
                                }
                            }

                            Uizm = b == 2 ? -dU : dU;


                        });

                        break;
                    }

                    break;

                // Message 121: command 35 is the channel 1 voltage and command 72 is the
                // frequency.
                case 121:

                    //данные по каналу 1
                    if (command == 35) //напряжение переменного тока RMS
                    {
                        if (!IsVisible) return;

                        //данные - только в Старт-Стоп, и не в нулевом шаге
                        if (!boStart_Stop) break;
                        if (bStep == 0) break;

                        double dU = double.MinValue;
                        if (oParam1 == null) break;

                        if (type1 == TypeCode.UInt64)
                        {
                            ulong qqq = (ulong)oParam1;

                            // Here message is 121, so the divisor is DIV_RMS_ADC1. Unlike message
                            // 180, no sign or range handling is applied.
                            dU = Math.Sqrt(qqq / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                        }

                        if (type1 == TypeCode.Double)
                        {
                            dU = (double)oParam1;
                        }

                        Dispatcher.Invoke(() =>
                        {
                            Uizm = dU;
                        });

                        break;
                    }

                    //данные по каналу 2
                    if (command == 72) //напряжение переменного тока RMS
                    {
                        if (!IsVisible) return;

                        //данные - только в Старт-Стоп, и не в нулевом шаге
                        if (!boStart_Stop) break;
                        if (bStep == 0) break;

                        if (oParam1 == null) break;


                        // A double payload is taken directly as the frequency.
                        if (type1 == TypeCode.Double)
                        {
                            double dHz = (double)oParam1;
                            Dispatcher.Invoke(() =>
                            {
                                Fizm = dHz;
                            });

                            break;
                        }

                        // Type.GetTypeCode reports Object for arrays, so this path expects a byte
                        // array. The cast treats any Object-coded payload as one.
                        if (type1 != TypeCode.Object) break;

                        byte[] b = (byte[])oParam1;

                        //не та длина массива
                        if (b.Length <= 6) break;

                        // At least seven bytes are needed. Bytes 3 to 6 are paired into two 16-bit
                        // halves through MakeUInt16 and joined by MakeUInt32 into the frequency,
                        // while bytes 0 to 2 are never read.
                        ushort h3 = proc_func_const.proc.MakeUInt16(b[4], b[3]);
                        ushort h2 = proc_func_const.proc.MakeUInt16(b[6], b[5]);
                        uint uiF = proc_func_const.proc.MakeUInt32(h2, h3);


                        Dispatcher.Invoke(() =>
                        {
                            // The unsigned value is widened to double for Fizm.
                            Fizm = uiF;
                        });

                        break;
                    }
                    break;


                // Message 190 with command 44 carries input states and is processed even when no
                // run is active.
                case 190:

                    //данные по каналу 1
                    if (command == 44) //состояние входов 
                    {
                        if ((oParam1 != null))
                        {
                            TypeCode type = Type.GetTypeCode(oParam1.GetType());


                            // A payload that is not a byte is read as 0, which clears both bits.
                            byte b = 0;
                            if (type == TypeCode.Byte)
                            {
                                b = (byte)oParam1;
                            }

                            // D1 and D2 are stored on every such message, but only D1 is shown,
                            // through inD1.
                            D1 = (byte)proc_func_const.proc.GetBit(b, 1);
                            D2 = (byte)proc_func_const.proc.GetBit(b, 2);

                            if (boStart_Stop)
                            {
                                // boStart_Stop is tested again inside the lambda because a stop
                                // can happen between the outer check and the moment the UI thread
                                // runs it. Without that recheck, a late message could tick inD1
                                // after onStart has cleared it.
                                Dispatcher.Invoke(() =>
                                {
                                    //данные - только в Старт-Стоп
                                    if (boStart_Stop)
                                    {
                                        inD1.IsChecked = D1 == 1 ? true : false;
                                    }
                                });
                            }
                        }
                        break;


                    }

                    break;
            }



            if (oParam1 != null)
            {
                switch (Type.GetTypeCode(oParam1.GetType()))
                {
                    case TypeCode.Boolean:
                        break;

                    case TypeCode.Int64:
                        Int64 i64 = (Int64)oParam1;
                        break;

                    case TypeCode.Double:
                        double d = (double)oParam1;
                        break;
                }
            }

        }





        //запрос на остановку рабочих потоков
        public override void RequestStopAllThread()
        {
            // Only raises the flag; nothing here waits for any worker to finish.
            boStopCheck = true;
        }



        /// <summary>
        /// Dependency property registered as bStep1 with a default of 0. It is separate from bStep,
        /// whose plain setter drives the radio buttons and button states.
        /// </summary>
        public byte bStep1
        {
            get { return (byte)GetValue(bStepProperty); }
            set { SetValue(bStepProperty, value); }
        }
        /// <summary>
        /// The default is cast to byte because WPF requires the metadata default to match the
        /// registered property type and throws otherwise.
        /// </summary>
        public static readonly DependencyProperty bStepProperty =
        DependencyProperty.Register("bStep1", typeof(byte), typeof(check_04),
            new PropertyMetadata((byte)0));

        private byte _bStep; //приватное поле


        /// <summary>
        /// Current step of the check, where 0 means idle. Every assignment calls rb_Set, which
        /// syncs the radio buttons and recomputes which buttons are enabled, so callers need not
        /// refresh them, though several do so again.
        /// </summary>
        public byte bStep
        {
            get { return _bStep; }
            set
            {
                _bStep = value;
                rb_Set();
            }
        }





        //обработка начала и конца работы рабочего потока (в том числе - с учетом ошибок)
        private void onStart(object sender, RoutedEventArgs e)
        {
            // Each press toggles the run state. The start branch clears results and brings the
            // channel up, and the stop branch shuts it down and resets the readouts.
            boStart_Stop = !boStart_Stop;

            //запретим кнопки назад и далее до остановки рабочего потока
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;

            // The backing field and IsChecked are written directly, bypassing the Start_Stop
            // setter.
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;

            if (boStart_Stop)
            {
                SetParamRetom(null);

                // Step 0 comes first so ReceiveMsg keeps ignoring readings while the channels are
                // being started, even though boStart_Stop is already true.
                bStep = 0;
                boStopCheck = false;
                DateTime dt = DateTime.Now;

                // Resets every result row, and the Param slots, to the 'not measured' text before
                // the new run.
                ClearLV();

                boStartCheck = false;

                dFtek = proc_func_const.proc.FullConvertFrom(Param1);
                Uout = Umin;

                // Channel 2 is started with range 2, followed by message 80/901. The 90/39 message
                // with 0 that comes next is also sent on stop.
                StartIn2((byte)2, (byte)0, (byte)1, (byte)0);
                SendMsg(80, 901, null);
                SendMsg(90, 39, (byte)(0));

                // Step 1 opens data intake in ReceiveMsg and, via rb_Set, checks rb1.
                bStep = 1;

                // For step 1 this leaves Back off, Next and Save on, and Ok and Cancel off.
                SetEnableDisableButton();

                boStartCheck = true;
            }
            else
            {
                SendMsg(90, 39, (byte)(0));

                // Step 0 disables Back, Next and Save and re-enables Ok and Cancel through
                // SetEnableDisableButton.
                bStep = 0;

                SetEnableDisableButton();

                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                //Остоновим измерение u,f
                StopIn2();
                //сбросим выход
                inD1.IsChecked = false;

                // Readouts return to double.MinValue, the value they had at construction.
                Uout = Uizm = double.MinValue;
                Fizm = double.MinValue;
            }
        }


        /// <summary>
        /// After the base stores the incoming data, the result rows are refilled from the Param
        /// slots. Row n takes Param(2n-1) into Col_0_8 and Param(2n) into Col_1, so row 3 gets
        /// Param5 and Param6. Rows numbered outside 1 to 7 and null entries are left alone, and
        /// nothing happens if the list view or its DataContext is missing.
        /// </summary>
        public override void SetParam(PVZL_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            if (lstw == null)
                return;
            // The DataContext must be a PVZL_Param_Check_04 collection. Another type makes the
            // cast throw, while null just returns.
            var ll = (PVZL_Param_Check_04)lstw.DataContext;
            if (ll == null)
                return;

            foreach (var plv in from plv in ll where plv != null select plv)
            {
                switch (plv.bNum)
                {
                    case 1:
                        plv.Col_0_8 = Param1;
                        plv.Col_1 = Param2;
                        break;

                    case 2:
                        plv.Col_0_8 = Param3;
                        plv.Col_1 = Param4;
                        break;

                    case 3:
                        plv.Col_0_8 = Param5;
                        plv.Col_1 = Param6;
                        break;

                    case 4:
                        plv.Col_0_8 = Param7;
                        plv.Col_1 = Param8;
                        break;

                    case 5:
                        plv.Col_0_8 = Param9;
                        plv.Col_1 = Param10;
                        break;

                    case 6:
                        plv.Col_0_8 = Param11;
                        plv.Col_1 = Param12;
                        break;

                    case 7:
                        plv.Col_0_8 = Param13;
                        plv.Col_1 = Param14;
                        break;

                    default:
                        break;
                }
            }
        }





        //загружаем результаты в заданный LV
        public void UpdateLV()
        {
            //загружаем результаты измерения в ЛВ
            if (lstw != null)
            {
                // Same row mapping as SetParam. This form also refreshes the row text boxes
                // afterwards, but only when the list view exists.
                var ll = (PVZL_Param_Check_04)lstw.DataContext;
                if (ll != null)
                {
                    foreach (var plv in from plv in ll where plv != null select plv)
                    {
                        switch (plv.bNum)
                        {
                            case 1:
                                plv.Col_0_8 = Param1;
                                plv.Col_1 = Param2;
                                break;

                            case 2:
                                plv.Col_0_8 = Param3;
                                plv.Col_1 = Param4;
                                break;

                            case 3:
                                plv.Col_0_8 = Param5;
                                plv.Col_1 = Param6;
                                break;

                            case 4:
                                plv.Col_0_8 = Param7;
                                plv.Col_1 = Param8;
                                break;

                            case 5:
                                plv.Col_0_8 = Param9;
                                plv.Col_1 = Param10;
                                break;

                            case 6:
                                plv.Col_0_8 = Param11;
                                plv.Col_1 = Param12;
                                break;

                            case 7:
                                plv.Col_0_8 = Param13;
                                plv.Col_1 = Param14;
                                break;

                            default:
                                break;
                        }
                    }
                }

                // Pushes the new column values out to the row text boxes.
                UpdateListView();
            }
        }






        //очистка(сброс) всех результатов измерения
        public void ClearLV()
        {
            //просто загружаем результаты не измерено
            if (lstw == null)
                return;
            var ll = (PVZL_Param_Check_04)lstw.DataContext;
            if (ll == null)
                return;

            // All twenty slots are reset, including 15 to 20, which no row maps.
            Param1 = Param2 = Param3 = Param4 = Param5 =
            Param6 = Param7 = Param8 = Param9 = Param10 =
            Param11 = Param12 = Param13 = Param14 = Param15 =
            Param16 = Param17 = Param18 = Param19 = Param20 = "не изм.";

            foreach (var plv in from plv in ll where plv != null select plv)
            {
                // Every column of every row, Col_BAT and Col_1_1 included, gets the same text
                // before the text boxes are refreshed.
                plv.Col_0_8 = plv.Col_1 = plv.Col_BAT = plv.Col_1_1 = "не изм.";
            }

            UpdateListView();
        }





        //получаем все параметры
        public override PVZL_Param_and_Result GetParam()
        {
            //загружаем результаты в ЛВ
            if (lstw != null)
            {
                // Reverse of SetParam: each row copies its Col_0_8 and Col_1 back into its paired
                // Param slots. This way, values edited in the list view are in Param1 to Param14
                // before base.GetParam runs.
                var ll = (PVZL_Param_Check_04)lstw.DataContext;
                if (ll != null)
                {
                    foreach (var plv in from plv in ll where plv != null select plv)
                    {
                        switch (plv.bNum)
                        {
                            case 1:
                                Param1 = plv.Col_0_8;
                                Param2 = plv.Col_1;
                                break;

                            case 2:
                                Param3 = plv.Col_0_8;
                                Param4 = plv.Col_1;
                                break;

                            case 3:
                                Param5 = plv.Col_0_8;
                                Param6 = plv.Col_1;
                                break;

                            case 4:
                                Param7 = plv.Col_0_8;
                                Param8 = plv.Col_1;
                                break;

                            case 5:
                                Param9 = plv.Col_0_8;
                                Param10 = plv.Col_1;
                                break;

                            case 6:
                                Param11 = plv.Col_0_8;
                                Param12 = plv.Col_1;
                                break;

                            case 7:
                                Param13 = plv.Col_0_8;
                                Param14 = plv.Col_1;
                                break;

                            default:
                                break;
                        }

                    }
                }
            }

            return base.GetParam();
        }





        //Найти объект в визуальном дереве по имени
        FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            //прямой обход в глубину для поиска объекта по имени
            var stack = new Stack<FrameworkElement>();
            // Depth-first search with an explicit stack that starts at root itself. Children are
            // pushed in index order and popped last first, so matches are met from the last child
            // backwards. bSkip counts matches to pass over, so bSkip 1 returns the second match
            // met. The search continues below a skipped match and returns null when fewer than
            // bSkip+1 elements carry the name.
            stack.Push(root);

            while (stack.Count > 0)
            {
                var current = stack.Pop();

                if (current.Name == name)
                {
                    //пропуск заданного кол-ва однотипных объектов только по имени
                    if (bSkip == 0)
                    {
                        return current;
                    }
                    else
                    {
                        bSkip--;
                    }
                }

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    // Only FrameworkElement children are followed, so named elements below other
                    // visual types are not reached.
                    if (child is FrameworkElement)
                    {
                        stack.Push((FrameworkElement)child);
                    }
                }
            }

            return null;
        }


        //Найти объект в визуальном дереве по имени
        FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            //прямой обход в глубину для поиска объекта по имени
            var stack = new Stack<FrameworkElement>();
            // Same traversal as FindByName without skipping. It returns the first element with the
            // name in that last-child-first order, or null.
            stack.Push(root);

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (current.Name == name)
                    return current;

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                    {
                        stack.Push((FrameworkElement)child);
                    }
                }
            }
            return null;
        }



        //Найти объект в визуальном дереве по имени, выделить его красной рамкой и вернуть в качестве значения
        FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep = 0)
        {
            // Walks in the same order as FindByName but acts only on TextBox matches. The first
            // _bStep matches are made transparent, and every later one is painted LightGreen and
            // stored, so the last painted box is returned. For example, with _bStep 1 and matches
            // A, B, C, A turns transparent, B and C turn green, and C is returned; the result is
            // null if too few match.
            FrameworkElement elemFind = null;

            //прямой обход в глубину для поиска объекта по имени
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (current.Name == name)
                {
                    // красим все результаты измерения по умолчанию
                    var tb = current as TextBox;
                    if (tb != null)
                    {
                        if (_bStep == 0)
                        {
                            elemFind = current;
                            tb.Background = Brushes.LightGreen;
                        }
                        else
                        {
                            tb.Background = Brushes.Transparent;
                            _bStep--;
                        }
                    }
                }

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                    {
                        stack.Push((FrameworkElement)child);
                    }
                }
            }
            return elemFind;
        }






        //Привязываем конвертер к элементам в ЛВ для изменения цвета
        private void BindConv()
        {
            if (lstw == null) return;

            // Gives each row's two bound text boxes their own converter parameter. Row n gets
            // "2n-1" for the box found with skip 1 and "2n" for skip 0, so row 4 gets "7" and "8",
            // and rows outside 1 to 7 get "25" for both. Items whose container is not generated
            // yet are skipped, since ContainerFromIndex returns null for them.
            var stringToBrushConverter = new StrToSTRConverter();

            //перебираем все пункты (у каждого пункта одиннаковое поведение цвета)
            for (int i = 0; i < lstw.Items.Count; i++)
            {
                //получаем условно пункт
                ListViewItem container = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (container != null)
                {
                    //получаем конкретный пункт
                    ListParamProverka_Check_04 item = container.Content as ListParamProverka_Check_04;
                    if (item != null)
                    {
                        //формируем имя конвертера
                        string convNameMin = "25";
                        string convNameMax = "25";
                        switch (item.bNum)
                        {
                            case 1:
                                convNameMin = "1";
                                convNameMax = "2";
                                break;

                            case 2:
                                convNameMin = "3";
                                convNameMax = "4";
                                break;

                            case 3:
                                convNameMin = "5";
                                convNameMax = "6";
                                break;

                            case 4:
                                convNameMin = "7";
                                convNameMax = "8";
                                break;

                            case 5:
                                convNameMin = "9";
                                convNameMax = "10";
                                break;

                            case 6:
                                convNameMin = "11";
                                convNameMax = "12";
                                break;

                            case 7:
                                convNameMin = "13";
                                convNameMax = "14";
                                break;

                            default:
                                //для за пределом работы для избежания привязки к failbackvalue
                                break;

                        }

                        //минимальная граница
                        TextBox tb = FindByName("tb", container, 1) as TextBox;
                        SetBindConvTB(tb, convNameMin);

                        //максимальная граница
                        tb = FindByName("tb", container, 0) as TextBox;
                        SetBindConvTB(tb, convNameMax);
                    }
                }
            }
        }

        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null) return;

            // A binding already in use cannot be modified in WPF, so a new Binding is built from
            // the existing background binding with only ConverterParameter changed. Only the
            // listed members are copied, and a text box with no background binding is left as it
            // is.
            var background = BindingOperations.GetBinding(tb, TextBox.BackgroundProperty);
            if (background == null) return;

            var convNew = new Binding
            {
                Path = background.Path,
                Converter = background.Converter,
                ConverterParameter = convParam,
                ElementName = background.ElementName,
                Mode = background.Mode,
                UpdateSourceTrigger = background.UpdateSourceTrigger,
                FallbackValue = background.FallbackValue
            };

            // Replacing the binding makes the converter run again with the new parameter.
            BindingOperations.SetBinding(tb, TextBox.BackgroundProperty, convNew);
        }



        //Обновить текст в ListView с передачей в строке параметров
        private void UpdateListView()
        {
            //проверяем границы полученных данных
            if (lstw != null)
            {
                //перебираем все пункты (у каждого пункта одиннаковое поведение цвета)
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    //получаем условно пункт
                    ListViewItem container = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    // Skip counts 3 down to 0 reach the row's four 'tb' boxes in the search's
                    // last-child-first order. Each box found is passed to
                    // UpdateDataFrameworkElement, the same call the readout setters use.
                    if (container != null)
                    {
                        //получаем конкретный пункт
                        object value = container.Content;

                        //получаем элемент с установленным правильным бэкгрануд в соответствии с нашими заданными границами

                        //Col_0 для обновляешься всегда (0_8)
                        TextBox tb = FindByName("tb", container, 3) as TextBox;
                        if (tb != null)
                            proc_func_const.proc.UpdateDataFrameworkElement(tb);

                        //Col_1_1 - нежно при каждом обновлении проверить границы
                        tb = FindByName("tb", container, 2) as TextBox;
                        if (tb != null)
                            proc_func_const.proc.UpdateDataFrameworkElement(tb);

                        //Col_1
                        tb = FindByName("tb", container, 1) as TextBox;
                        if (tb != null)
                            proc_func_const.proc.UpdateDataFrameworkElement(tb);

                        //Col_BAT
                        tb = FindByName("tb", container, 0) as TextBox;
                        if (tb != null)
                            proc_func_const.proc.UpdateDataFrameworkElement(tb);
                    }
                }
            }
        }






        /// <summary>
        /// Works like UpdateListView but with skip counts 4 down to 0. That reaches up to five 'tb'
        /// boxes per row, each passed to UpdateBGDataFrameworkElement.
        /// </summary>
        private void UpdateBGElementsListView()
        {
            //проверяем границы полученных данных
            if (lstw != null)
            {
                //перебираем все пункты (у каждого пункта одиннаковое поведение цвета)
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    //получаем условно пункт
                    ListViewItem container = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (container != null)
                    {
                        //получаем конкретный пункт
                        object value = container.Content;

                        //получаем элемент с установленным правильным бэкгрануд в соответствии с нашими заданными границами

                        TextBox tb = FindByName("tb", container, 4) as TextBox;
                        if (tb != null)
                            proc_func_const.proc.UpdateBGDataFrameworkElement(tb);

                        tb = FindByName("tb", container, 3) as TextBox;
                        if (tb != null)
                            proc_func_const.proc.UpdateBGDataFrameworkElement(tb);

                        tb = FindByName("tb", container, 2) as TextBox;
                        if (tb != null)
                            proc_func_const.proc.UpdateBGDataFrameworkElement(tb);

                        tb = FindByName("tb", container, 1) as TextBox;
                        if (tb != null)
                            proc_func_const.proc.UpdateBGDataFrameworkElement(tb);

                        tb = FindByName("tb", container, 0) as TextBox;
                        if (tb != null)
                            proc_func_const.proc.UpdateBGDataFrameworkElement(tb);
                    }
                }
            }
        }





        //установка активности кнопок
        private void SetEnableDisableButton()
        {
            // Row backgrounds are refreshed first, on every step or run change.
            UpdateBGElementsListView();


            bool btnBackIsEnabled = true;
            bool btnNextIsEnabled = true;
            bool btnSaveIsEnabled = true;
            bool btnOkIsEnabled = true;
            bool btnCanceIsEnabled = true;


            if (lstw != null)
            {
                //перебор границ - после выбора операции
                var lightgreen = Brushes.LightGreen;

                //перебираем все пункты (у каждого пункта одиннаковое поведение цвета)
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    //получаем условно пункт
                    ListView lstab = new ListView();

                    ListViewItem container = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (container != null)
                    {
                        //получаем конкретный пункт
                        object value = container.Content;

                        //получаем элемент с установленным правильным бэкгрануд в соответствии с нашими заданными границами
                        FrameworkElement tb = FindByName("tb", container, 4);
                        tb = FindByName("tb", container, 3);
                        tb = FindByName("tb", container, 2);
                        tb = FindByName("tb", container, 1);
                        tb = FindByName("tb", container, 0);

                        var transparent = Brushes.Transparent;
                        transparent = Brushes.Transparent;
                        transparent = Brushes.Transparent;
                        transparent = Brushes.Transparent;
                        transparent = Brushes.Transparent;
                    }
                }
            }

            // Navigation rules: step 0 disables Back, Next and Save; step 1 disables only Back;
            // step 14 disables only Next; any step above 14 disables all three. For example, step
            // 5 leaves all three enabled.
            if (bStep == 0)
            {
                btnSaveIsEnabled = btnNextIsEnabled = btnBackIsEnabled = false;
            }
            else
            {
                if (bStep == 1)
                {
                    btnBackIsEnabled = false;
                }

                else if (bStep == 14)
                {
                    btnNextIsEnabled = false;
                }

                else if (bStep > 14)
                {
                    btnSaveIsEnabled = btnNextIsEnabled = btnBackIsEnabled = false;
                }
            }

            btnBack.IsEnabled = btnBackIsEnabled;
            btnNext.IsEnabled = btnNextIsEnabled;
            btnSave.IsEnabled = btnSaveIsEnabled;

            // Ok and Cancel stay off throughout steps 1 to 14, so the dialog can only be closed at
            // step 0 or above 14.
            if ((bStep >= 1) && (bStep <= 14))
            {
                btnOkIsEnabled = btnCanceIsEnabled = false;
            }

            btnOk.IsEnabled = btnOkIsEnabled;
            btnCancel.IsEnabled = btnCanceIsEnabled;
        }





        //Обработка кнопок Назад и Вперед
        public override void onBack(object sender, RoutedEventArgs e)
        {
            // Moves back one step but never below 0. At step 0 the step stays where it is, yet K2
            // is still set.
            if (bStep > 0)
            {
                --bStep;
            }

            // K2 follows step parity: even steps pass true and odd steps pass false. For example,
            // going from 4 to 3 passes false.
            Digital_OUT_K2(!(bStep % 2 == 1));

            SetEnableDisableButton();

        }

        public override void onNext(object sender, RoutedEventArgs e)
        {
            // Steps stop at 14, where SetEnableDisableButton also disables Next.
            if (bStep < 14)
            {
                ++bStep;
            }

            Digital_OUT_K2(!(bStep % 2 == 1));


            SetEnableDisableButton();

        }

        /// <summary>
        /// With twoindex -1, index picks the pair of slots 1+2*index and 2+2*index, so index 2
        /// writes slots 5 and 6. Any other twoindex writes only slot index itself; the twoindex
        /// value is not otherwise used.
        /// </summary>
        private void SetStr(int index, string str, int twoindex = -1)
        {
            if (twoindex == -1)
            {
                SetParam((uint)(1 + index * 2), str);
                SetParam((uint)(2 + index * 2), str);
            }
            else
            {
                SetParam((uint)index, str);
            }
        }

        public override void onSave(object sender, RoutedEventArgs e)
        {
            // twoindex 0 selects the single-slot form, so the current step number is the slot: at
            // step 3, Uizm's text goes to slot 3. Uizm.ToString() formats the value with the
            // current culture.
            SetStr(bStep, Uizm.ToString(), 0);

            UpdateLV();
        }




        //Группа Сброса
        private void rb_Click(object sender, RoutedEventArgs e)
        {
            // Maps the checked radio button to a step from 0 to 3; if none is checked, the step
            // stays. Setting bStep already runs rb_Set and SetEnableDisableButton, so the final
            // call repeats that refresh.
            if (rb0.IsChecked.Value)
            {
                bStep = 0;
            }
            else if (rb1.IsChecked.Value)
            {
                bStep = 1;
            }
            else if (rb2.IsChecked.Value)
            {
                bStep = 2;
            }
            else if (rb3.IsChecked.Value)
            {
                bStep = 3;
            }

            SetEnableDisableButton();
        }


        private void rb_Set()
        {
            // Exactly one of rb0 to rb3 ends up checked. Steps 0 to 3 select their own button, and
            // any higher step, such as 7 during navigation, falls back to rb0.
            bool b0 = false;
            bool b1 = false;
            bool b2 = false;
            bool b3 = false;

            switch (bStep)
            {
                case 0:
                    b0 = true;
                    break;

                case 1:
                    b1 = true;
                    break;

                case 2:
                    b2 = true;
                    break;

                case 3:
                    b3 = true;
                    break;

                default:
                    b0 = true;
                    break;
            }

            rb0.IsChecked = b0;
            rb1.IsChecked = b1;
            rb2.IsChecked = b2;
            rb3.IsChecked = b3;

            // Runs on every bStep change, so the button states always follow the step.
            SetEnableDisableButton();
        }

        private void win_Check_04_Loaded(object sender, RoutedEventArgs e)
        {
            // Converter parameters are bound once the window has loaded, when list view containers
            // can exist.
            BindConv();
        }
    }
}
