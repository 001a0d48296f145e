/*
 * Shows the window for check 13 and keeps its on-screen parameters in step with the shared check
 * data. SetParam copies up to 21 stored values for the entry whose byNumberProv equals NumProverka
 * into Param1..Param21, and GetParam writes them back into the same list before calling the base
 * method. ReceiveMsg lets the base class handle every message first and then ignores all of them
 * while the window is hidden. The Start/Stop button runs one SetParamRetom pass, pauses, then
 * returns the window to its stopped state, while OK sends the values once more and closes with a
 * true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using common_proc;
using proc_func_const;
using common_sp;
using System.Linq;
using System.IO.Ports;

namespace R64_UPKC_PRD
{
    ///  <summary>
    ///  Модуль, описывающий алгоритм действий и внешний вид для проверки 13
    ///  </summary>
    public partial class check_13 : CheckMain
    {
        /// <summary>
        /// Backing field for Start_Stop; it is written only through the property, so each change
        /// also refreshes btnStartStop.
        /// </summary>
        bool _Start_Stop;
        /// <summary>
        /// Toggle state flipped by onStart; volatile, so a read from any thread sees the latest
        /// value written.
        /// </summary>
        volatile bool boStart_Stop;
        #region Конструкторы
        ///  <summary>
        ///   Конструктор по умолчанию (без параметров)
        ///  </summary>
        public check_13()
        {
            // Gives _Param 300 entries before the XAML is loaded.
            _Param = new string[300];
            InitializeComponent();
            
#region Объявление ссылок в Standart1.cs  
     // Points sbRetomHFConnect at the spButton element that InitializeComponent has just created,
     // so code working through sbRetomHFConnect acts on this window's button.
     sbRetomHFConnect = spButton;    
#endregion Объявление ссылок в Standart1.cs            
            
        }

        ///  <summary>
        ///  Основной конструктор
        ///  </summary>
        ///  <param name="Mediator">
        ///  Ссылка на медиатор, управляющий всеми проверками
        ///  </param>
        public check_13(GroupMediator Mediator) : this()
        {
            // The mediator is stored only after this() has finished, so everything set up by the
            // parameterless constructor is already in place here.
            this.SetMediator(Mediator);
            
            InitializeComponent();
            
#region Объявление ссылок в Standart1.cs  
     // Assigned again after the second InitializeComponent call, so sbRetomHFConnect refers to the
     // spButton that call produced.
     sbRetomHFConnect = spButton;    
#endregion Объявление ссылок в Standart1.cs             
            
            // Both flags begin as "stopped"; going through the Start_Stop setter also refreshes
            // btnStartStop to match.
            Start_Stop = boStart_Stop = false;
            
        }
        #endregion Конструкторы


#region Стандартные обработчики событий
        #region Обработчик события onOk()
        ///  <summary>
        ///  Метод, вызываемый при нажатии на кнопку "OK"
        ///  </summary>
        ///  <param name="sender">объект, инициировавший событие</param>
        ///  <param name="e">параметр RoutedEventArgs</param>    
        public override void onOk(object sender, RoutedEventArgs e)
        {
          // Sends the current parameters through SetParamRetom before the window closes, so the
          // last edited values are used.
          SetParamRetom(null); //Обработка значения в textbox'e 
            // DefaultDesktopOnly shows the message box on the default desktop rather than tying it
            // to this window.
            System.Windows.MessageBox.Show(
            "Демонстрационная проверка 13 завершена", "",
            System.Windows.MessageBoxButton.OK,
            System.Windows.MessageBoxImage.Information, MessageBoxResult.OK,
              System.Windows.MessageBoxOptions.DefaultDesktopOnly);
            //Закрыть окно с возвратом DialogResult=true
            this.DialogResult = Result = true;
            // DialogResult and Result are both set before Close, so the caller reads true once the
            // window has closed.
            win_Check_13.Close();
        }
        #endregion Обработчик события onOk()


        #region Обработчик события ReceiveMsg()
        ///  <summary>
        ///  Метод, вызываемый для принятия сообщений от других модулей
        ///  </summary>
        ///  <param name="message">Тип сообщения</param>
        ///  <param name="command">Вид сообщения (зависит от типа сообщения)</param>
        ///  <param name="oParam1">Необязательный параметр (тип object)</param>
        ///  <param name="oParam2">Необязательный параметр (тип object)</param>
        ///  <param name="oParam3">Необязательный параметр (тип object)</param>
        ///  <param name="oParam4">Необязательный параметр (тип object)</param>
        ///  <param name="oParam5">Необязательный параметр (тип object)</param>
        ///  <param name="oParam6">Необязательный параметр (тип object)</param>
        public override void ReceiveMsg(long message,
            long command,
            object oParam1,
            object oParam2,
            object oParam3 = null,
            object oParam4 = null,
            object oParam5 = null,
            object oParam6 = null)
        {
            // The base class always sees the message, even when this window is hidden and the rest
            // of the method returns early.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            //Если окно не отображается, завершить обработку 
            if (!this.IsVisible) return;

            // A null parameter gets TypeCode.Empty, so none of the type checks below can match it.
            // For example, an int argument of 5 gives Int32, not Int64.
            TypeCode
           tcParam1 = (oParam1 != null) ? Type.GetTypeCode(oParam1.GetType()) : TypeCode.Empty,
           tcParam2 = (oParam2 != null) ? Type.GetTypeCode(oParam2.GetType()) : TypeCode.Empty,
           tcParam3 = (oParam3 != null) ? Type.GetTypeCode(oParam3.GetType()) : TypeCode.Empty;

            #region Обработка MSG_GOTO_CHECK
            // The target check number must arrive boxed as a long; an int or a null value skips
            // this branch.
            if ((message == cs.MSG_GOTO_CHECK)
              && (oParam1 != null) && (tcParam1 == TypeCode.Int64))
            {
                // The only branch is default, so any number is accepted and no action is taken.
                switch ((long)oParam1)
                {
                    // Any check number ends up here.
                    default:
                        break;
                }

                // Returning here stops the later branches from testing the same message.
                return;
            }
            #endregion Обработка MSG_GOTO_CHECK

            #region Обработка MSG_SEND_VALUE
            // The value has to be a boxed double, and command picks its meaning. A float or an int
            // fails the TypeCode.Double test and falls through.
            if ((message == cs.MSG_SEND_VALUE)
              && (oParam1 != null) && (tcParam1 == TypeCode.Double))
            {
                // Command 1 and every other command both end the processing without changing
                // anything.
                switch (command)
                {
                    // Command 1 has its own label, but it acts the same as default.
                    case 1:
                        break;

                    // Any other command value.
                    default:
                        break;
                }
                // Ends processing for every MSG_SEND_VALUE message that carries a double.
                return;
            }
            #endregion Обработка MSG_SEND_VALUE

            #region Обработка MSG_SEND_STATE
            // This branch responds to MSG_SET_CHECK_STATE only when oParam1 is a bool. A null
            // value gives Empty and is left out.
            if ((message == cs.MSG_SET_CHECK_STATE)
              && (tcParam1 == TypeCode.Boolean))
            {
                // A matching state message is consumed without any change to the window.
                return;
            }
            #endregion Обработка MSG_SEND_STATE
        }
        #endregion Обработчик события ReceiveMsg()


        #region Обработчик события RequestStopAllThread()
        ///  <summary>
        ///  Метод, переопределяющий базовый метод при останове выполнения проверки
        ///  </summary>    
        public override void RequestStopAllThread()
        {
        }
        #endregion Обработчик события RequestStopAllThread()
#endregion Стандартные обработчики событий


        #region Функции класса
       /// <summary>
       /// The getter returns the stored flag, and the setter saves the value and then refreshes
       /// btnStartStop through proc.UpdateDataFrameworkElement so its look follows the flag.
       /// </summary>
       public bool Start_Stop { get { return _Start_Stop; } set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); } }
        #region Обработка кнопки "СТАРТ/СТОП"
        /// <summary>
        /// Each click flips boStart_Stop. When the result is true, the method works and then calls
        /// itself, which flips the flag back.
        /// </summary>
        void onStart(object sender, RoutedEventArgs e)
        {
            // Trace from the stopped state: the click makes this true, the nested call makes it
            // false, and there the method ends.
            boStart_Stop = !boStart_Stop;
            // OK and Cancel stay disabled while a run is in progress and are enabled again once
            // the flag goes back to false.
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            // This assigns through the Start_Stop property, so UpdateDataFrameworkElement
            // refreshes btnStartStop from this handler.
            Start_Stop = boStart_Stop;
            // Only the start half of the toggle does any work; the stop half just updates the
            // buttons.
            if (boStart_Stop == true)
            {
                // Sends the current parameters once for this run.
                SetParamRetom(null);
                // Pauses through proc.ThreadSleep with 2000 and 50 before the window goes back to
                // the stopped state.
                proc.ThreadSleep(2000, 50);
                // The nested call with null arguments flips the flag back to false and re-enables
                // OK and Cancel, so one click runs one cycle.
                onStart(null, null);
            }
          
        }
        #endregion Обработка кнопки "СТАРТ/СТОП"
        /// <summary>
        /// Функция, разбирающая Data и выделяющая параметры
        /// текущей локальной проверки для отображения 
        /// </summary>
        /// <param name="Data_">
        ///  Класс с входными данными для выполнения проверок:
        /// 1. CollectionParam - параметры всех проверок
        /// 2. CollectionResult - результаты всех проверок
        /// </param>
        public override void SetParam(UPKC_PRD_Param_and_Result Data_)
        {
            // The base method runs first, and the null check and lookup below then read Data.
            base.SetParam(Data_); //Вызов метода базового класса
            // When Data is null, the parameters keep their earlier values.
            if (Data != null)
            {
                //Найти параметры проверки, соответствующие номеру NumProverka
                ListParamProverka FoundListParam = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                // With no entry for this check number, or a null CollectionParam, nothing is
                // copied. If several entries share the number, FirstOrDefault takes the first.
                if (FoundListParam != null)
                    if (FoundListParam.CollectionParam != null)
                    {
                        //Значения параметров по умолчанию для данной проверки хранятся там
                        if (FoundListParam.CollectionParam.Count > 0)
                            Param1 = FoundListParam.CollectionParam[0];
                        // Each guard copies an index only if the list has it. For example, a list
                        // of 3 sets Param1..Param3 and leaves Param4 through Param21 unchanged.
                        if (FoundListParam.CollectionParam.Count > 1)
                            Param2 = FoundListParam.CollectionParam[1];
                        if (FoundListParam.CollectionParam.Count > 2)
                            Param3 = FoundListParam.CollectionParam[2];
                        if (FoundListParam.CollectionParam.Count > 3)
                            Param4 = FoundListParam.CollectionParam[3];
                        if (FoundListParam.CollectionParam.Count > 4)
                            Param5 = FoundListParam.CollectionParam[4];
                        if (FoundListParam.CollectionParam.Count > 5)
                            Param6 = FoundListParam.CollectionParam[5];
                        if (FoundListParam.CollectionParam.Count > 6)
                            Param7 = FoundListParam.CollectionParam[6];
                        if (FoundListParam.CollectionParam.Count > 7)
                            Param8 = FoundListParam.CollectionParam[7];
                        if (FoundListParam.CollectionParam.Count > 8)
                            Param9 = FoundListParam.CollectionParam[8];
                        if (FoundListParam.CollectionParam.Count > 9)
                            Param10 = FoundListParam.CollectionParam[9];
                        // Index 20 is the last one read; any entries after the 21st are ignored.
                        if (FoundListParam.CollectionParam.Count > 10)
                            Param11 = FoundListParam.CollectionParam[10];
                        if (FoundListParam.CollectionParam.Count > 11)
                            Param12 = FoundListParam.CollectionParam[11];
                        if (FoundListParam.CollectionParam.Count > 12)
                            Param13 = FoundListParam.CollectionParam[12];
                        if (FoundListParam.CollectionParam.Count > 13)
                            Param14 = FoundListParam.CollectionParam[13];
                        if (FoundListParam.CollectionParam.Count > 14)
                            Param15 = FoundListParam.CollectionParam[14];
                        if (FoundListParam.CollectionParam.Count > 15)
                            Param16 = FoundListParam.CollectionParam[15];
                        if (FoundListParam.CollectionParam.Count > 16)
                            Param17 = FoundListParam.CollectionParam[16];
                        if (FoundListParam.CollectionParam.Count > 17)
                            Param18 = FoundListParam.CollectionParam[17];
                        if (FoundListParam.CollectionParam.Count > 18)
                            Param19 = FoundListParam.CollectionParam[18];
                        if (FoundListParam.CollectionParam.Count > 19)
                            Param20 = FoundListParam.CollectionParam[19];
                        if (FoundListParam.CollectionParam.Count > 20)
                            Param21 = FoundListParam.CollectionParam[20];
                    }
            }
        }

        /// <summary>
        /// Функция, записывающая отображаемые параметры в поле Data.
        /// Вызывается при закрытии окна 
        /// </summary>
        /// <returns>
        /// Класс с входными данными для выполнения проверок:
        /// 1. CollectionParam - параметры всех проверок 
        /// 2. CollectionResult - результаты всех проверок 
        /// </returns>
        public override UPKC_PRD_Param_and_Result GetParam()
        {
            // When Data is null, nothing is written back and only the base result is returned.
            if (Data != null)
            {
                //Найти параметры проверки, соответствующие номеру NumProverka
                ListParamProverka FoundListParam = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                // Finds the same first matching entry that SetParam used, so values go back to the
                // slots they came from.
                if (FoundListParam != null)
                    if (FoundListParam.CollectionParam != null)
                    {
                        //Значения параметров для данной проверки необходимо сохранить в Data
                        if (FoundListParam.CollectionParam.Count > 0)
                            FoundListParam.CollectionParam[0] = Param1;
                        // Writes in place only at indices that already exist. The list is never
                        // made longer, so with 3 entries only Param1..Param3 are saved.
                        if (FoundListParam.CollectionParam.Count > 1)
                            FoundListParam.CollectionParam[1] = Param2;
                        if (FoundListParam.CollectionParam.Count > 2)
                            FoundListParam.CollectionParam[2] = Param3;
                        if (FoundListParam.CollectionParam.Count > 3)
                            FoundListParam.CollectionParam[3] = Param4;
                        if (FoundListParam.CollectionParam.Count > 4)
                            FoundListParam.CollectionParam[4] = Param5;
                        if (FoundListParam.CollectionParam.Count > 5)
                            FoundListParam.CollectionParam[5] = Param6;
                        if (FoundListParam.CollectionParam.Count > 6)
                            FoundListParam.CollectionParam[6] = Param7;
                        if (FoundListParam.CollectionParam.Count > 7)
                            FoundListParam.CollectionParam[7] = Param8;
                        if (FoundListParam.CollectionParam.Count > 8)
                            FoundListParam.CollectionParam[8] = Param9;
                        if (FoundListParam.CollectionParam.Count > 9)
                            FoundListParam.CollectionParam[9] = Param10;
                        if (FoundListParam.CollectionParam.Count > 10)
                            FoundListParam.CollectionParam[10] = Param11;
                        if (FoundListParam.CollectionParam.Count > 11)
                            FoundListParam.CollectionParam[11] = Param12;
                        if (FoundListParam.CollectionParam.Count > 12)
                            FoundListParam.CollectionParam[12] = Param13;
                        if (FoundListParam.CollectionParam.Count > 13)
                            FoundListParam.CollectionParam[13] = Param14;
                        if (FoundListParam.CollectionParam.Count > 14)
                            FoundListParam.CollectionParam[14] = Param15;
                        if (FoundListParam.CollectionParam.Count > 15)
                            FoundListParam.CollectionParam[15] = Param16;
                        if (FoundListParam.CollectionParam.Count > 16)
                            FoundListParam.CollectionParam[16] = Param17;
                        if (FoundListParam.CollectionParam.Count > 17)
                            FoundListParam.CollectionParam[17] = Param18;
                        if (FoundListParam.CollectionParam.Count > 18)
                            FoundListParam.CollectionParam[18] = Param19;
                        if (FoundListParam.CollectionParam.Count > 19)
                            FoundListParam.CollectionParam[19] = Param20;
                        // Param21 is the last value written; any higher indices in the list keep
                        // their contents.
                        if (FoundListParam.CollectionParam.Count > 20)
                            FoundListParam.CollectionParam[20] = Param21;
                    }
            }
            // Returns the base result after the write-back, so it reflects the updated list.
            return base.GetParam();
        }
        #endregion Функции класса        
    }
}
