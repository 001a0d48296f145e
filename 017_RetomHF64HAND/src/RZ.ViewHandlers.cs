/*
 * Code-behind handlers for the window that plots and tabulates the R, Z, X and phase-angle curves
 * of a measurement model held in mm.ModelRZ. On load, every series of that model is bound to the
 * first measurements table. Checkbox handlers then show or hide series and resize the stacked
 * vertical axes. The H1 text box moves a horizontal marker line, and a pair of range check boxes
 * is kept in step with iPredelUвч in both directions. The Excel and Word exports both save the
 * plot to a temporary XAML file, build a grid tab through BindData_RZ_forTable and hand it to a
 * wTableGraph window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

using OxyPlot;

using common_proc;
using common_proc.Controls;
using proc_func_const;

using DrvRetHF64;
using R64_PVZ_90;

namespace RetomHF64_HAND
{
    /// <summary>
    /// Логика взаимодействия для RZ.xaml
    /// </summary>
    public partial class RZ : DrvRetHF64.WindowPribor
    {
        private void cbRZFI_Click(object sender, RoutedEventArgs e)
        {
            // Any checkbox may still be null while the XAML is loading and firing early Click
            // events, so the handler quits until all of them exist.
            if (cbR == null || cbZ == null || cbFi == null) return;
            if (cbR_ == null || cbZ_ == null || cbFi_ == null || cbX_ == null) return;
            if (!cbZ.IsChecked.HasValue) return;
            if (!cbFi.IsChecked.HasValue) return;
            if (!cbR.IsChecked.HasValue) return;

            // Axes[2] and Series[3] are indexed below, so at least three axes and four series are
            // required.
            if (mm.ModelRZ == null || mm.ModelRZ.Axes == null || mm.ModelRZ.Axes.Count <= 2 || mm.ModelRZ.Series.Count <= 3) return;

            // If Z, R and φ are all unchecked, R is forced back on, so this group can never be
            // left with nothing selected.
            if (!cbZ.IsChecked.Value)                                              //Если отключён график кривой
            {
                if (!cbR.IsChecked.Value)                                          //Если отключён график активной составляющей
                {
                    if (!cbFi.IsChecked.Value)                                     //Если отключён график угла сдвига фаз
                    {
                        cbR.IsChecked = true;                                      //Включить график активной составляющей
                    }
                }
            }

            if (cbFi_.IsChecked.Value)                                              //Если включён график угла сдвига фаз
            {
                // StartPosition and EndPosition are fractions of the plot height. With φ shown,
                // axis 2 takes 0 to 0.33 and axis 0 takes 0.33 to 1, so the two curves are stacked
                // rather than overlapping.
                mm.ModelRZ.Axes[2].StartPosition = 0;                               //График угла сдвига фаз занятый первые 30% области графика
                mm.ModelRZ.Axes[2].EndPosition = 0.33;

                mm.ModelRZ.Axes[0].StartPosition = 0.33;                            //Оставшиеся 70% области графика остаются для других графиков 
                mm.ModelRZ.Axes[0].EndPosition = 1;
            }
            else                                                                    //Если отключён график угла сдвига фаз
            {
                mm.ModelRZ.Axes[2].StartPosition = 11110;                           //Освободить область графика углового размера для новых координат перед графиками
                mm.ModelRZ.Axes[2].EndPosition = 11110.001;                         //Твёрдое выставления области графика углового размера за пределами видимости для использования в других координат

                mm.ModelRZ.Axes[0].StartPosition = 0.001;                           //График индуктивной составляющей занятый первые ...% области графика, чтобы не перекрылся верхней прозрачной осью X
                mm.ModelRZ.Axes[0].EndPosition = 1;
            }

            // A null (indeterminate) checkbox state is treated as hidden. Series 2, 0 and 3 follow
            // the Z, R and X boxes respectively, and series 1 is not touched here.
            mm.ModelRZ.Series[2].IsVisible = cbZ_.IsChecked.HasValue ? cbZ_.IsChecked.Value : false;
            mm.ModelRZ.Series[0].IsVisible = cbR_.IsChecked.HasValue ? cbR_.IsChecked.Value : false;
            mm.ModelRZ.Series[3].IsVisible = cbX_.IsChecked.HasValue ? cbX_.IsChecked.Value : false;

            // Redraws after all axis and visibility changes, so the plot updates only once.
            oxypGraphRZ.RefreshPlot(true);
        }

        private void winRZ_Loaded(object sender, RoutedEventArgs e)
        {
            if (MainTc != null && MainTc.Tables != null)
            {
                // Two empty tables are appended. Only Tables[0] feeds the plot here, and
                // BindData_RZ_forTable also reads Tables[0], so this handler must run before any
                // export.
                MainTc.Tables.Add(new MeasuresTable());
                MainTc.Tables.Add(new MeasuresTable());
                if (MainTc.Tables.Count > 0)
                {
                    // The cast requires every series to be a LineSeries; any other series type
                    // would throw here. All series share one item collection, so each one reads
                    // its own field from the same measurement rows.
                    foreach (Series LS in mm.ModelRZ.Series)
                        ((OxyPlot.Series.ItemsSeries)((OxyPlot.Series.LineSeries)LS)).ItemsSource = MainTc.Tables[0].Measures;
                }
            }
        }
        /// <summary>
        /// Builds a read-only grid over Tables[0].Measures with one text column per bound property:
        /// F, Z, R, X and FI. It attaches a context menu whose print and export items call back
        /// into the passed table window, and it returns the grid wrapped in a tab.
        /// </summary>
        public TabItem BindData_RZ_forTable(wTableGraph Table)
        {
            // The same string is stored on the table window and passed as the converter parameter
            // of every column, so the grid and the window format values alike.
            string sconverterparam = Table.ConverterParam = "0.000 NO";
            DoubleToSTRConverter_V mVconvert = new DoubleToSTRConverter_V();
            MenuItem menuitem_AllData = new MenuItem { Header = "Копировать", Command = ApplicationCommands.Copy };
            MenuItem printMenuitem_AllData = new MenuItem { Header = "Просмотр и печать" };
            printMenuitem_AllData.Click += new RoutedEventHandler(Table.printMenuitem_AllData_Click);

            MenuItem exportMenuitem_AllData = new MenuItem { Header = "Экспорт таблицы" };
            MenuItem wordMenuitem_AllData = new MenuItem { Header = "в Word" };
            wordMenuitem_AllData.Click += Table.printMenuitem_Click_Word;
            MenuItem excelMenuitem_AllData = new MenuItem { Header = "в Excel" };
            excelMenuitem_AllData.Click += Table.printMenuitem_Click_Excel;
            exportMenuitem_AllData.Items.Add(wordMenuitem_AllData);
            exportMenuitem_AllData.Items.Add(excelMenuitem_AllData);

            ContextMenu cmAllData = new ContextMenu();
            cmAllData.Items.Add(menuitem_AllData);
            cmAllData.Items.Add(printMenuitem_AllData);
            cmAllData.Items.Add(exportMenuitem_AllData);

            DataGrid MainDataTable = new DataGrid { ItemsSource = MainTc.Tables[0].Measures, IsReadOnly = true, AutoGenerateColumns = false, CanUserResizeRows = false, ContextMenu = cmAllData };
            // The first column is headed with the title of axis 1 when the model has one.
            // Otherwise it gets a single space.
            string strTitle0 = null; if (mm != null && mm.ModelRZ != null && mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1) strTitle0 = mm.ModelRZ.Axes[1].Title; else strTitle0 = " ";
            DataGridTextColumn dgtbc = new DataGridTextColumn { Header = strTitle0, Binding = new Binding("F") { Converter = mVconvert, ConverterParameter = sconverterparam } };
            MainDataTable.Columns.Add(dgtbc);
            dgtbc = new DataGridTextColumn { Binding = new Binding("Z") { Converter = mVconvert, ConverterParameter = sconverterparam }, Header = "Z, Ом" };
            MainDataTable.Columns.Add(dgtbc);
            dgtbc = new DataGridTextColumn { Binding = new Binding("R") { Converter = mVconvert, ConverterParameter = sconverterparam }, Header = "R, Ом" };
            MainDataTable.Columns.Add(dgtbc);
            dgtbc = new DataGridTextColumn { Binding = new Binding("X") { Converter = mVconvert, ConverterParameter = sconverterparam }, Header = "X, Ом" };
            MainDataTable.Columns.Add(dgtbc);
            dgtbc = new DataGridTextColumn { Binding = new Binding("FI") { Converter = mVconvert, ConverterParameter = sconverterparam }, Header = "φ, °" };
            MainDataTable.Columns.Add(dgtbc);
            return new TabItem { Header = "ВЧ Заградитель", Content = MainDataTable };
        }

        private void onChangeH1(object sender, TextChangedEventArgs e)
        {
            TextBoxDigital tbd = sender as TextBoxDigital;
            // While the user is typing, every keystroke is ignored and the line moves on lost
            // focus. Text set from code, when the box is not focused, is applied at once.
            if (tbd != null && tbd.IsFocused) return;

            onLostFocusH1(sender, e);
        }

        private void onLostFocusH1(object sender, RoutedEventArgs e)
        {
            if (mm != null && mm.ModelRZ != null && mm.ModelRZ.Annotations != null && mm.ModelRZ.Annotations.Count > 0)
            {
                ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[0]).Y = dH1;
                // The label is built with a custom numeric format that includes the axis title.
                // For example, dH1 = 12.5 with title "Ом" gives "H1 12.50 Ом".
                mm.ModelRZ.Annotations[0].Text = string.Format("H1 {0}", ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelRZ.Axes[0].Title)));
                // The annotation is updated first, so these handlers and the refresh that follow
                // see the new H1 position.
                OnAnnotation(null, null);
                OnMoveLine(null, null);
                oxypGraphRZ.RefreshPlot(true);
            }
        }

        /// <summary>
        /// Pushes iPredelUвч into the two check boxes: both are cleared, then one is set. For
        /// example, value 1 checks LoPredel1, and 0 or 5 checks HiPredel1 and rewrites the field to
        /// 2.
        /// </summary>
        private void onPredelUвч()
        {
            if (winRZ != null)
            {
                if (winRZ.LoPredel1.IsChecked.HasValue) winRZ.LoPredel1.IsChecked = false;
                if (winRZ.HiPredel1.IsChecked.HasValue) winRZ.HiPredel1.IsChecked = false;

                switch (iPredelUвч)
                {
                    case 1: if (winRZ.LoPredel1.IsChecked.HasValue) winRZ.LoPredel1.IsChecked = true; break;
                    case 2: if (winRZ.HiPredel1.IsChecked.HasValue) winRZ.HiPredel1.IsChecked = true; break;
                    default: winRZ.HiPredel1.IsChecked = true; iPredelUвч = 2; break;
                }
            }
        }
        /// <summary>
        /// Reads the check boxes back into iPredelUвч. LoPredel1 wins if both are checked, and 2 is
        /// the result when neither is.
        /// </summary>
        private void onPredelUвч(object sender, RoutedEventArgs e)
        {
            if (winRZ.LoPredel1.IsChecked.HasValue) { if (winRZ.LoPredel1.IsChecked.Value) { iPredelUвч = 1; return; } }
            if (winRZ.HiPredel1.IsChecked.HasValue) { if (winRZ.HiPredel1.IsChecked.Value) { iPredelUвч = 2; return; } }
            iPredelUвч = 2;
        }

        private void toExcel(object sender, RoutedEventArgs e)
        {
            // Export is refused while the window is hidden or while either run flag is set, so the
            // series are not read while they are being filled.
            if (!this.IsVisible || boStart_Stop || boStartRZ) return;
            if (mm == null || mm.ModelRZ == null) return;
            if (mm.ModelRZ.Series == null) return;
            // Every series is cast to LineSeries and their point counts are summed. The export
            // proceeds if any series has at least one point.
            if ((from LS in (from t in mm.ModelRZ.Series select (LineSeries)t) select LS.Points.Count).Sum() == 0)
            {
                MessageBoxEx.Show("Нет данных для экспорта в Excel", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false); return;
            }

            string sFileRethf = proc.CheckCreateTmpFile("rethf64.tmp", 0, 11);
            // A failed XAML save is swallowed, and the export still runs with whatever the
            // temporary file holds.
            try { oxypGraphRZ.SaveXaml(sFileRethf); }
            catch (Exception) { };

            // The table window receives the plot's current on-screen size and the model, along
            // with the date and device number providers of this window.
            wTableGraph wtbl = new wTableGraph() { GraphHeight = oxypGraphRZ.ActualHeight, GraphWidth = oxypGraphRZ.ActualWidth, TypeDG=11, PathXamlGraphFile = sFileRethf, pm_ = mm.ModelRZ, DateTimeProv = this.DateTimeProv, NumberRetomProv = this.NumberRetomProv };
            TabItem Tabitem = BindData_RZ_forTable(wtbl);
            if (Tabitem != null)
            {
                wtbl.AddTabItem(Tabitem);
                // The Excel export handler is called directly with null arguments, as if its menu
                // item had been clicked.
                wtbl.printMenuitem_Click_Excel(null, null);
            }
        }

        private void toWord(object sender, RoutedEventArgs e)
        {
            // Same flow as toExcel, with the same guards, temporary file and table window; only
            // the final export call differs.
            if (!this.IsVisible || boStart_Stop || boStartRZ) return;
            if (mm == null || mm.ModelRZ == null) return;
            if (mm.ModelRZ.Series == null) return;
            if ((from LS in (from t in mm.ModelRZ.Series select (LineSeries)t) select LS.Points.Count).Sum() == 0)
            {
                MessageBoxEx.Show("Нет данных экспорта в Word", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false); return;
            }

            string sFileRethf = proc.CheckCreateTmpFile("rethf64.tmp", 0, 11);
            try { oxypGraphRZ.SaveXaml(sFileRethf); }
            catch (Exception) { };

            wTableGraph wtbl = new wTableGraph() { GraphHeight = oxypGraphRZ.ActualHeight, GraphWidth = oxypGraphRZ.ActualWidth, TypeDG = 11, PathXamlGraphFile = sFileRethf, pm_ = mm.ModelRZ, DateTimeProv = this.DateTimeProv, NumberRetomProv = this.NumberRetomProv };
            TabItem Tabitem = BindData_RZ_forTable(wtbl);
            if (Tabitem != null)
            {
                wtbl.AddTabItem(Tabitem);
                // Ends by invoking the Word export handler of the table window.
                wtbl.printMenuitem_Click_Word(null, null);
            }
        }
    }
}
