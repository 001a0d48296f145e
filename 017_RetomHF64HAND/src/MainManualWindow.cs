/*
 * Lays out the main window for one start mode, passed as a byte. SetVisibility first disables
 * every special-program control and picks a title. Unless debug mode applies, it hides a baseline
 * set of elements, and a first switch shows what the chosen mode needs. A second switch then
 * decides whether spSpecProg or spHand is shown. Modes 100 to 109 also enable one special-program
 * control, give it the shared mediator and driver, and load its last parameters from a fixed file
 * name. The private helpers overwrite overlapping groups of elements, so the order of calls and
 * later single assignments decides the final state.
 */
using System;
using System.Windows;
using System.Windows.Controls;


using common_sp;
using common_proc;
using proc_func_const;

using System.Windows.Controls.Ribbon;
using DrvRetHF64;
using System.Windows.Threading;

using R64_PVZU_E;
using R64_AKA_KEDR_PRM;
using R64_ANKA_AVPA_PRM;
using R64_AKA_KEDR_PRD;
using R64_ANKA_AVPA_PRD;

using R64_UPKC_PRM;
using R64_UPKC_PRD;
using R64_ALVEVEL_P3CK;

using System.IO.Ports;

using RetomHF64_HAND;

using R64_PVZL;
using System.Net.Sockets;

using R64_PVZ_90;

namespace RetomHF64_HAND
{
	public partial class MainManualWindow
	{
		public void SetVisibility( byte iTypeStartProg )
		{
			// These locals alias the special-program fields so that each case can null-check its
			// control. A null control skips only its enabling and loading; the title and tab
			// changes in that case still run.
			R64_PVZU_E.PVZU_E_SPEC_PROG p1 = prog_PVZU_E ;

			R64_PVZ_90.PVZ_90_SPEC_PROG p13 = prog_PVZ_90;

			R64_AKA_KEDR_PRM.AKA_KEDR_PRM_SPEC_PROG p121 = prog_AKA_KEDR_PRM ;

			R64_AKA_KEDR_PRD.AKA_KEDR_PRD_SPEC_PROG p131 = prog_AKA_KEDR_PRD ;

			R64_ANKA_AVPA_PRM.ANKA_AVPA_PRM_SPEC_PROG p141 = prog_ANKA_AVPA_PRM ;

			R64_ANKA_AVPA_PRD.ANKA_AVPA_PRD_SPEC_PROG p151 = prog_ANKA_AVPA_PRD ;

			R64_UPKC_PRM.UPKC_PRM_SPEC_PROG p61 = prog_UPKC_PRM ;

			R64_UPKC_PRD.UPKC_PRD_SPEC_PROG p71 = prog_UPKC_PRD ;

			R64_ALVEVEL_P3CK.ALVEVEL_P3CK_SPEC_PROG p161 = prog_ALVEVEL_P3CK ;

			R64_PVZL.PVZL_SPEC_PROG p171 = prog_PVZL;

			///////////////////////////////////
			prog_PVZU_E.IsEnabled = false;
			// Every call disables all ten special-program controls, debug mode included. At most
			// one of them is enabled again below.
			prog_PVZL.IsEnabled = false;
			prog_PVZ_90.IsEnabled = false;
			prog_AKA_KEDR_PRM.IsEnabled = false;
			prog_AKA_KEDR_PRD.IsEnabled = false;
			prog_ANKA_AVPA_PRM.IsEnabled = false;
			prog_ANKA_AVPA_PRD.IsEnabled = false;
			prog_UPKC_PRM.IsEnabled = false;
			prog_UPKC_PRD.IsEnabled = false;
			prog_ALVEVEL_P3CK.IsEnabled = false;

			// Debug mode needs parameters present, iDebug equal to 1 and a mode below 100. For
			// example, mode 3 with iDebug 1 only sets the debug title and leaves every element as
			// it was. Mode 100 with iDebug 1 still takes the else branch and opens its special
			// program.
			if ( (retdrv._RetomHF64_Parameters_ != null) 
				&& ( (retdrv._RetomHF64_Parameters_ as RetomHF64_Parameters).iDebug == 1 ) 
				&& ( iTypeStartProg < 100)  )
			{ stTitle = "РЕТОМ-ВЧ64 ОТЛАДОЧНЫЙ РЕЖИМ"; }
			else
			{
				//////////// ОБЩИЙ СПИСОК ЗНАЧЕНИЙ 
				if ( iTypeStartProg == 9 )
				{
					// The second switch assigns the same title again for mode 9.
					stTitle = "Виртуальная лаборатория РЕТОМ-FRA";
				}
				else
				{
					stTitle = "Виртуальная лаборатория РЕТОМ-ВЧ64";
				}
				// This baseline hides shared elements before the mode switch. Cases that need
				// these elements show them again.
				ProtocolTab.Visibility = Visibility.Hidden;
				//
				ribGen1_HF.Visibility = Visibility.Visible;
				//
				Check_Gen.Visibility = Check_Tests.Visibility = Visibility.Hidden;
				//
				ribSelectiv.Visibility = Visibility.Hidden;
				External.Visibility = Visibility.Hidden;
				//
				FileSaveButt.Visibility = Visibility.Hidden;
				FileLoadButt.Visibility = Visibility.Hidden;			

				// Only the special-program range 100 to 109 gets the file save and load buttons.
				if ( (iTypeStartProg >= 100) && (iTypeStartProg <= 109) )
				{
					FileSaveButt.Visibility = Visibility.Visible;
					FileLoadButt.Visibility = Visibility.Visible;
				}
			
				////////////////////////	
				switch (iTypeStartProg) 
				{
					// Manual mode. Manual_Visibility shows the generator and multimeter tabs, the
					// multimeter ribbons and Contacts. The later АП_Visibility call, with its
					// default Collapsed, then collapses every automatic-test element. External
					// appears only when Constants.Ret_6432 is set.
					case 1:
					{
						AddTab.Visibility = Visibility.Hidden;
						ribSelectiv.Visibility = Visibility.Visible;
						Manual_Visibility();

						if (Constants.Ret_6432)
						{ External.Visibility = Visibility.Visible; }

						АП_Visibility();
					} break;
					// Modes 2 and 9 start from the automatic-test layout and add the AFC ribbons.
					// ribGen1_HF stays hidden unless both AFC_T flags are true. For example,
					// AFC_T_Enable true with AFC_T_Pribors_Enable false leaves the AFC_T ribbons
					// visible and ribGen1_HF hidden.
					case 2:
					case 9:
					{
							// АП
							Set_Visiblity_For_АП();
							//
							ribAFC_T_N.Visibility = ribAFC_T.Visibility = ribAFC.Visibility = System.Windows.Visibility.Visible;
							GenTab.Visibility = Visibility.Visible;
							//
							ribGen1_HF.Visibility = Visibility.Hidden;

							if ( Constants.AFC_T_Enable )
							{
								if ( Constants.AFC_T_Pribors_Enable )
								{
									// Manual_T_Visibility shows the multimeter ribbons and tabs
									// again, after Set_Visiblity_For_АП collapsed the tabs.
									ribGen1_HF.Visibility = Visibility.Visible;
									{ Manual_T_Visibility(); }
								}					
							}
							else 
							{ ribAFC_T.Visibility = ribAFC_T_N.Visibility = Visibility.Hidden; }	
					} break;

					// Modes 5 and 7 use the automatic-test layout plus a single ribbon each. That
					// ribbon is shown after АП_Visibility collapsed it.
					case 5:
					{
						Set_Visiblity_For_АП();

						ribRZ.Visibility = System.Windows.Visibility.Visible;
					} break;

					case 7:
					{
						Set_Visiblity_For_АП();

						ribAX.Visibility = System.Windows.Visibility.Visible;
					} break;

					// Set_Visiblity_For_АП makes Auto_prov visible, so this case must hide it
					// again afterwards. The multimeter ribbons are hidden here while the tabs and
					// oscilloscope are shown.
					case 3:
					{
							// Непрерывные; 
							Set_Visiblity_For_АП();
							//
							Auto_prov.Visibility = Visibility.Hidden;
							
							GenTab.Visibility = Visibility.Visible;
							//
							ribMultU.Visibility = Visibility.Hidden;
							ribMultU_F.Visibility = Visibility.Hidden;
							ribTimer.Visibility = Visibility.Hidden;
							MultTab.Visibility = Visibility.Visible;
							Oscil.Visibility = Visibility.Visible;

							ribOscil_ADC1_RMS.Visibility = ribOscil_ADC1.Visibility = Visibility.Visible;
					} break;

					// Both ribGen2 ribbons are hidden only in this mode. No other branch in this
					// method changes them.
					case 4:
					{
						Set_Visiblity_For_АП();

						ribGen2_AC.Visibility = Visibility.Hidden;
						ribGen2_DC.Visibility = Visibility.Hidden;
						
						ribPanorama.Visibility = Visibility.Visible;
					} break;

					// Mode 6 swaps Auto_prov for Auto_prov_FP. It has no entry in the second
					// switch, so spSpecProg and spHand keep their previous visibility.
					case 6: 
					{ 
						// ФЧХ
						Set_Visiblity_For_АП();

						Auto_prov.Visibility = Visibility.Hidden;
						Auto_prov_FP.Visibility = Visibility.Visible;
					} break;

					// Every special-program case follows the same steps: enable the control,
					// attach mediator and driver, then load "LAST.*" parameters when Data is not
					// null. Only this case also sets IsTabStop. The title goes to both
					// RibbonWindow.Title and stTitle.
					case 100:
					{ 
						// ПВЗУ-Е
						if (p1 != null)
						{
							p1.IsEnabled = true;
							p1.IsTabStop = true;
							p1.SetMediator(mediator);
							p1.drv = retdrv;
							if (p1.Data != null)
							{
								(p1.Data as R64_PVZU_E.PVZU_E_Param_and_Result).Load("LAST.pvzu_e");
							}
						}
						RibbonWindow.Title = stTitle = "Специальная программа ПВЗУ-Е" ;
						AddTab.Visibility = Visibility.Hidden;
						Contacts.Visibility = GenTab.Visibility = MultTab.Visibility = Visibility.Visible;
						spSpecProg.Visibility = Visibility.Visible;
						ProtocolTab.Visibility = Visibility.Visible;
					} break;

					// Same steps as mode 100, with this program's type and its own "LAST" file
					// name.
					case 101: 
					{ 
						// ПВЗ-90
						if (p13 != null)
						{
							p13.IsEnabled = true;
							p13.SetMediator(mediator);
							p13.drv = retdrv;
							if (p13.Data != null)
							{
								(p13.Data as R64_PVZ_90.PVZ_90_Param_and_Result).Load("LAST.PVZ_90");
							}
						}
						RibbonWindow.Title = stTitle = "Специальная программа ПВЗ-90М" ;
						AddTab.Visibility = Visibility.Hidden;
						Contacts.Visibility = GenTab.Visibility = MultTab.Visibility = Visibility.Visible;
						spSpecProg.Visibility = Visibility.Visible;
						ProtocolTab.Visibility = Visibility.Visible;
					} break;

					// Same steps as mode 100 for the control held in p121.
					case 102:
					{
						// АКА-КЕДР ПРМ
						if (p121 != null)
						{
							p121.IsEnabled = true;
							p121.SetMediator(mediator);
							p121.drv = retdrv;
							if (p121.Data != null)
							{
								(p121.Data as R64_AKA_KEDR_PRM.AKA_KEDR_PRM_Param_and_Result).Load("LAST.AKA_KEDR_PRM");
							}
						}
						RibbonWindow.Title = stTitle = "Специальная программа АКА КЕДР 16/32 ПРМ" ;
						AddTab.Visibility = Visibility.Hidden;
						Contacts.Visibility = GenTab.Visibility = MultTab.Visibility = Visibility.Visible;
						spSpecProg.Visibility = Visibility.Visible;
						ProtocolTab.Visibility = Visibility.Visible;
					} break;

					// Same steps as mode 100 for the control held in p131.
					case 103: 
					{
						// АКА-КЕДР ПРД
						if (p131 != null)
						{
							p131.IsEnabled = true;
							p131.SetMediator(mediator);
							p131.drv = retdrv;
							if (p131.Data != null)
							{
								(p131.Data as R64_AKA_KEDR_PRD.AKA_KEDR_PRD_Param_and_Result).Load("LAST.AKA_KEDR_PRD");
							}
						}
						RibbonWindow.Title = stTitle = "Специальная программа АКА КЕДР 16/32 ПРД" ;
						AddTab.Visibility = Visibility.Hidden;
						Contacts.Visibility = GenTab.Visibility = MultTab.Visibility = Visibility.Visible;
						spSpecProg.Visibility = Visibility.Visible;
						ProtocolTab.Visibility = Visibility.Visible;
					} break;

					// Same steps as mode 100 for the control held in p141.
					case 104: 
					{
						//АНКА_АВПА ПРМ
						if (p141 != null)
						{
							p141.IsEnabled = true;
							p141.SetMediator(mediator);
							p141.drv = retdrv;
							if (p141.Data != null)
							{
								(p141.Data as R64_ANKA_AVPA_PRM.ANKA_AVPA_PRM_Param_and_Result).Load("LAST.ANKA_AVPA_PRM");
							}
						}
						RibbonWindow.Title = stTitle = "Специальная программа АНКА-АВПА ПРМ" ;
						AddTab.Visibility = Visibility.Hidden;
						Contacts.Visibility = GenTab.Visibility = MultTab.Visibility = Visibility.Visible;
						spSpecProg.Visibility = Visibility.Visible;
						ProtocolTab.Visibility = Visibility.Visible;
					} break;

					// Same steps as mode 100 for the control held in p151.
					case 105: 
					{
						//АНКА_АВПА ПРД
						if (p151 != null)
						{
							p151.IsEnabled = true;
							p151.SetMediator(mediator);
							p151.drv = retdrv;
							if (p151.Data != null)
							{
								(p151.Data as R64_ANKA_AVPA_PRD.ANKA_AVPA_PRD_Param_and_Result).Load("LAST.ANKA_AVPA_PRD");
							}
						}
						RibbonWindow.Title = stTitle = "Специальная программа АНКА-АВПА ПРД" ;
						AddTab.Visibility = Visibility.Hidden;
						Contacts.Visibility = GenTab.Visibility = MultTab.Visibility = Visibility.Visible;
						spSpecProg.Visibility = Visibility.Visible;
						ProtocolTab.Visibility = Visibility.Visible;
					} break;

					// Same steps as mode 100 for the control held in p61.
					case 106: 
					{
						//УПКЦ ПРМ
						if (p61 != null)
						{
							p61.IsEnabled = true;
							p61.SetMediator(mediator);
							p61.drv = retdrv;
							if (p61.Data != null)
							{
								(p61.Data as R64_UPKC_PRM.UPKC_PRM_Param_and_Result).Load("LAST.UPKC_PRM");
							}
						}
						RibbonWindow.Title = stTitle = "Специальная программа УПКЦ ПРМ" ;
						AddTab.Visibility = Visibility.Hidden;
						Contacts.Visibility = GenTab.Visibility = MultTab.Visibility = Visibility.Visible;
						spSpecProg.Visibility = Visibility.Visible;
						ProtocolTab.Visibility = Visibility.Visible;
					} break;
					// Same steps as mode 100 for the control held in p71.
					case 107: 
					{
						//УПКЦ ПРД
						if (p71 != null)
						{
							p71.IsEnabled = true;
							p71.SetMediator(mediator);
							p71.drv = retdrv;
							if (p71.Data != null)
							{
								(p71.Data as R64_UPKC_PRD.UPKC_PRD_Param_and_Result).Load("LAST.UPKC_PRD");
							}
						}
						RibbonWindow.Title = stTitle = "Специальная программа УПКЦ ПРД" ;
						AddTab.Visibility = Visibility.Hidden;
						Contacts.Visibility = GenTab.Visibility = MultTab.Visibility = Visibility.Visible;
						spSpecProg.Visibility = Visibility.Visible;
						ProtocolTab.Visibility = Visibility.Visible;
					} break;
					// Same steps as mode 100 for the control held in p161.
					case 109: 
					{
						// АВАНТ-Р3СК
						if (p161 != null)
						{
							p161.IsEnabled = true;
							p161.SetMediator(mediator);
							p161.drv = retdrv;
							if (p161.Data != null)
							{
								(p161.Data as R64_ALVEVEL_P3CK.ALVEVEL_P3CK_Param_and_Result).Load("LAST.ALVEVEL_P3CK");
							}
						}
						RibbonWindow.Title = stTitle = "Специальная программа АВАНТ Р3СК" ;
						AddTab.Visibility = Visibility.Hidden;
						Contacts.Visibility = GenTab.Visibility = MultTab.Visibility = Visibility.Visible;
						spSpecProg.Visibility = Visibility.Visible;
						ProtocolTab.Visibility = Visibility.Visible;
					} break;


					// Case 108 is listed after 109. C# switch matching does not depend on the
					// order of cases.
					case 108: 
					{ 
						// ПВЗЛ
						if (p171 != null)
						{
							p171.IsEnabled = true;
							p171.SetMediator(mediator);
							p171.drv = retdrv;
							if (p171.Data != null)
							{
								(p171.Data as R64_PVZL.PVZL_Param_and_Result).Load("LAST.PVZL");
							}
						}
						RibbonWindow.Title = stTitle = "Специальная программа ПВЗЛ" ;
						AddTab.Visibility = Visibility.Hidden;
						Contacts.Visibility = GenTab.Visibility = MultTab.Visibility = Visibility.Visible;
						spSpecProg.Visibility = Visibility.Visible;
						ProtocolTab.Visibility = Visibility.Visible;
					} break;

					// Mode 8 changes nothing in either switch, so only the baseline hiding
					// applies.
					case 8:
					{ 
						// Все виды Данных. ВЧАЧХ
						break;
					}
				}

				// по итогам инициализации приборов условия могли измениться
				switch ( iTypeStartProg )
				{
					// The second switch runs after the cases above have done their setup, and only
					// here are spSpecProg and spHand chosen.
					case 9:
					{
						stTitle = "Виртуальная лаборатория РЕТОМ-FRA" ; 
						spSpecProg.Visibility = Visibility.Hidden;
						spHand.Visibility = Visibility.Visible;
					} break;

					// Modes 6 and 8 are absent from this list, so their panels stay as they were.
					case 1:
					case 2:
					case 3:
					case 4:
					case 5:
					case 7:
					{
						stTitle = "Виртуальная лаборатория РЕТОМ-ВЧ64" ; 
						spSpecProg.Visibility = Visibility.Hidden;
						spHand.Visibility = Visibility.Visible;
					} break;

					// For any special-program mode, all ten controls are passed to
					// proc.UpdateVisibleDataFrameworkElement, not only the one enabled above. The
					// special-program panel then replaces the manual one.
					case 108:
					case 101:
					case 105:
					case 102:
					case 106:

					case 104:
					case 107:
					case 109:
					case 103:
					case 100:
					{ 
						// ПВЗУ-Е
						proc.UpdateVisibleDataFrameworkElement(prog_PVZU_E);
						proc.UpdateVisibleDataFrameworkElement(prog_PVZ_90);

						proc.UpdateVisibleDataFrameworkElement(prog_AKA_KEDR_PRM);
						proc.UpdateVisibleDataFrameworkElement(prog_AKA_KEDR_PRD);
						proc.UpdateVisibleDataFrameworkElement(prog_ANKA_AVPA_PRM);
						proc.UpdateVisibleDataFrameworkElement(prog_ANKA_AVPA_PRD);
						proc.UpdateVisibleDataFrameworkElement(prog_UPKC_PRM);
						proc.UpdateVisibleDataFrameworkElement(prog_UPKC_PRD);
						proc.UpdateVisibleDataFrameworkElement(prog_ALVEVEL_P3CK);
						proc.UpdateVisibleDataFrameworkElement(prog_PVZL);

						spSpecProg.Visibility = Visibility.Visible;
						spHand.Visibility = Visibility.Hidden;
					} break;
				}
			}
		}

		/// <summary>
		/// Its net effect is that the generator and multimeter tabs and Contacts are collapsed and
		/// the automatic elements are collapsed. AddTab and Auto_prov are then shown, and
		/// Manual_Visibility leaves the three multimeter ribbons visible.
		/// </summary>
		private void Set_Visiblity_For_АП()
		{
			Manual_Visibility(Visibility.Collapsed);

			АП_Visibility();

			AddTab.Visibility = Visibility.Visible;
			Auto_prov.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Applies one visibility to every automatic-test element. When Constants.AFC_T_Enable is
		/// false, the AFC_T ribbons are forced to Hidden whatever the argument. The shown callers
		/// pass no argument, so they get Collapsed.
		/// </summary>
		private void АП_Visibility(Visibility visible = Visibility.Collapsed)
		{
			ribOscil_ADC1_RMS.Visibility = ribOscil_ADC2.Visibility = visible;

			ribOscil_ADC1.Visibility = visible;
			Oscil.Visibility = visible;
			ribAX.Visibility = visible;
			//
			Auto_prov_FP.Visibility = visible;
			//
			ribAFC.Visibility = visible;
			ribRZ.Visibility = visible;
			ribAFC_T_N.Visibility = ribAFC_T.Visibility = visible;
			if ( !Constants.AFC_T_Enable )
			{ ribAFC_T.Visibility = ribAFC_T_N.Visibility = Visibility.Hidden; }

			//
			ribPanorama.Visibility = visible;
			//
			Auto_prov.Visibility = visible;
		}

		/// <summary>
		/// The argument applies only to the tabs and Contacts. ribMultU, ribMultU_F and ribTimer
		/// become Visible even when Collapsed is passed.
		/// </summary>
		private void Manual_Visibility(Visibility visible = Visibility.Visible)
		{
			//РУЧН
			ribMultU.Visibility = Visibility.Visible;
			ribMultU_F.Visibility = Visibility.Visible;
			ribTimer.Visibility = Visibility.Visible;
			//
			MultTab.Visibility = GenTab.Visibility = visible;
			Contacts.Visibility = visible;			
		}

		/// <summary>
		/// This is a smaller form of Manual_Visibility: it leaves out ribTimer and Contacts and
		/// sets the tabs from the argument.
		/// </summary>
		private void Manual_T_Visibility(Visibility visible = Visibility.Visible)
		{
			ribMultU.Visibility = Visibility.Visible;
			ribMultU_F.Visibility = Visibility.Visible;
			MultTab.Visibility = GenTab.Visibility = visible;
		}

		/// <summary>
		/// Its signature fits an AsyncCallback. It writes a console line and sets the static done
		/// flag, which other code can read.
		/// </summary>
		private static void OnRecieve(IAsyncResult asycnResult)
		{
			Console.WriteLine("Got something");
			done = true;
		}
	}
}
