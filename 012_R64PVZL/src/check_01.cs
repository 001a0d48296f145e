/*
 * A check dialog that only passes its parameters to the instrument: Ok and the start button both
 * call SetParamRetom, and Ok then closes the window with a true result. Incoming messages go to
 * the base class, and nothing here acts on them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using  common_sp;
using  proc_func_const;
using  DrvRetHF64;

#pragma warning disable 1591

namespace R64_PVZL
{
    /// <summary>
    /// Логика взаимодействия для check_01.xaml
    /// </summary>
    public partial class check_01 : CheckMain
    {
		double _XXX;
		public double XXX
		{
			get
			{
				return _XXX;
			}
			set
			{
				_XXX = value;
				proc.UpdateDataFrameworkElement(tb2);
			}
		}

		bool _Start_Stop;
		public check_01()
		{
			// The parameterless constructor sets up 300 parameter slots and assigns spButton to
			// sbRetomHFConnect. The mediator constructor runs this first.
			_Param = new string[300];
			InitializeComponent();
			sbRetomHFConnect = spButton;
		}

        public check_01(proc_func_const.GroupMediator Mediator)
			: this()
		{
			SetMediator(Mediator);

			InitializeComponent();
			sbRetomHFConnect = spButton;

			// Goes through the Start_Stop property, so btnStartStop is refreshed in the stopped
			// state.
			Start_Stop = boStart_Stop = false;  // значение состояния кнопки
		}

		public override void onOk(object sender, RoutedEventArgs e)
		{
			SetParamRetom();

			DialogResult = Result = true;
			this.Close();
		}

		public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
		{
			base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
			if (!IsVisible)
				return;

			if (oParam1 != null) System.Type.GetTypeCode(oParam1.GetType());
			if (oParam2 != null) System.Type.GetTypeCode(oParam2.GetType());
			if (oParam3 != null) System.Type.GetTypeCode(oParam3.GetType());

			if (oParam1 is double) { double dTemp = (double)oParam1; }
			if (oParam1 is Int64) { Int64 iTemp = (Int64)oParam1; }
		}

		public override void RequestStopAllThread()
		{
		}

		public bool Start_Stop
		{
			get
			{
				return _Start_Stop;
			}
			set
			{
				_Start_Stop = value;
				proc.UpdateDataFrameworkElement(btnStartStop);
			}
		}

		volatile bool boStart_Stop = false;  // значение состояния кнопки
		/// <summary>
		/// A press sets boStart_Stop, disables Ok and Cancel, sends the parameters and waits 2 s.
		/// It then calls itself, which clears the flag and enables both buttons again, so every
		/// press ends in the stopped state.
		/// </summary>
		void onStart(object sender, RoutedEventArgs e)
		{
			boStart_Stop = !boStart_Stop;
			btnCancel.IsEnabled = btnOk.IsEnabled = 
				 !boStart_Stop;

			// Writes the field rather than the property, so no refresh of btnStartStop is
			// requested here.
			_Start_Stop = boStart_Stop;

			if (boStart_Stop)
			{
				SetParamRetom();
				proc.ThreadSleep(2000d, 50, false);
				onStart(null, null);
			}
		}
	}
}
