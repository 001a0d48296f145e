using System.ComponentModel;    
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System;
using System.Printing;
using System.Data;
using System.Windows.Input;
using System.Globalization;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Xps;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Threading;
using OxyPlot;
using OxyPlot.Reporting;
using OxyPlot.Series;
using OxyPlot.OpenXml;

namespace common_proc
{
    /// <summary>
    /// Provides a Window with a plot.
    /// </summary>
    public partial class wTableGraph : Window
    {
        public double GraphHeight
        { get; set; }

        public double GraphWidth
        { get; set; }

        public double[,] d_args;
        public OxyPlot.PlotModel pm_;
        public int NumberRetomProv = int.MinValue;
        public DateTime DateTimeProv = DateTime.MinValue;
        public string ConverterParam = "";

        /// <summary>
        /// 0 - амплитудные диаграммы; 1 - фазовые диаграммы
        /// </summary>
        public byte TypeDG
        { get; set; }
        public string PathXamlGraphFile;
        readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        Thread Thread_WR;
        volatile bool boThread_WR_Start, boThread_WR_Stop;

        BackgroundWorker bgwWait;

        /// <summary>
        /// Initializes a new instance of the <see cref="wTableGraph" /> class.
        /// </summary>
        public wTableGraph()
        {

            PathXamlGraphFile = string.Empty;
            InitializeComponent();
            GraphWidth = 200;
            GraphHeight = 100;
            d_args = null;
        }

        /// <summary>
        /// Builds one read-only DataGrid tab per non-empty curve. Returns false for null data or a
        /// model without a series collection. Data whose type code is not Object is accepted
        /// without building any tabs and returns true.
        /// </summary>
        public bool BindData(object data, string ConverterParam_ = "0.000 NO", byte TypeDataSeries_ = 0,
            
            byte tHeader = 0)
        {
            #region не заполнены

            if (data == null)
            {
                return false;
            }
            
            #endregion

            TypeCode cc = Type.GetTypeCode(data.GetType());
            ConverterParam = ConverterParam_;

            if (cc == TypeCode.Object)
            {
                // Only type 0, amplitude diagrams, is handled. Any other value builds no tabs and
                // still returns true.
                switch (TypeDataSeries_)
                {
                    case 0:

                        #region Амплитдные диаграммы
                        
                        // In case 0 the data must be a PlotModel and every series a LineSeries,
                        // otherwise the casts throw. The model is kept in pm_ for the menu actions
                        // and reports.
                        PlotModel model = (PlotModel)data;
                        pm_ = model;

                        #region не заполнены

                        IList<OxyPlot.Series.Series> seriesData = model.Series;
                        if (seriesData == null)
                        {
                            return false;
                        }
                        #endregion

                        string tH = "X";
                        string tHValue = "X";
                        string tVValue = "Y";
                        // Axes[0]'s title is the value (Y) column header and Axes[1]'s title is
                        // the argument (X) column header. The defaults apply when those axes are
                        // missing.
                        if (model.Axes != null)
                        {
                            if (model.Axes.Count > 0)
                            { tVValue = model.Axes[0].Title; }
                            if (model.Axes.Count > 1)
                            { tHValue = model.Axes[1].Title; }
                        }
                        proc_func_const.DoubleToSTRConverter_V dd = new proc_func_const.DoubleToSTRConverter_V();

                        for (int numSer = 0; numSer < seriesData.Count; numSer++)
                        {
                            LineSeries ls = (LineSeries)seriesData[numSer];

                            #region не заполнены

                            // An empty series gets no tab. Later tabs still number by the series
                            // index, so the default titles stay tied to their series position.
                            if (ls.Points.Count <= 0)
                            {
                                proc_func_const.proc.DoEvents();
                                continue;
                            }

                            #endregion

                            string curTitle = (!string.IsNullOrEmpty(ls.Title)) ? ls.Title : string.Format("График {0}", numSer + 1);
                            TabItem ti = new TabItem { Header = curTitle };

                            tH = curTitle;
                            // The first series takes its header from Axes[0] and series k > 0 from
                            // Axes[k + 1], skipping Axes[1], the X axis. Series 1 therefore uses
                            // Axes[2].
                            if (model.Axes != null)
                            {
                                if (numSer == 0)
                                {
                                    if (model.Axes.Count > numSer)
                                    {
                                        tH = model.Axes[numSer].Title;
                                    }
                                }
                                else
                                {
                                    if (model.Axes.Count > numSer + 1)
                                    {
                                        tH = model.Axes[numSer + 1].Title;
                                    }
                                }
                            }

                            MenuItem m1 = new MenuItem { Header = "Копировать", Command = ApplicationCommands.Copy };
                            MenuItem m2 = new MenuItem { Header = "Просмотр и печать" };
                            m2.Click += printMenuitem_AllData_Click;

                            MenuItem m3 = new MenuItem { Header = "Экспорт таблицы" };
                            MenuItem mW = new MenuItem { Header = "в Word" };
                            mW.Click += printMenuitem_Click_Word;

                            MenuItem mE = new MenuItem { Header = "в Excel" };
                            mE.Click += printMenuitem_Click_Excel;

                            m3.Items.Add(mW);
                            m3.Items.Add(mE);

                            ContextMenu cm = new ContextMenu();
                            cm.Items.Add(m1);
                            cm.Items.Add(m2);
                            cm.Items.Add(m3);

                            DataGrid dg = new DataGrid
                            {
                                ItemsSource = ls.Points,
                                IsReadOnly = true,
                                AutoGenerateColumns = false,
                                CanUserResizeRows = false,
                                ContextMenu = cm,
                            };
                            DataGridTextColumn dgt = new DataGridTextColumn
                            {
                                Header = tHValue,
                                Binding = new Binding("X") { Converter = dd, ConverterParameter = ConverterParam_ },
                            };

                            dg.Columns.Add(dgt);
                            // With tHeader 0 the second column uses the Y axis title. With any
                            // other value it uses the per-series header chosen above.
                            dgt = new DataGridTextColumn
                            {
                                Header = tHeader == 0 ? tVValue : tH,
                                Binding = new Binding("Y") { Converter = dd, ConverterParameter = ConverterParam_ },

                            };
                            dg.Columns.Add(dgt); 

                            ti.Content = dg;

                            tabControl1.Items.Add(ti);

                            proc_func_const.proc.DoEvents();
                        }
                      
                        #endregion

                        break;
                }
            }
          
            return true;
        }

        /// <summary>
        /// The format is picked by file extension, compared in lower case. The report is built
        /// before the extension is checked, so an unlisted extension still builds it but writes no
        /// file.
        /// </summary>
        public void SaveReport(string fileName)
        {
            string ext = Path.GetExtension(fileName);

            #region не заполнены

            if (ext == null) { return; }

            #endregion

            ext = ext.ToLower();

            Report report = CreateReport(fileName);
            ReportStyle style = new ReportStyle("Arial", "Verdana", "Courier New");

            if (ext == ".txt")
            {
                using (TextReportWriter writer = new TextReportWriter(File.Create(fileName)))
                {
                    report.Write(writer);
                }
            }

            if (ext == ".html")
            {
                using (HtmlReportWriter writer = new HtmlReportWriter(File.Create(fileName), null))
                {
                    writer.WriteReport(report, style);
                }
            }

#if OXYPLOT_PDF_XPS // writers of the OxyPlot.Pdf/OxyPlot.Xps packages, which are not served here; nothing calls SaveReport
            if (ext == ".pdf")
            {
                using (OxyPlot.Pdf.PdfReportWriter writer = new OxyPlot.Pdf.PdfReportWriter(fileName))
                {

                    writer.WriteReport(report, style);
                }
            }

            if (ext == ".rtf")
            {
                using (OxyPlot.Pdf.RtfReportWriter writer = new OxyPlot.Pdf.RtfReportWriter(fileName))
                {
                    writer.WriteReport(report, style);
                }
            }

            if (ext == ".tex")
            {
                using (OxyPlot.Pdf.LatexReportWriter writer = new OxyPlot.Pdf.LatexReportWriter(fileName, "Example report", "oxyplot", "12pt", "report"))
                {
                    writer.WriteReport(report, style);
                }
            }

            if (ext == ".xps")
            {
                using (OxyPlot.Xps.FlowDocumentReportWriter writer = new OxyPlot.Xps.FlowDocumentReportWriter())
                {
                    writer.WriteReport(report, style);
                    // 816 × 1056 device-independent units at 96 per inch is 8.5 × 11 inches.
                    writer.Save(fileName, 816, 1056);
                }
            }
#endif

            if (ext == ".docx")
            {
                using (WordDocumentReportWriter writer = new OxyPlot.OpenXml.WordDocumentReportWriter(fileName))
                {
                    writer.WriteReport(report, style);
                    writer.Save();
                }
            }
        }

        /// <summary>
        /// Builds one plot section followed by one data table per series, and for phase diagrams a
        /// band table as well. pm_ must be set, and every series must be a LineSeries.
        /// </summary>
        private Report CreateReport(string fileName)
        {
            #region не заполнены

            
            #pragma warning disable IDE0059 // Unnecessary assignment of a value
            var ext = Path.GetExtension(fileName).ToLower();
            #pragma warning restore IDE0059 // Unnecessary assignment of a value
            #endregion

            // Create the report
            Report report = new Report();
            report.Title = "Отчёт";
            ReportSection section = new ReportSection();

            // Add headers
            report.AddHeader(1, "График и табличные данные");
            // The device number and check date headers appear only when they differ from their
            // int.MinValue and DateTime.MinValue defaults.
            if (NumberRetomProv > 0)
            {
                report.AddHeader(3, string.Format("Ретом № {0}", NumberRetomProv));
            }
            if (DateTimeProv > DateTime.MinValue)
            {
                report.AddHeader(3, string.Format("Дата проверки  {0}", DateTimeProv));
            }
            report.Add(section);

            string path = Path.GetDirectoryName(fileName);
            string fn_WE = Path.GetFileNameWithoutExtension(fileName);
            string tempPath = Path.Combine(path, fn_WE);

            // Images
            section.AddHeader(2, "График");
            section.AddPlot(pm_, " ", 800, 500);

            // Add a table
            section.AddHeader(2, "Табличные данные");


            string tH = "X";
            string tHValue = "Y";

            if (pm_.Axes != null)
            {
                if (pm_.Axes.Count > 0)
                {
                    tHValue = pm_.Axes[0].Title;
                }
                if (pm_.Axes.Count > 1)
                {
                    tH = pm_.Axes[1].Title;
                }
            }

            for (int i = 0; i < pm_.Series.Count; i++)
            {
                var s = (LineSeries)pm_.Series[i];
                string curTitle = string.Empty;
                if (!string.IsNullOrEmpty(s.Title))
                {
                    curTitle = s.Title;
                }
                else
                {
                    curTitle = string.Format("График {0}", i + 1);
                }
                
                section.AddHeader(3, curTitle);
                // Series whose title contains "φ" get "°" as their value header. All other series
                // use the Y axis title.
                string tVValue = s.Title != null && s.Title.IndexOf ("φ") != -1 ? "°" : tHValue;
                // Both report tables take their number format from the digits left in
                // ConverterParam.
                string SF = proc_func_const.proc.LeaveOnlyNumbers(ConverterParam);

                // The band table is added only for phase diagrams (TypeDG 1) when d_args is set.
                // Each row i holds up to four values, and a value appears only when it is
                // positive.
                if (TypeDG == 1 && d_args != null && d_args.Length > 0)
                {
                    var prop = new List<ItemsTableField>
                    {
                        new ItemsTableField("", "Key", null, Alignment.Center) {Width = 60, StringFormat = SF },
                        new ItemsTableField(tH, "Y", null, Alignment.Center) {Width = 60, StringFormat = SF }
                    };
                    IList<TableData> l_td = new List<TableData>();

                    if (d_args.GetLength(0) > i)
                    {
                        if (d_args[i, 0] > 0)
                        {
                            l_td.Add(new TableData("полоса ", d_args[i, 0]));
                        }
                        if (d_args[i, 1] > 0)
                        {
                            l_td.Add(new TableData("левая граничная частота ", d_args[i, 1]));
                        }
                        if (d_args[i, 2] > 0)
                        {
                            l_td.Add(new TableData("правая граничная частота ", d_args[i, 2]));
                        }
                        if (d_args[i, 3] > 0)
                        {
                            l_td.Add(new TableData("центральная частота ", d_args[i, 3]));
                        }
                    }
                    section.Add(new ItemsTable(true)
                    {
                        Caption = curTitle,
                        Fields = prop,
                        Items = l_td
                    });
                }
                
                var props = new List<ItemsTableField>
                {
                    new ItemsTableField(tH, "X", null, Alignment.Center) {Width = 60, StringFormat = SF },
                    new ItemsTableField(tVValue, "Y", null, Alignment.Center) {Width = 60, StringFormat = SF }
                };
                section.Add(new ItemsTable(true)
                {
                    Caption = curTitle,
                    Fields = props,
                    Items = s.Points
                });

            }
            return report;
        }

        /// <summary>
        /// Prepares the plot model for printing, using all the available space on the default printer.
        /// </summary>
        /// <param name="model">The model.</param>
        public static void PreparePrint(PlotModel model, double width = double.NaN, double height = double.NaN)
        {
            PrintDocumentImageableArea ia = null;
            XpsDocumentWriter xpsdw = PrintQueue.CreateXpsDocumentWriter(ref ia);
            if (xpsdw != null)
            {
                if (double.IsNaN(width))
                    width = ia.MediaSizeWidth;
                if (double.IsNaN(height))
                    height = ia.MediaSizeHeight;

                var pc = new Canvas
                {
                    Width = width,
                    Height = height
                };

                // The canvas is measured and arranged before rendering, so it has its final size
                // when the plot is drawn on it.
                pc.Measure(new Size(width, height));
                pc.Arrange(new Rect(0, 0, width, height));

                var rc = new OxyPlot.Wpf.ShapesRenderContext(pc);
                ((IPlotModel)model).Update(true);
                ((IPlotModel)model).Render(rc, width, height);
                pc.UpdateLayout();
                xpsdw.Write(pc);
            }
        }

        private void printMenuitem_Click(object sender, RoutedEventArgs e)
        {
            string tH = "X";
            string tV = "Y";
            if (pm_.Axes != null)
            {
                if (pm_.Axes.Count > 0)
                {
                    tV = pm_.Axes[0].Title;
                }
                if (pm_.Axes.Count > 1)
                {
                    tH = pm_.Axes[1].Title;
                }
            }
            string[] argPreviewWnd = { tH, tV, ConverterParam, "Settings.Default.Device",
                "Settings.Default.Tester", "°" };

            var pos = tabControl1.SelectedIndex;

            // A preview opens only when the selected tab index is below the series count. The
            // preview is given the 1-based series number.
            if(pm_.Series.Count > tabControl1.SelectedIndex)
            {
                PreviewWnd prW = new PreviewWnd(pm_.Series, tabControl1.SelectedIndex + 1,
                    argPreviewWnd, 100, 200)
                {
                    PathXamlGraphFile_ = this.PathXamlGraphFile
                    
                };

                prW.Show();
            }
        }

        public void printMenuitem_AllData_Click(object sender, RoutedEventArgs e)
        {
            string tH = "X";
            string tVValue = "Y";
            if (pm_ != null && pm_.Axes != null)
            {
                if (pm_.Axes.Count > 0)
                {
                    tVValue = pm_.Axes[0].Title;
                }
                if (pm_.Axes.Count > 1)
                {
                    tH = pm_.Axes[1].Title;
                }
            }
            string[] argPreviewWnd = { tH, tVValue, ConverterParam, "Settings.Default.Device",
                "Settings.Default.Tester", "°"};

            var pos = tabControl1.SelectedIndex;

            // The all-data preview passes 0 as the series number plus the window's graph size,
            // with "°" added for phase headers.
            if (pm_ != null && pm_.Series.Count > tabControl1.SelectedIndex)
            {
                PreviewWnd prW = new PreviewWnd(pm_.Series, 0,
                    argPreviewWnd, this.GraphWidth, this.GraphHeight)
                {
                    PathXamlGraphFile_ = this.PathXamlGraphFile

                };

                prW.Show();
            }
        }


        private Report CreateReport__(string fileName)
        {
            Path.GetExtension(fileName).ToLower();

            // Create the report
            Report report = new Report();
            report.Title = "Oxyplot example report";
            ReportSection section = new ReportSection();

            // Add headers
            report.AddHeader(1, "Example report from OxyPlot");
            report.Add(section);

            // Paragraphs
            section.AddHeader(2, "Introduction");
            section.AddParagraph("The content in this file was generated by OxyPlot.");
            section.AddParagraph("See http://oxyplot.codeplex.com for more information.");

            string path = Path.GetDirectoryName(fileName);
            string fn_WE = Path.GetFileNameWithoutExtension(fileName);
            string tempPath = Path.Combine(path, fn_WE);

            // Images
            section.AddHeader(2, "Plot");
            section.AddParagraph("This plot was rendered to a file and included in the report as a plot.");
            section.AddPlot(pm_, "Plot", 800, 500);

            section.AddHeader(2, "Drawing");
            section.AddParagraph("Not yet implemented.");

            section.AddHeader(2, "Image");
            section.AddParagraph("The plot is rendered to a .png file and included in the report as an image.");
            string imageFile = tempPath + "_Plot2.png";
            OxyPlot.Wpf.PngExporter.Export(pm_, imageFile, 800, 500, null);
            section.AddImage(imageFile, "Plot as image");

            // Add a table
            section.AddHeader(2, "Data");
            int n = 1;

            string tH = "X";
            string tHValue = "Y";

            if (pm_.Axes != null)
            {
                if (pm_.Axes.Count > 0)
                {
                    tHValue = pm_.Axes[0].Title;
                }
                if (pm_.Axes.Count > 1)
                {
                    tH = pm_.Axes[1].Title;
                }
            }
            foreach (DataPointSeries s in pm_.Series)
            {
                section.AddHeader(3, "Data series " + (n++));

                var propertyTable = (ItemsTable)section.AddPropertyTable(
                    "Properties of the " + s.GetType().Name, new[] { s });
                propertyTable.Fields[0].Width = 50;
                propertyTable.Fields[1].Width = 100;
                var props = new List<ItemsTableField>
                {
                    new ItemsTableField(tH, "X", null, Alignment.Center) {Width = 60, StringFormat = "0.00"},
                    new ItemsTableField(tHValue, "Y", null, Alignment.Center) {Width = 60, StringFormat = "0.00"},
                };
                section.Add(new ItemsTable(true)
                {
                    Caption = "Data",
                    Fields = props,
                    Items = s.Points
                });
            }
            return report;
        }

        public void Do_WR(object obj)
        {
            // The worker spins until the caller sets boThread_WR_Start. The caller sets that flag
            // only after Thread.Start, so the report is built after both flags have been reset.
            while (!boThread_WR_Start)
                proc_func_const.proc.ThreadSleep(20, 50);

            #region  не заполнены

            if (obj == null)
            {
                // Every exit path sets boThread_WR_Stop, because the caller's wait loop ends only
                // on this flag or when the wait dialog goes away.
                boThread_WR_Stop = true;
                return;
            }

            #endregion
  
            // A failure while the report is built or written must still set the stop flag below;
            // otherwise the caller's wait loop never ends.
            try
            {
                #region   готовим данные

                var stPath = ((string)obj);
                OxyPlot.Reporting.Report r = CreateReport(stPath);
                ReportStyle reportStyle = new ReportStyle("Arial", "Verdana", "Courier New")
                {
                    FigureTextFormatString = "График {0}. {1}",
                    TableCaptionFormatString = "Таблица {0}. {1}"
                };

                #endregion

                // The report writer runs on the UI thread through Dispatcher.Invoke, and this worker
                // thread blocks until it finishes. The UI thread must keep pumping messages while it
                // waits, which printMenuitem_Click_Word does with DoEvents; otherwise the two threads
                // would wait on each other forever.
                Dispatcher.Invoke(new Action(() =>
                {
                    using (WordDocumentReportWriter writer = new OxyPlot.OpenXml.WordDocumentReportWriter(stPath))
                    {
                        writer.WriteReport(r, reportStyle);
                        writer.Save();
                    }
                }));
            }
            catch (Exception ee)
            { Console.WriteLine(ee); }

            boThread_WR_Stop = true;
        }


        /// <summary>
        /// Exports the first series of pm_ to a new Excel workbook.
        /// </summary>
        private void ExcelMi_Click(object sender, RoutedEventArgs e)
        {

            if (!proc_func_const.proc.CheckExcelInstalled())
            {
                MessageBox.Show("Функция экспорта не поддерживатся в данной системе", "Ошибка",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            dynamic xlsApp = null;

            try
            {
                xlsApp = new Microsoft.Office.Interop.Excel.Application();
                double version;
                double.TryParse(xlsApp.Version, NumberStyles.Float, Ci, out version);
                xlsApp.Workbooks.Add();
               
                var d1 = DateTime.Now.ToShortDateString().Replace('/', '.'); // Excel forbids '/' in a sheet name
                dynamic sheet = xlsApp.ActiveSheet;
                sheet.Name = d1;

                string tH = "X";
                string tHValue = "Y";

                if (pm_.Axes != null)
                {
                    if (pm_.Axes.Count > 0)
                    {
                        tHValue = pm_.Axes[0].Title;
                    }
                    if (pm_.Axes.Count > 1)
                    {
                        tH = pm_.Axes[1].Title;
                    }
                }
                xlsApp.Range["B2"].Value = tH;
                xlsApp.Range["C2"].Value = tHValue;

                xlsApp.Range["B3"].Select();

                for (int seriesNumber = 0; seriesNumber < pm_.Series.Count; seriesNumber++)
                {
                    LineSeries ls = (LineSeries)pm_.Series[seriesNumber];

                    string curTitle = (!string.IsNullOrEmpty(ls.Title)) ? ls.Title : string.Format("График {0}", seriesNumber + 1);
                    // A title containing "φ" marks a phase series, and its value header becomes
                    // degrees. tHValue is reassigned here, so the change carries over to any later
                    // series.
                    if (ls.Title != null && ls.Title.IndexOf("φ") != -1)
                    {
                        tHValue = "°";
                    }
                    string SF = proc_func_const.proc.LeaveOnlyNumbers(ConverterParam);

                    #region не заполнены

                    if (ls.Points.Count <= 0)
                    { break; }

                    #endregion

                    for (int i = 0; i < ls.Points.Count; i++)
                    {
                        DataPoint x = ls.Points[i];
                        // Values are rounded to 3 decimals and written as invariant-culture
                        // strings, so the decimal separator is always a dot.
                        xlsApp.ActiveCell.Value = Convert.ToString(Math.Round(x.X, 3), Ci);
                        xlsApp.ActiveCell.Offset[0, 1].Select();
                        xlsApp.ActiveCell.Value = Convert.ToString(Math.Round(x.Y, 3), Ci);
                        xlsApp.ActiveCell.Offset[1, -1].Select();
                    }

                    // The border spans the header row plus all data rows: B2 to C(Count + 2).
                    xlsApp.Range["B2", "C" + (ls.Points.Count + 2)].BorderAround(Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous, Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium,
                    Microsoft.Office.Interop.Excel.XlColorIndex.xlColorIndexAutomatic);
                    xlsApp.Columns[2].AutoFit();
                    xlsApp.Columns[3].AutoFit();
                    
                    if (version >= 12)
                    {
                        // диаграммы для Excel 2007, 2010  
                        xlsApp.Range["E1"].Select();
                        xlsApp.ActiveSheet.Shapes.AddChart.Select();
                      
                        xlsApp.ActiveChart.ChartType = Microsoft.Office.Interop.Excel.XlChartType.xlXYScatterSmooth;
                        dynamic ss = xlsApp.ActiveChart.SeriesCollection().NewSeries();
                        ss.Name = "ВТХ";
                        ss.XValues = "='" + d1 + "'!$B$3:$B$" + (ls.Points.Count + 2);
                        ss.Values = "='" + d1 + "'!$C$3:$C$" + (ls.Points.Count + 2);

                        xlsApp.ActiveChart.ChartArea.Left = 450;
                        xlsApp.ActiveChart.ChartArea.Top = 50;
                        xlsApp.Range["A1"].Select();
                    }
                    // This break ends the loop after the first series, so this handler writes at
                    // most one series. An empty first series also ends the export.
                    break;
                   
                }
            }
            catch
            { MessageBox.Show("Возникла ошибка при экспортировании в MS Office Excel", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                try
                {
                    if (xlsApp != null)
                    {
                        xlsApp.Visible = true;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Writes every non-empty series side by side on one sheet named after today's date, then
        /// shows Excel. A wait dialog stays open during the export and is closed on every path.
        /// </summary>
        public void printMenuitem_Click_Excel(object sender, RoutedEventArgs e)
        {
            Wait.DlgWait dlg_wait = new Wait.DlgWait() { Visibility = Visibility.Visible };
            dlg_wait.Show();

            proc_func_const.proc.DoEvents();

            // Excel

            if (!proc_func_const.proc.CheckExcelInstalled())
            {
                MessageBox.Show("Функция экспорта не поддерживатся в данной системе", "Ошибка",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                dlg_wait.Visibility = Visibility.Hidden;
                dlg_wait.Close();
                return;
            }

            dynamic xlsApp = null;

            try
            {
                xlsApp = new Microsoft.Office.Interop.Excel.Application();
                double version;
                double.TryParse(xlsApp.Version, NumberStyles.Float, Ci, out version);
                xlsApp.Workbooks.Add();

                var d1 = DateTime.Now.ToShortDateString().Replace('/', '.'); // Excel forbids '/' in a sheet name

                dynamic sheet = xlsApp.ActiveSheet;
                sheet.Name = d1;

                string tH = "X";
                string tHValue = "Y";

                if (pm_ != null && pm_.Axes != null)
                {
                    if (pm_.Axes.Count > 0)
                    {
                        tHValue = pm_.Axes[0].Title;
                    }
                    if (pm_.Axes.Count > 1)
                    {
                        tH = pm_.Axes[1].Title;
                    }
                }

                // n counts only series that have points. Each table is shifted 3*n columns to the
                // right, so empty series leave no gap. The first table is in B:C, the second in
                // E:F, and so on.
                int n = -1;
                
                if (pm_ != null && pm_.Series != null)
                    for (int num_Series = 0; num_Series < pm_.Series.Count; num_Series++)
                    {
                        if (pm_.Series.Count > num_Series)
                        {
                            LineSeries ls = (LineSeries)pm_.Series[num_Series];

                            string curTitle = (!string.IsNullOrEmpty(ls.Title)) ? ls.Title : string.Format("График {0}", num_Series + 1);
                            string tVValue = ls.Title != null && ls.Title.IndexOf("φ") != -1 ? "°" : tHValue;
                            string SF = proc_func_const.proc.LeaveOnlyNumbers(ConverterParam);

                            if (ls.Points.Count > 0)
                            {
                                n++;
                                xlsApp.Range["B1"].Select();
                                xlsApp.ActiveCell.Offset[0, 3 * n].Select();
                                xlsApp.ActiveCell.Value = curTitle;

                                xlsApp.Range["B2"].Select();
                                xlsApp.ActiveCell.Offset[0, 3 * n].Select();
                                xlsApp.ActiveCell.Value = tH;
                                xlsApp.ActiveCell.Offset[0, 1].Select();
                                xlsApp.ActiveCell.Value = tVValue;

                                xlsApp.Range["B3"].Select();
                                xlsApp.ActiveCell.Offset[0, 3 * n].Select();

                                #region Данные по каждому из графиков
                                foreach (var x in ls.Points)
                                {
                                    if (x.IsDefined())
                                    {
                                        xlsApp.ActiveCell.Value = Convert.ToString(x.X, Ci);
                                        xlsApp.ActiveCell.Offset[0, 1].Select();
                                        xlsApp.ActiveCell.Value = Convert.ToString(x.Y, Ci);
                                        xlsApp.ActiveCell.Offset[1, -1].Select();
                                    }
                                  
                                    proc_func_const.proc.DoEvents();
                                }
                                #endregion

                                // Titles are in row 1, headers in row 2 and data from row 3, so
                                // the last row is Count + 2. Ten points give B2:C12 for the
                                // border.
                                string tc = "C" + (ls.Points.Count + 2);
                                xlsApp.Range["B2", tc].Offset[0, 3 * n].BorderAround(Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous, Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium,
                                Microsoft.Office.Interop.Excel.XlColorIndex.xlColorIndexAutomatic);

                                // The column index follows the same 3*n shift as the table, so
                                // each table's columns are autofitted separately.
                                xlsApp.Columns[2 + 3 * n].AutoFit();
                                xlsApp.Columns[3 + 3 * n].AutoFit();

                                // Charts are added only when the parsed Excel version is 12 or
                                // higher. If the version string does not parse, version stays 0
                                // and no chart is made.
                                if (version >= 12)
                                {
                                    // диаграммы для Excel 2007, 2010
                                    xlsApp.Range["E1"].Select();
                                    xlsApp.ActiveSheet.Shapes.AddChart.Select();
                                    xlsApp.ActiveChart.ChartType = Microsoft.Office.Interop.Excel.XlChartType.xlXYScatterSmooth;
                                    dynamic sc = xlsApp.ActiveChart.SeriesCollection().NewSeries();
                                    sc.Name = "ВТХ";
                                    // The sheet name comes from the short date and is wrapped in
                                    // single quotes, so separators in it are read as part of the
                                    // name inside the reference. The range runs from row 3 to row
                                    // Count + 2, matching the data block.
                                    char cX = (char)('B' + 3 * n), cY = (char)('C' + 3 * n);
                                    sc.XValues = "='" + d1 + "'!$" + cX + "$3:$" + cX + "$" + (ls.Points.Count + 2);
                                    sc.Values = "='" + d1 + "'!$" + cY + "$3:$" + cY + "$" + (ls.Points.Count + 2);

                                    xlsApp.ActiveChart.ChartArea.Left = 450;
                                    xlsApp.ActiveChart.ChartArea.Top = 50;
                                    xlsApp.Range["A1"].Select();
                                }
                            }
                        }
                    }
            }

            catch (Exception ee)
            { MessageBox.Show(string.Format("Возникла ошибка при экспортировании в MS Office Excel.\nПопробуйте повторить операцию экспорта\n{0}", ee), "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                try
                {
                    if (xlsApp != null)
                    {
                        xlsApp.Visible = true;
                    }
                }
                catch { }
            }

            try //close wait dlg
            {
                // Hidden first, then closed, as the original comment requires for the wait
                // process.
                dlg_wait.Visibility = Visibility.Hidden;// must be hidden instead of closed otherwise the wait process should be stoped abnormally.
                dlg_wait.Close();
            }
            catch (Exception ee)
            { Console.WriteLine(ee); }


        }


        /// <summary>
        /// Writes the report to a temporary .docx on a worker thread while the UI keeps pumping
        /// messages, then opens the result.
        /// </summary>
        public void printMenuitem_Click_Word(object sender, RoutedEventArgs e)
        {
            Wait.DlgWait dlg_wait = new Wait.DlgWait { Visibility = Visibility.Visible };
            dlg_wait.Show();
            proc_func_const.proc.DoEvents();

            try
            {
                DateTime d = DateTime.Now;
                var y = d.Year;
                var mo = d.Month;
                var dd = d.Day;
                var h = d.Hour;
                var mi = d.Minute;

                // Name pattern is hour-minute_ddMMyyyy. For example, 9:05 on day 3 of month 2
                // gives "hf64_Table_09-05_0302" followed by the four-digit year and ".docx".
                var stPath = proc_func_const.proc.CheckCreateTmpFile(string.Format("hf64_Table_{3:00}-{4:00}_{0:00}{1:00}{2:0000}.docx", dd, mo, y, h, mi), 0, TypeDG);
                FileInfo fi = new FileInfo(stPath);
                // Any file left at this path is deleted first, so the Word writer always creates a
                // new document rather than meeting an existing one.
                if (fi.Exists)
                {
                    fi.Delete();
                }

                // Both flags are cleared before the thread exists. A stop flag left over from an
                // earlier export would otherwise end the wait loop at once.
                boThread_WR_Stop = boThread_WR_Start = false;
                Thread_WR = new Thread(Do_WR);
                Thread_WR.Start(stPath);
                boThread_WR_Start = true;

                // Countdown of four pumped sleeps. When it reaches zero, the start flag is set
                // once more and the counter drops to -1, so that branch never runs again.
                var i = 4;
                // The loop pumps messages with DoEvents, which lets the Dispatcher.Invoke inside
                // Do_WR run on this thread. It exits as soon as the worker reports it has stopped.
                while (boThread_WR_Stop == false || dlg_wait.IsVisible)
                {
                    if (boThread_WR_Stop)
                    {
                        break;
                    }

                    proc_func_const.proc.DoEvents();

                    if (i == 0)
                    {
                        boThread_WR_Start = true;
                        i--;
                        continue;
                    }

                    proc_func_const.proc.ThreadSleep(20, 50);

                    if (i > 0)
                    {
                        i--;
                    }
                }

                // The containing folder is opened and the file launched only while the wait dialog
                // is still shown. If Word is not detected, only the folder is opened.
                if (dlg_wait.IsVisible)
                {
                    proc_func_const.proc.OpenContainingFolder(stPath);
                    if (!proc_func_const.proc.CheckWordInstalled())
                    {
                        dlg_wait.Visibility = Visibility.Hidden;
                        dlg_wait.Close();
                        return;
                    }

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        System.Diagnostics.Process.Start(new ProcessStartInfo("Explorer.exe", stPath));
                    }));
                }

            }
            catch (Exception) { }

            try //close wait dlg
            {
                dlg_wait.Visibility = Visibility.Hidden;
                // must be hidden instead of closed otherwise the wait process should be stoped abnormally.
                dlg_wait.Close();
            }
            catch (Exception ee)
            { Console.WriteLine(ee); }
        }

        private void Closing_Table(object sender, CancelEventArgs e)
        {
            if (string.IsNullOrEmpty(PathXamlGraphFile))
                return;
            var fi = new FileInfo(PathXamlGraphFile);
            if (fi.Exists)
            {
                fi.Delete();
            }
        }

        /// <summary>
        /// Adds an externally built tab. It is ignored when the tab control or its item collection
        /// is not available.
        /// </summary>
        public void AddTabItem(TabItem ti)
        {
            if (tabControl1 != null && tabControl1.Items != null)
            {
                tabControl1.Items.Add(ti);
            }
        }
    }
}
