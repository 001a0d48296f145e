using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace R64_PVZU_E
{
    /// <summary>
    /// Логика взаимодействия для check.xaml
    /// </summary>
    public partial class check_XXX : CheckMain
    {
        private bool _Start_Stop;
        private volatile bool boStart_Stop;

        public check_XXX()
        {
#if (true)
            _Param = new string[300];

#endif
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        public check_XXX(proc_func_const.GroupMediator Mediator)
            : this()
        {

            SetMediator(Mediator);
            InitializeComponent();
            sbRetomHFConnect = spButton;

            Start_Stop = boStart_Stop = false;

        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            // теперь запись параметров осуществляется только через интерфейс
            SetParamRetom(null);
            DialogResult = Result = true;           // закрыть окно
            this.Close();                           // выйти
        }

        public override void ReceiveMsg(Int64 message, Int64 command, Object oParam1, Object oParam2, Object oParam3 = null, Object oParam4 = null, Object oParam5 = null, Object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!this.IsVisible)
                return;
            if (!this.IsVisible)                // если эта вкладка не видно, то игнор 
                return;


            if (oParam1 != null) { TypeCode tc1 = Type.GetTypeCode(oParam1.GetType()); }
            if (oParam2 != null) { TypeCode tc2 = Type.GetTypeCode(oParam2.GetType()); }
            if (oParam3 != null) { TypeCode tc3 = Type.GetTypeCode(oParam3.GetType()); }
            

            if (oParam1 != null)
            {
                switch (Type.GetTypeCode(oParam1.GetType()))
                {
                    case TypeCode.Boolean:
                        break;
                    case TypeCode.Int64:
                        long lValue = (long)oParam1;
                        break;
                    case TypeCode.Double:
                        double dValue = (double)oParam1;
                        break;
                }
            }
           
        }

           public override void RequestStopAllThread()
        {

        }

        public bool Start_Stop
        {
            get { return _Start_Stop; }
            set
            {
                _Start_Stop = value; proc_func_const.proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }

        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;

            _Start_Stop = boStart_Stop;

            if (boStart_Stop)
            {
#if (xDEBUGx)                                               // отладка параметров
#else
                SetParamRetom(null);
#endif

                proc_func_const.proc.ThreadSleep(2000, 50);//есть ошибки , читается стремно. дополнительное ожидание 

                onStart(null, null);
            }


        }

    }
}
