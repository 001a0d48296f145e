/*
 * Drives the frequency-response window's controls, plot export and band settings around a few
 * shared fields. Choosing a measuring input stores its index in iCheckPribor, which
 * SetTextForPredel uses to show, hide, enable and caption the range buttons and the related
 * panels. The display unit in iTypeView2 feeds onChangeTextPredel, which relabels the range
 * buttons, and onTypeView2, which converts dU through dUo and rebinds tbU. The table, Word and
 * Excel exports each save a XAML snapshot of the plot to a temp file and hand it with the model to
 * a wTableGraph dialog. Selecting an active series, or moving the Fц marker, re-runs OnAnnotation
 * and OnMoveLine before the plot is redrawn.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

// OxyPlot
using OxyPlot;
using RetomHF64_HAND.Oscill.АЧХ;

namespace RetomHF64_HAND
{
    public partial class AFC : DrvRetHF64.WindowPribor
    {
        #region методы

        /// <summary>
        /// Queries the driver for which optional ranges exist, then sets visibility, enabled state
        /// and captions of the range buttons for input iPribor. It finishes by relabelling for the
        /// current unit, syncing the dB/V checkbox, and showing or hiding spCк, spRizm and the
        /// range panel.
        /// </summary>
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            // The flags start false, so with no driver or no parameters object the optional middle
            // range and the switchable HF range stay hidden.
            bool ChecADC1_3Predel = false;
            bool ChecADC2_3Predel_Uнч = false;
            bool ChecADC2_2Predel_Uвч = false;
            proc_func_const.RetomInformation RI;
            DrvRetHF64.RetomHF64_Parameters RP;
            if (drv != null)
            {
                // Both accessors need drv to be a CDrvRetom; any other driver type makes these
                // casts throw InvalidCastException.
                RI = ((DrvRetHF64.CDrvRetom)drv).GetRI();
                RP = (DrvRetHF64.RetomHF64_Parameters)((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;
                if (RP != null)
                {
                    ChecADC1_3Predel = RP.ChecADC1_3Predel(RI);
                    ChecADC2_3Predel_Uнч = RP.ChecADC2_3Predel_Uнч(RI);
                    ChecADC2_2Predel_Uвч = RP.ChecADC2_2Predel_Uвч(RI);
                }
            }

            // Inputs 0 and 4 get a middle range only when their flag is set, input 2 gets only Lo
            // and Hi, and input 1 hides every range button. Input 3 shows Lo and Hi only with
            // ChecADC2_2Predel_Uвч. Any other value leaves the controls as they were.
            switch (iPribor)
            {
                case 0: // U
                    AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
                    if (ChecADC2_3Predel_Uнч)
                    {
                        this.MidPredel.IsEnabled = true;
                        this.MidPredel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.MidPredel.IsEnabled = false;
                        this.MidPredel.Visibility = Visibility.Hidden;
                    }
                    // onChangeTextPredel rewrites these captions for the selected unit at the end
                    // of this method, so they only survive if one of the buttons is null there.
                    LoPredel.Content = "  3 В  ";
                    MidPredel.Content = " 30 В ";
                    HiPredel.Content = " 300 В ";
                    break;
                case 2: // I Нч
                    AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    this.MidPredel.IsEnabled = false;
                    this.MidPredel.Visibility = Visibility.Hidden;
                    AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;
                case 1: // I ВЧ
                    AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    // MidPredel is hidden here too, and because the range panel copies LoPredel's
                    // visibility at the end, the whole panel disappears for this input.
                    AutoPredel.Visibility = LoPredel.Visibility = MidPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Hidden;
                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;
                case 4: // U Мкб
                    AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
                    if (ChecADC1_3Predel)
                    {
                        this.MidPredel.IsEnabled = true;
                        this.MidPredel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.MidPredel.IsEnabled = false;
                        this.MidPredel.Visibility = Visibility.Hidden;
                    }
                    LoPredel.Content = "  1 В  ";
                    MidPredel.Content = " 10 В ";
                    HiPredel.Content = " 100 В ";
                    break;
                case 3: // U Вч
                    this.MidPredel.IsEnabled = false;
                    this.MidPredel.Visibility = Visibility.Hidden;
                    // This flag alone decides whether input 3 has user-selectable ranges, and
                    // whether the top range reads 15 В or 10 В.
                    if (ChecADC2_2Predel_Uвч)
                    {
                        AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                        AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
                        LoPredel.Content = "  1 В  ";
                        MidPredel.Content = " 10 В ";
                        HiPredel.Content = " 15 В ";
                    }
                    else
                    {
                        AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                        AutoPredel.Visibility = LoPredel.Visibility = MidPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Hidden;
                        LoPredel.Content = "  1 В  ";
                        MidPredel.Content = " 10 В ";
                        HiPredel.Content = " 10 В ";
                    }
                    break;
                default:
                    break;
            }
            // Replaces the volt captions with ones matching iTypeView2, using the flags queried
            // from the driver again.
            onChangeTextPredel(iPribor);
            // When boLoad is false, CheckPredel is skipped and iPredelU is reset to 2.
            if (boLoad)
                CheckPredel();
            else
                iPredelU = 2;
            String sOut = String.Format("0.00 {0}", "В");
            // This switch reads iCheckPribor rather than the parameter; both callers shown pass
            // iCheckPribor, so the two match. Inputs 1 and 2 force cbGraph_dB_V to true and lock
            // the checkbox.
            switch (iCheckPribor)
            {
                case 0:
                case 3:
                case 4:
                    cb_dB_V.IsEnabled = true;
                    break;
                case 1:
                case 2:
                    sOut = String.Format("0.00 {0}", "A");
                    cbGraph_dB_V = true;
                    cb_dB_V.IsEnabled = false;
                    break;
                default:
                    break;
            }

            // spCк is shown only for input 4; values outside 0–4 leave it unchanged.
            switch(iCheckPribor)
            {
                case 4:
                    this.spCк.Visibility = Visibility.Visible;
                    break;
                case 0:
                case 1:
                case 2:
                case 3:
                    this.spCк.Visibility = Visibility.Hidden;
                    break;
                default:
                    break;
            }
            // The checkbox handlers are invoked directly with null sender and args to apply the
            // cbGraph_dB_V state chosen above, so they must not rely on either argument.
            if (cbGraph_dB_V)
                cb_dB_V_Checked(null, null);
            else
                cb_dB_V_Unchecked(null, null);

            // Collapsed, unlike Hidden, also frees spRizm's layout space for every input other
            // than 4.
            if (iPribor == 4)
                    spRizm.Visibility = System.Windows.Visibility.Visible;
            else
                spRizm.Visibility = System.Windows.Visibility.Collapsed;

            // The range panel follows LoPredel, so it is hidden for input 1, and for input 3 when
            // the switchable HF range is unavailable.
            wpAFC_Predel.Visibility = LoPredel.Visibility;
        }

        /// <summary>
        /// Picks the three range captions from the input and the unit index iTypeView2 (0 В, 1 дБм,
        /// 2 дБн). For example, input 0 with iTypeView2 = 1 yields 21, 41 and 61 дБм. Inputs 1 and
        /// 2 keep the default middle caption, which SetTextForPredel hides for them.
        /// </summary>
        private void onChangeTextPredel(int iPribor)
        {
            // If any one button is missing, the whole update is skipped and all three captions
            // stay unchanged.
            if (LoPredel == null) return;
            if (MidPredel == null) return;
            if (HiPredel == null) return;

            // These defaults remain for iPribor values outside 0–4.
            String txMin = "  1 В  ";
            String txMid = " 10 В ";
            String txMax = " 100 В ";

            bool ChecADC2_2Predel_Uвч = false;
            if (drv != null)
            {
                proc_func_const.RetomInformation RI = ((DrvRetHF64.CDrvRetom)drv).GetRI();
                DrvRetHF64.RetomHF64_Parameters RP = (DrvRetHF64.RetomHF64_Parameters)((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;
                if (RP != null)
                {
                    RP.ChecADC1_3Predel(RI);
                    RP.ChecADC2_3Predel_Uнч(RI);
                    ChecADC2_2Predel_Uвч = RP.ChecADC2_2Predel_Uвч(RI);
                }
            }
            switch (iPribor)
            {
                case 0: // U
                    txMin = "  3 В  ";
                    txMid = " 30 В ";
                    txMax = " 300 В ";
                    // An iTypeView2 outside 0–2 keeps the volt captions set just above.
                    switch(iTypeView2)
                    {
                        case 0: // В
                            txMin = "  3 В  ";
                            txMid = " 30 В ";
                            txMax = " 300 В ";
                            break;
                        case 1: // дБм
                            txMin = " 21 дБм ";
                            txMid = " 41 дБм ";
                            txMax = " 61 дБм ";
                            break;
                        case 2: // дБН
                            txMin = " 12 дБн ";
                            txMid = " 32 дБн ";
                            txMax = " 52 дБн ";
                            break;
                        default:
                            break;
                    }
                    break;
                case 2: // I Нч
                    txMin = " 100 мА ";
                    txMax = "  1 А   ";
                    break;
                case 1: // I ВЧ
                    txMin = " 100 мА ";
                    txMax = "  1 А   ";
                    break;
                case 4: // U Мкб
                    txMin = "  1 В  ";
                    txMid = " 10 В ";
                    txMax = " 100 В ";
                    switch (iTypeView2)
                    {
                        case 0: // В
                            txMin = "  1 В  ";
                            txMid = " 10 В ";
                            txMax = " 100 В ";
                            break;
                        case 1: // дБм
                            txMin = " 11 дБм ";
                            txMid = " 31 дБм ";
                            txMax = " 51 дБм ";
                            break;
                        case 2: // дБН
                            txMin = " 2 дБн ";
                            txMid = " 22 дБн ";
                            txMax = " 42 дБн ";
                            break;
                        default:
                            break;
                    }
                    break;
                case 3: // U Вч
                    // The top HF range depends on the driver flag: with it, 15 В, 34 дБм or 25
                    // дБн; without it, 10 В, 31 дБм or 22 дБн. The volt view keeps these values
                    // through the empty case 0.
                    if (ChecADC2_2Predel_Uвч)
                    {
                        txMin = "  1 В  ";
                        txMid = " 10 В ";
                        txMax = " 15 В ";
                    }
                    else
                    {
                        txMin = "  1 В  ";
                        txMid = " 10 В ";
                        txMax = " 10 В ";
                    }
                    switch (iTypeView2)
                    {
                        case 0: // В
                                break;
                        case 1: // дБм
                            txMin = " 11 дБм ";
                            txMid = " 31 дБм ";
                            txMax = ChecADC2_2Predel_Uвч ? " 34 дБм " : " 31 дБм ";
                            break;
                        case 2: // дБН
                            txMin = " 2 дБн ";
                            txMid = " 22 дБн ";
                            txMax = ChecADC2_2Predel_Uвч ? " 25 дБн " : " 22 дБн ";
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
            if (LoPredel != null) LoPredel.Content = txMin;
            if (MidPredel != null) MidPredel.Content = txMid;
            if (HiPredel != null) HiPredel.Content = txMax;
        }
        /// <summary>
        /// Maps the checked radio button to an input index: U_LF → 0, I_LF → 1, I_HF → 2, U_HF → 3,
        /// and none of those → 4. It stores the index in iCheckPribor and reapplies the range
        /// layout.
        /// </summary>
        private void onIzmeritel(object sender, RoutedEventArgs e)
        {
            byte iPribor = 4;
            if (winAFC.rb_in_U_LF.IsChecked == true)
                iPribor = 0;
            else if (winAFC.rb_in_I_LF.IsChecked == true)
                iPribor = 1;
            else if (winAFC.rb_in_I_HF.IsChecked == true)
                iPribor = 2;
            else if (winAFC.rb_in_U_HF.IsChecked == true)
                iPribor = 3;
            else
                iPribor = 4;
            iCheckPribor = iPribor;
            // The comparison is with false, so an indeterminate (null) rb_in_izm1 does not clear
            // boMKB.
            if (rb_in_izm1.IsChecked == false)
                boMKB = false;
            SetTextForPredel(iPredelU, iCheckPribor);
        }

        /// <summary>
        /// Does the reverse of onIzmeritel: checks the radio button that matches iCheckPribor and
        /// reapplies the range layout.
        /// </summary>
        private void onSetIzmeritel()
        {
            // Clearing all five first means an iCheckPribor outside 0–4 leaves no input button
            // checked.
            winAFC.rb_in_U_LF.IsChecked = winAFC.rb_in_U_HF.IsChecked = winAFC.rb_in_I_LF.IsChecked = winAFC.rb_in_I_HF.IsChecked= winAFC.rb_in_izm1.IsChecked = false;
            switch (iCheckPribor)
            {
                case 3:
                    winAFC.rb_in_U_HF.IsChecked = true;
                    break;
                case 4:
                    winAFC.rb_in_izm1.IsChecked = true;
                    break;
                case 0:
                    winAFC.rb_in_U_LF.IsChecked = true;
                    break;
                case 1:
                    winAFC.rb_in_I_LF.IsChecked = true;
                    break;
                case 2:
                    winAFC.rb_in_I_HF.IsChecked = true;
                    break;
                default:
                    break;
            }
            SetTextForPredel(iPredelU, iCheckPribor);
        }

        private void onGenerator(object sender, RoutedEventArgs e)
        {
        }

        // сохранить график в png
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            // A null path from the save dialog means no file was chosen, so nothing is written and
            // no folder is opened.
            String fullpath = proc_func_const.proc.GetFilename(9, ".png files|*.png", "png", true);
            if (fullpath != null)
            {
                oxypGraphAFC.SaveBitmap(fullpath);
                proc_func_const.proc.OpenContainingFolder(fullpath);
            }
        }

        // сохранить график в png
        private void SaveGraphToFilePicture(string path)
        {
            if (path != null)
                oxypGraphAFC.SaveBitmap(path);
        }

        private void oxypGraphAFC_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }

        // просмотр таблицы
        private void onViewTable(object sender, RoutedEventArgs e)
        {
            // The table needs the model and its series list; without them the handler returns
            // silently.
            if ((mm == null) || (mm.ModelAFC_New == null)) return;
            if (mm.ModelAFC_New.Series == null) return;
            // Adds up the point counts of all series; each series is cast to LineSeries, so the
            // model is expected to hold only line series. A total of zero shows a timed notice and
            // returns.
            if ((from t in mm.ModelAFC_New.Series select (LineSeries)t into LS select (from s in LS.Points select s).Count()).Sum() == 0)
            {
                proc_func_const.MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000u, false);
                return;
            }

            // The plot is snapshotted as XAML into a temp file for the dialog. A failed save is
            // swallowed, so the table dialog still opens.
            String fNameXaml = proc_func_const.proc.CheckCreateTmpFile("rethf64.tmp", 0, 1);
            try
            {
                oxypGraphAFC.SaveXaml(fNameXaml);
            }
            catch (Exception)
            {
            }

            // The dialog receives the plot's rendered size, the snapshot path, the proving date
            // and the device number before the model is bound.
            common_proc.wTableGraph dialog = new common_proc.wTableGraph();
            dialog.GraphHeight = oxypGraphAFC.ActualHeight;
            dialog.GraphWidth = oxypGraphAFC.ActualWidth;
            dialog.TypeDG = 1;
            dialog.PathXamlGraphFile = fNameXaml;
            dialog.DateTimeProv = DateTimeProv;
            dialog.NumberRetomProv = NumberRetomProv;

            dialog.BindData(mm.ModelAFC_New, "0.000 NO");

            // ShowDialog blocks this handler until the table window closes.
            dialog.ShowDialog();
        }

        // просмотр печать графика
        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
            OxyPlot.Wpf.XpsExporter.Print(mm.ModelAFC_New);
        }

        /// <summary>
        /// Runs when the tab is selected. It first recomputes dUo from dU for the current unit,
        /// then switches the visible controls, the measured-value label and the unit suffix between
        /// voltage inputs (0, 3, 4) and current inputs (1, 2).
        /// </summary>
        private void ti_AFC_IsSelected(object sender)
        {
            switch (iTypeView2)
            {
                case 0: // В
                    dUo = dU;
                    break;
                case 1: // дБм
                    // Both dB views go through ConvertVTodB, with a different mode argument for
                    // дБм and дБН.
                    dUo = proc_func_const.proc.ConvertVTodB(dU, 104);
                    break;
                case 2: // дБН
                    dUo = proc_func_const.proc.ConvertVTodB(dU, 103);
                    break;
                default: break;
            }

            String stOut = String.Format("0.00 {0}", "В");

            switch (iCheckPribor)
            {
                case 0: // U
                case 3: // U Вч
                case 4: // U Мкб
                    cb_dB_V.Visibility = System.Windows.Visibility.Visible;
                    spOtobrag.Visibility = cbGraph_dB_V ? Visibility.Visible : Visibility.Hidden;
                    tbdAtekBm0.Visibility = tbdAtekBn.Visibility = System.Windows.Visibility.Visible;

                    label5.Content = "Uизм";
                    stOut = String.Format("0.00 {0}", "В");
                    break;

                case 1: // I Нч
                case 2: // I ВЧ
                    cb_dB_V.Visibility = spOtobrag.Visibility = System.Windows.Visibility.Hidden;
                    tbdAtekBm0.Visibility = tbdAtekBn.Visibility = System.Windows.Visibility.Hidden;
                    // Current inputs cannot use dB views, so the graph flag is forced on and every
                    // view-unit index is reset to 0.
                    cbGraph_dB_V = true;

                    label5.Content = "Iизм";

                    cbTypeView.SelectedIndex = 0;
                    iTypeView = iTypeViewNextStep = iTypeViewStep = 0; // В

                    stOut = String.Format("0.00 {0}", "A");
                    break;

                default:
                    break;
            }

            // tbAtek is rebound with the unit format only once the model has at least one axis.
            if ((mm != null) && (mm.ModelAFC_New != null) && (mm.ModelAFC_New.Axes.Count > 0))
            {
                if (tbAtek != null)
                {
                    SetBindConvTB(tbAtek, stOut);
                }
            }
        }

        /// <summary>
        /// SelectionChanged is a bubbling routed event, so it also arrives from selectors inside
        /// the tabs. The check acts only while ti_AFC is the selected tab.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((ti_AFC != null) && (ti_AFC.IsSelected)) ti_AFC_IsSelected(sender);
        }

        private void TabControl_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Binds series i to MainTc.Tables[i].Measures by position. Series beyond the table count
        /// keep their current source, and mm must be set whenever tables exist, because it is not
        /// null-checked here.
        /// </summary>
        private void winAFC_Loaded(object sender, RoutedEventArgs e)
        {
            if ((MainTc != null) && (MainTc.Tables != null) && (MainTc.Tables.Count > 0))
            {
                for (int i = 0; i < mm.ModelAFC_New.Series.Count; i++)
                {
                    Series s = mm.ModelAFC_New.Series[i];
                    if (MainTc.Tables.Count > i)
                    {
                        LineSeries LS = (LineSeries)s;
                        LS.ItemsSource = MainTc.Tables[i].Measures;
                    }
                }
            }
            boMKB = false;
        }

        /// <summary>
        /// Opens the refinement dialog with both frequency limits pinned to the current dF1…dF2
        /// span; for example, dF1 = 1000 and dF2 = 5000 bound both edges to [1000, 5000].
        /// </summary>
        private void OnУточнение(object sender, RoutedEventArgs e)
        {
            UpdateAFC dialog = new UpdateAFC();
            dialog.dF1max = dialog.dF2max = dF2;
            dialog.dF1min = dialog.dF2min = dF1;
            dialog.dF = dF;
            dialog.dF1 = dF1;
            dialog.dF2 = dF2;
            dialog.ShowDialog();
            // On acceptance, the refined values go into the underscore fields rather than dF, dF1
            // and dF2, and a new shot is taken through AutoShot.
            if (dialog.Result)
            {
                dF_ = dialog.dF;
                dF1_ = dialog.dF1;
                dF2_ = dialog.dF2;
                AutoShot(null, null);
            }
            // The dialog's threads are stopped and Cancel is cleared before Close, whichever way
            // the dialog ended.
            dialog.RequestStopAllThread();
            dialog.Cancel = false;
            dialog.Close();
        }

        /// <summary>
        /// Switches between edge mode (0, dF1 and dF2) and centre/width mode (1, dFц and dFш),
        /// converting the values only when the mode actually changes.
        /// </summary>
        private void onSetupАЧХ(object sender, RoutedEventArgs e)
        {
            byte iOld = iSetUpАЧХ;
            // If neither radio button is checked, the mode falls back to 0.
            iSetUpАЧХ = 0;
            if (rb_обычное.IsChecked == true)
                iSetUpАЧХ = 0;
            else if (rb_в_окрестности.IsChecked == true)
                iSetUpАЧХ = 1;

            if (iOld != iSetUpАЧХ)
            {
                if (iOld == 0)
                {
                    // Example: dF1 = 1000 and dF2 = 5000 give dFц = 3000 and dFш = 4000. Abs keeps
                    // the width positive if the edges are reversed.
                    dFц = (dF1 + dF2) / 2;
                    dFш = Math.Abs(dF1 - dF2);
                }
                else
                {
                    // The reverse conversion: dFц = 3000 and dFш = 4000 give back 1000 and 5000,
                    // so a round trip with ordered edges restores them.
                    dF1 = dFц - dFш / 2;
                    dF2 = dFц + dFш / 2;
                }
            }
        }

        private void cbMKB_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void cbMKB_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// While the box has focus, keystrokes do not move the marker; the change is applied on
        /// focus loss instead. Text set programmatically, or by a sender that is not a
        /// TextBoxDigital, is applied at once.
        /// </summary>
        private void onChangeFц(object sender, TextChangedEventArgs e)
        {
            common_proc.Controls.TextBoxDigital tb = sender as common_proc.Controls.TextBoxDigital;
            if (tb != null)
            {
                if (tb.IsFocused) return;
            }
            onLostFocusFц(sender, e);
        }

        /// <summary>
        /// Moves the fifth annotation to dFц1, which needs at least five annotations with that one
        /// being a LineAnnotation. It relabels the marker using the second axis title as the unit,
        /// so with a title T the label reads like "1234.50 T". It then recomputes the annotations
        /// and lines and redraws without updating data.
        /// </summary>
        private void onLostFocusFц(object sender, RoutedEventArgs e)
        {
            if (mm != null && (mm.ModelAFC_New != null))
            {
                if ((mm.ModelAFC_New.Annotations != null) && (mm.ModelAFC_New.Annotations.Count > 4))
                {
                    (mm.ModelAFC_New.Annotations[4] as LineAnnotation).X = dFц1;
                    if ((mm.ModelAFC_New.Axes.Count > 1))
                        mm.ModelAFC_New.Annotations[4].Text = String.Format("{0}", (mm.ModelAFC_New.Annotations[4] as LineAnnotation).X.ToString(String.Format("0.00 {0}", mm.ModelAFC_New.Axes[1].Title)));
                    OnAnnotation(null, null);
                    OnMoveLine(null, null);
                    oxypGraphAFC.RefreshPlot(false);
                }
            }
        }

        /// <summary>
        /// Образец: ==> SetBindConvTB(tbFцFrom, tbFц);
        /// </summary>
        private void SetBindConvTB(TextBox tbTo, TextBox tbFrom)
        {
            if ((tbTo == null) || (tbFrom == null)) return;
            // The new binding keeps tbTo's path, element name, mode, trigger and fallback but
            // takes the converter and its parameter from tbFrom, so the same source is shown in
            // tbFrom's unit. If either box has no Text binding, nothing changes.
            Binding objBinds = BindingOperations.GetBinding(tbTo, TextBox.TextProperty);
            Binding objBindToClone = BindingOperations.GetBinding(tbFrom, TextBox.TextProperty);
            if ((objBindToClone == null) || (objBinds == null)) return;
            // A binding that is already in use cannot be modified in WPF, so a fresh one is built.
            // Only ElementName is carried over as the source; a Source or RelativeSource on the
            // old binding is not copied.
            Binding objCurrentBind = new Binding()
            {
                Path = objBinds.Path,
                Converter = objBindToClone.Converter,
                ConverterParameter = objBindToClone.ConverterParameter,
                ElementName = objBinds.ElementName,
                Mode = objBinds.Mode,
                UpdateSourceTrigger = objBinds.UpdateSourceTrigger,
                FallbackValue = objBinds.FallbackValue
            };
            BindingOperations.SetBinding(tbTo, TextBox.TextProperty, objCurrentBind);
        }

        /// <summary>
        /// Converts the entered level when the unit changes. dUo is first derived from dU according
        /// to the previous unit, then dU is re-expressed from dUo in the new unit and tbU is
        /// rebound to the converter of the matching output box. Finally, the range captions are
        /// updated.
        /// </summary>
        private void onTypeView2(object sender, SelectionChangedEventArgs e)
        {
            if (sender != null)
            {
                ComboBox cb = (ComboBox)sender;
                if (cb != null && cb == cbTypeView2)
                {
                    int n = cb.SelectedIndex;

                    dUo = dU;
                    switch (oldiTypeView2)
                    {
                        case 1: // дБм
                            dUo = proc_func_const.proc.ConvertVTodB(dU, 104);
                            break;
                        case 2: // дБН
                            dUo = proc_func_const.proc.ConvertVTodB(dU, 103);
                            break;
                        case 0: // В
                            break;
                        default: break;
                    }

                    // Both fields take the new index, so the next change treats this selection as
                    // the previous unit.
                    oldiTypeView2 = (uint)(iTypeView2 = (uint)n);
                    switch (iTypeView2)
                    {
                        case 0: // В
                            dU = dUo;
                            SetBindConvTB(tbU, tbAout);
                            break;
                        case 1: // дБм
                            SetBindConvTB(tbU, tbdAoutBm0);
                            dU = proc_func_const.proc.ConvertVTodB(dUo, 4, 75, 1, 75);
                            break;
                        case 2: // дБН
                            dU = proc_func_const.proc.ConvertVTodB(dUo, 3, 75, 1, 75);
                            SetBindConvTB(tbU, tbdAoutBn);
                            break;
                        default:
                            SetBindConvTB(tbU, tbAout);
                            break;
                    }

                    onChangeTextPredel(iCheckPribor);
                }
            }
        }

        /// <summary>
        /// Runs the same checks and snapshot as the table view, then makes a band-measurement table
        /// with one row per series before exporting to Word without showing the dialog.
        /// </summary>
        private void toWord(object sender, RoutedEventArgs e)
        {
            if ((mm == null) || (mm.ModelAFC_New == null)) return;
            if (mm.ModelAFC_New.Series == null) return;
            if ((from t in mm.ModelAFC_New.Series select (LineSeries)t into LS select (from s in LS.Points select s).Count()).Sum() == 0)
            {
                proc_func_const.MessageBoxEx.Show("Нет данных экспорта в Word", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000u, false);
                return;
            }

            String fNameXaml = proc_func_const.proc.CheckCreateTmpFile("rethf64.tmp", 0, 1);
            try
            {
                oxypGraphAFC.SaveXaml(fNameXaml);
            }
            catch (Exception)
            {
            }

            common_proc.wTableGraph dialog = new common_proc.wTableGraph();
            dialog.GraphHeight = oxypGraphAFC.ActualHeight;
            dialog.GraphWidth = oxypGraphAFC.ActualWidth;
            dialog.TypeDG = 1;
            dialog.PathXamlGraphFile = fNameXaml;
            dialog.DateTimeProv = DateTimeProv;
            dialog.NumberRetomProv = NumberRetomProv;

            // Автоизмерение полосы пропускания
            if ((mm != null) && (mm.ModelAFC_New != null) && (mm.ModelAFC_New.Series != null) && (mm.ModelAFC_New.Series.Count > 0))
            {
                // One row per series holds the band width, left edge, right edge and centre; for
                // example, 3 series give a 3×4 array. Series with no points keep the default
                // zeros.
                dialog.d_args = new double[mm.ModelAFC_New.Series.Count, 4];

                int iActivView = cbActiveView.SelectedIndex;
                try
                {
                    LineSeries Lsrs = (LineSeries)mm.ModelAFC_New.Series[0];
                    for (int j = 0; j < mm.ModelAFC_New.Series.Count; j++)
                    {
                        // Each series is made active in turn, and the dFpolosa fields are read
                        // right after onActiveView has re-run the annotation and line updates for
                        // it.
                        cbActiveView.SelectedIndex = j;
                        onActiveView(cbActiveView, null);
                        if (((LineSeries)mm.ModelAFC_New.Series[j]).Points.Count > 0)
                        {
                            dialog.d_args[j, 0] = dFpolosa;
                            dialog.d_args[j, 1] = dFpolosa_Left;
                            dialog.d_args[j, 2] = dFpolosa_Right;
                            dialog.d_args[j, 3] = dFpolosa_Central;
                        }
                    }
                }
                catch (Exception) { }
                cbActiveView.SelectedIndex = iActivView;
                onActiveView(cbActiveView, null);
            }


            dialog.BindData(mm.ModelAFC_New, "0.000 NO");

            dialog.printMenuitem_Click_Word(null,null);
        }

        /// <summary>
        /// Same data check, snapshot and dialog setup as the Word export, but with no band table,
        /// before exporting to Excel.
        /// </summary>
        private void toExcel(object sender, RoutedEventArgs e)
        {
            if ((mm == null) || (mm.ModelAFC_New == null)) return;
            if (mm.ModelAFC_New.Series == null) return;
            if ((from t in mm.ModelAFC_New.Series select (LineSeries)t into LS select (from s in LS.Points select s).Count()).Sum() == 0)
            {
                proc_func_const.MessageBoxEx.Show("Нет данных для экспорта в Excel", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000u, false);
                return;
            }

            String fNameXaml = proc_func_const.proc.CheckCreateTmpFile("rethf64.tmp", 0, 1);
            try
            {
                oxypGraphAFC.SaveXaml(fNameXaml);
            }
            catch (Exception)
            {
            }

            common_proc.wTableGraph dialog = new common_proc.wTableGraph();
            dialog.GraphHeight = oxypGraphAFC.ActualHeight;
            dialog.GraphWidth = oxypGraphAFC.ActualWidth;
            dialog.TypeDG = 1;
            dialog.PathXamlGraphFile = fNameXaml;
            dialog.DateTimeProv = DateTimeProv;
            dialog.NumberRetomProv = NumberRetomProv;

            dialog.BindData(mm.ModelAFC_New, "0.000 NO");

            dialog.printMenuitem_Click_Excel(null, null);
        }

        /// <summary>
        /// Stores the selected series index, updates the active-graph title, recomputes annotations
        /// and lines, and redraws.
        /// </summary>
        private void onActiveView(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            if (cb != null && cb == cbActiveView)
            {
                int n = cb.SelectedIndex;

                // The cast to byte is unchecked, so a SelectedIndex of -1 (no selection) becomes
                // 255.
                iActiveView = (byte)n;
                // Titles count from 1, so index 0 is labelled graph 1.
                SetTitleActiveGraph(iActiveView + 1, "текущий");
                OnAnnotation(null, null);
                OnMoveLine(null, null);
                oxypGraphAFC.RefreshPlot(false);
            }
        }

        private void cbActiveView_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion методы
    }
}
