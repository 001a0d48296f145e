/*
 * A CheckMain dialog that records, in the matching ListParamProverka entry of Data, the RI value
 * from a CDrvRetom driver, NumberRetomProv and the current time. Unlike the sibling dialogs,
 * neither onOk nor onStart calls SetParamRetom here. onStart only toggles the volatile flag,
 * pauses through proc.ThreadSleep and toggles it back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


using common_sp;
using proc_func_const;
using DrvRetHF64;


#pragma warning disable 1591

namespace R64_PVZ_90
{
	/// <summary>
	/// Логика взаимодействия для check.xaml
	/// </summary>
	public partial class check_XXX : CheckMain
	{
		bool _Start_Stop;
		public check_XXX()
		{
			_Param = new string[300];
			InitializeComponent(); 
			sbRetomHFConnect = spButton;
		}

		public check_XXX(proc_func_const.GroupMediator Mediator)
			: this()
		{
			SetMediator(Mediator);

			InitializeComponent();
			sbRetomHFConnect = spButton;

			// The setter refreshes btnStartStop, so the dialog opens showing the stopped state.
			Start_Stop = boStart_Stop = false;  // значение состояния кнопки
		}

		public override void onOk(object sender, RoutedEventArgs e)
		{
			// No parameters are written before the result flags are set and the window closes.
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

		public override void SetParamRetom(object drv1 = null)
		{
			if (Data == null)
				return;

			// вставка данных программы, если таковые опрашиваються драйвером, а не контролом на экране
			ListParamProverka lpp = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
			if (lpp == null || drv == null)
				return;

			// The cast throws InvalidCastException if drv holds a driver of another type.
			CDrvRetom cdrvRetom = (CDrvRetom)drv;
			// The null-conditional access stores null when _RetomHF64_Parameters_ is null.
			lpp.RI_LasrStartProv = cdrvRetom._RetomHF64_Parameters_?.RI;

			// GetDataTimeNumber is called before NumberRetomProv is copied, so the entry receives
			// the value that call prepares.
			GetDataTimeNumber();
			lpp.NumberRetomProv = NumberRetomProv;
			// This is local time, taken at the moment of the call.
			lpp.DateTimeProv = DateTime.Now;
		}

		volatile bool boStart_Stop = false;  // значение состояния кнопки
		void onStart(object sender, RoutedEventArgs e)
		{
			boStart_Stop = !boStart_Stop;
			btnCancel.IsEnabled = btnOk.IsEnabled =
				 !boStart_Stop;

			_Start_Stop = boStart_Stop;

			if (boStart_Stop)
			{
				proc.ThreadSleep(2000d, 50, false);
				// Starting from false, the click sets the flag true, pauses, and then this call
				// sets it false and re-enables Ok and Cancel.
				onStart(null, null);
			}
		}
	}
}
