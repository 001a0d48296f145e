/*
 * Window for a check that only pushes the Retom parameters. OK sends them once more via
 * SetParamRetom(null) and closes with a true result. The start button sends them, pauses and then
 * resets itself to stopped. Mediator messages are handed to the base class and ignored while the
 * window is hidden, and there is no worker thread here to stop.
 */
using proc_func_const;
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace R64_UPKC_PRM
{
	public partial class check_03 : CheckMain
	{
		#region Оконные переменные класса
		#region Кнопки
		private bool _Start_Stop;  //  переменная, что идет работа конвертера, управляет кнопкой СТАРТ - СТОП
		private volatile bool boStart_Stop;
		#endregion Кнопки
		#endregion Оконные переменные класса
		public check_03()
		{
			_Param = new string[300];
			InitializeComponent();
			sbRetomHFConnect = spButton;
		}

		public check_03(proc_func_const.GroupMediator Mediator)
			: this()
		{

			// Called after this() has built the controls. The mediator is attached here, and both
			// start flags are cleared; the Start_Stop setter redraws btnStartStop.
			SetMediator(Mediator);
			InitializeComponent();
			sbRetomHFConnect = spButton;
			Start_Stop = boStart_Stop = false;
		}
		/// <summary>
		/// Обработчик нажатия кнопки "OK"
		/// </summary>
		public override void onOk(object sender, RoutedEventArgs e)
		{
			SetParamRetom(null);
			DialogResult = Result = true;
			Close();
		}

		public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
		{
			base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
			// Nothing happens for an invisible window beyond the base handling.
			if (!IsVisible) return;
			TypeCode p1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
			TypeCode p2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
			TypeCode p3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());
			if (oParam1 != null)
				switch (Type.GetTypeCode(oParam1.GetType()))
				{
					case TypeCode.Int64:
						long lo1 = (long)oParam1; break;
					case TypeCode.Double: double bo1 = (double)oParam1; break;
					case TypeCode.Boolean: break;
				}
		}
		#region Overrides of CheckMain
		public override void RequestStopAllThread()
		{
		}
		#endregion Overrides of CheckMain

		#region Оконные функции класса

		#region btnStartStop
		/// <summary>
		/// переменная, что идет работа конвертера, управляет кнопкой СТАРТ - СТОП
		/// </summary>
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
		/// <summary>
		/// Toggles the start state and locks OK and Cancel while it is set. A start sends the
		/// parameters, waits with proc.ThreadSleep(2000, 50) and then re-enters this handler, which
		/// toggles back to stopped and unlocks the buttons. As a result, the window never stays in
		/// the started state after the click returns.
		/// </summary>
		private void onStart(object sender, RoutedEventArgs e)
		{
			boStart_Stop = !boStart_Stop;
			btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
			// Sets the property, so the toggle is refreshed here.
			Start_Stop = boStart_Stop;
			if (boStart_Stop)
			{
				SetParamRetom(null);
				proc.ThreadSleep(2000, 50);
				onStart(null, null);
			}
		}
		#endregion btnStartStop
		#endregion Оконные функции класса
	}
}
