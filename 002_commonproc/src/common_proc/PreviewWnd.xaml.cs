/*
 * Builds a printable A4 preview of plot data inside a WPF window: an optional print-time header,
 * one two-column table of X/Y points for each selected line series, and a graph loaded from a XAML
 * file. The window waits for its first activation and then queues a rebuild on the dispatcher.
 * Each rebuild fills a fresh FlowDocument, writes it to a temporary XPS package and shows the
 * resulting fixed pages in docViewer. Toolbar handlers change layout flags (header, table, graph,
 * one or two columns, graph orientation), show the busy indicator and rebuild. Closing the window
 * clears boStart, which stops the point loop and skips the graph.
 */
namespace common_proc
{
    using Common.Controls;
    using OxyPlot;
    using OxyPlot.Series;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Xml;

    /// <summary>
    /// Interaction logic for PreviewWnd.xaml
    /// </summary>
    public partial class PreviewWnd : Window
    {
        /// <summary>
        /// Holds the curves handed in as an object; the constructor casts it, so anything other
        /// than an IList&lt;Series&gt; (a PlotModel's Series) throws there.
        /// </summary>
        private IList<Series> Collection;
		/// <summary>
		/// Activated fires on every activation, so this flag limits the automatic build to the
		/// first one; later rebuilds come only from the toolbar handlers.
		/// </summary>
		private bool FirstActivated = true;		
        public byte TypeDG { get; set; }
        private bool PreviewHeader;
        private bool PreviewTable;
        private bool PreviewGraph;
        private bool HorizontalGraph;
        private bool DoubleColumn;
        private double CanvasWidth;
        private double CanvasHeight;
        private string[] Params;
        /// <summary>
        /// Selects which series get a table: 0 means all of them, otherwise it is a 1-based
        /// position, so 2 selects Collection[1] only.
        /// </summary>
        private int iCurrentIndex;
        /// <summary>
        /// Path of the XAML file holding the graph canvas; it stays empty unless a caller sets it
        /// after construction and before the first activation, and an empty or missing path leaves
        /// the document without a graph.
        /// </summary>
        public string PathXamlGraphFile_;
        /// <summary>
        /// Run flag shared between the closing handler and the table loop; it is set true when a
        /// fill starts and false on Closing, and it is checked before each point and before the
        /// graph is added.
        /// </summary>
        private volatile bool boStart;

        /// <summary>
        /// The document is not built here; the defaults show header, table and graph, with two
        /// table columns and a vertical (rotated) graph. canvasWidth and canvasHeight are the graph
        /// canvas size used for scaling.
        /// </summary>
        public PreviewWnd(object collection, int iindex, string[] _params, double canvasWidth, double canvasHeight)
        {
            PathXamlGraphFile_ = string.Empty;
            InitializeComponent();
            Collection = (IList<Series>)collection;
            iCurrentIndex = iindex;
            Params = _params;
            PreviewHeader = true;
            PreviewTable = true;
            PreviewGraph = true;
			DoubleColumn = true;
			HorizontalGraph = false;
            CanvasWidth = canvasWidth;
            CanvasHeight = canvasHeight;
        }

        private void MainWnd_Closing(object sender, CancelEventArgs e)
        {
            // Lets a fill that is still running stop at its next point check instead of finishing
            // all tables and the graph.
            boStart = false;
        }

        // при выводе окна документ рисуется только после первой активации окна
        private void MainWnd_Activated(object sender, EventArgs e)
        {
            if (FirstActivated)
            {
                FirstActivated = false;
                ReloadDocument();
            }
        }

        private void ReloadDocument()
        {
            // Queued at ApplicationIdle on the current UI dispatcher, so the window can render and
            // show the busy indicator before the long build starts; the finally block hides the
            // indicator whether the build succeeds or fails.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                try
                {                    
                    LoadDocument();
                }
                catch (Exception ex)
                {
                    // Any exception escaping LoadDocument, such as a failed cast of a series, ends
                    // up here as a modal box with the message, type and stack trace; the viewer
                    // keeps whatever document it showed before.
                    MessageBox.Show(ex.Message + "\r\n\r\n" + ex.GetType() + "\r\n" + ex.StackTrace, ex.GetType().ToString(),
                       MessageBoxButton.OK, MessageBoxImage.Stop);
                }
                finally
                {
                    busyDecorator.IsBusyIndicatorHidden = true;
                }
            }));
        }

        private void LoadDocument()
        {
            //создается FlowDocument объект на котором будет отображаться содержимое данных
            var flowDocument = new FlowDocument();
            // в объект добавляются данные
            FillWithData(ref flowDocument);
            // происходит конвертация FlowDocument в XPS документ после чего он отображается в объекте docViewer 
            // где будет возможность масштабировать, перемещаться по страницам и при необходимости печатать
            ConvertToXps(flowDocument);
        }

        /// <summary>
        /// здесь FlowDocument заполняется данными:
        /// заголовок со временем печати, таблицы точек графиков и сам график, загруженный из XAML-файла
        /// </summary>
        /// <param name="flowDocument"></param>
        private void FillWithData(ref FlowDocument flowDocument)
        {
            // With neither table nor graph requested, the document stays empty even if the header
            // is on.
            if (PreviewTable == false && PreviewGraph == false)
            {
                return;
            }
            boStart = true;
            flowDocument.FontFamily = new FontFamily("Arial");
            flowDocument.PagePadding = new Thickness(24.0);
            // Page metrics are in device-independent units: 793.92 x 1122.24 less 24 on each side
            // leaves a usable 745.92 x 1074.24, the sizes used for the header figure, the table
            // columns and the graph viewbox.
            double dwidthPage = 793.92 - flowDocument.PagePadding.Left - flowDocument.PagePadding.Right;
            double dheightPage = 1122.24 - flowDocument.PagePadding.Top - flowDocument.PagePadding.Bottom;
            flowDocument.PageWidth = 793.92;        // A4, 21 см
            flowDocument.PageHeight = 1122.24;      // A4, 29.7 см
            flowDocument.ColumnGap = 24.0;
            if (PreviewHeader)
            {
                // The header is a figure anchored at the page top and spanning the usable width;
                // it holds the current date and time in short format.
                var figure = new Figure();
                figure.Width = new FigureLength(dwidthPage - 1.0);
                figure.Padding = new Thickness(0.0);
                figure.Margin = new Thickness(0.0, flowDocument.PagePadding.Top, 0.0, 0.0);
                figure.HorizontalAnchor = FigureHorizontalAnchor.ContentCenter;
                figure.VerticalAnchor = FigureVerticalAnchor.PageTop;
                var paragraph = new Paragraph(new Run("Время печати - " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString()));
                paragraph.FontSize = 12;
                paragraph.LineHeight = 24;
                figure.Blocks.Add(paragraph);
                flowDocument.Blocks.Add(new Paragraph(figure) { Padding = new Thickness(0.0), Margin = new Thickness(0.0) });
            }
            if (PreviewTable)
            {
                // For example, two columns give (745.92 - 24) / 2 = 360.96 and one column gives
                // 745.92; the left padding of 24 is then taken off, leaving 336.96 or 721.92.
                flowDocument.ColumnWidth = DoubleColumn ? (dwidthPage - flowDocument.ColumnGap) / 2.0 : dwidthPage;
                flowDocument.ColumnWidth -= flowDocument.PagePadding.Left;
                for (int i = 0; i < Collection.Count; i++)
                {
                    // With iCurrentIndex 0 every series passes; otherwise only the one at position
                    // iCurrentIndex - 1 does.
                    if (((i + 1) == iCurrentIndex) || (iCurrentIndex == 0))
                    {
	                    var s = Collection[i];
						// Each selected series must be a LineSeries; any other type makes the cast
						// throw, which aborts the whole fill and shows the error box. Series with
						// no points get no table and no caption.
						var Points = ((DataPointSeries)(LineSeries)s).Points;
	                    if (Points != null && Points.Count > 0)
	                    {
	                        Table table = new Table();
	                        table.CellSpacing = 0.0;
	                        table.Margin = new Thickness(0.0);
	                        table.Padding = new Thickness(0.0);
	                        // The caption uses the series title, or its 1-based position when the
	                        // title is empty.
	                        flowDocument.Blocks.Add(new Paragraph(new Run("Таблица графика - " + (s.Title == string.Empty ? string.Format("{0}", i + 1) : s.Title))));
	                        GridLengthConverter _converter = new GridLengthConverter();
	                        // Both columns get a quarter of the usable width less one gap, in
	                        // pixels: Math.Round((745.92 - 24) / 4) = Math.Round(180.48) = 180.
	                        GridLength gl = (GridLength)_converter.ConvertFrom(Math.Round((dwidthPage - flowDocument.ColumnGap) / 4.0));
	                        table.Columns.Add(new TableColumn() { Width = gl });
	                        table.Columns.Add(new TableColumn() { Width = gl });

	                        // One shared style gives every header and data cell a 1-unit black
	                        // border and 2-unit padding.
	                        Style _style = new Style(typeof(TableCell));
	                        _style.Setters.Add(new Setter() { Property = TableCell.BorderBrushProperty, Value = Brushes.Black });
	                        _style.Setters.Add(new Setter() { Property = TableCell.BorderThicknessProperty, Value = new Thickness(1.0) });
	                        _style.Setters.Add(new Setter() { Property = TableCell.PaddingProperty, Value = new Thickness(2.0) });

	                        table.RowGroups.Add(new TableRowGroup());

	                        #region table header
	                        int indexRow = 0;
	                        table.RowGroups[0].Rows.Add(new TableRow());
	                        TableRow _row = table.RowGroups[0].Rows[indexRow++];
	                        // In the header row, Params[0] names the X column; the Y column uses
	                        // Params[5] when the series title contains φ and Params[1] otherwise,
	                        // so a φ title needs at least six entries.
	                        if (Params != null)
	                        {
	                            _row.Cells.Add(new TableCell(new Paragraph(new Run(Params[0]))));
	                            if (s != null && s.Title != null)
	                            {
	                                if (s.Title.IndexOf("φ") != -1)
	                                    _row.Cells.Add(new TableCell(new Paragraph(new Run(Params[5]))));
	                                else
	                                    _row.Cells.Add(new TableCell(new Paragraph(new Run(Params[1]))));
	                            }
	                            else _row.Cells.Add(new TableCell(new Paragraph(new Run(Params[1]))));
	                            _row.Cells[0].Style = _style;
	                            _row.Cells[1].Style = _style;
	                        }
	                        #endregion
                            // Reset for each table so a fill that was not cancelled keeps going;
                            // only Closing clears it again.
                            boStart = true;
                            try
                            {
                                IList<DataPoint> points = ((DataPointSeries)(LineSeries)s).Points;
                                // The progress bar tracks the current point index against the
                                // series' point count, and it is collapsed again when the loop
                                // ends or throws.
                                pbProgress.Value = 0;
                                pbProgress.Maximum = points.Count;
                                grProgress.Visibility = Visibility.Visible;
                                for (int j = 0; j < points.Count; j++)
                                {
                                    // Breaking here leaves a partial table, which is still added
                                    // to the document below.
                                    if (boStart == false)
                                        break;
                                    pbProgress.Value = j;
                                    
                                    var point = points[j];
                                    table.RowGroups[0].Rows.Add(new TableRow());
                                    _row = table.RowGroups[0].Rows[indexRow++];
                                    if (Params != null)
                                    {
                                        if (Params.Length > 2)
                                        {
                                            // The number format is Params[2] cut at its first
                                            // space, so "F3 mm" becomes "F3" and 1.23456 prints as
                                            // "1.235"; a space at position 0 is not cut. The
                                            // invariant culture keeps the decimal point regardless
                                            // of system settings.
                                            string d = Params[2].IndexOf(" ") > 0 ? Params[2].Remove(Params[2].IndexOf(" "), Params[2].Length - Params[2].IndexOf(" ")) : Params[2];
                                            _row.Cells.Add(new TableCell(new Paragraph(new Run(point.X.ToString(d, CultureInfo.InvariantCulture)))));
                                            _row.Cells.Add(new TableCell(new Paragraph(new Run(point.Y.ToString(d, CultureInfo.InvariantCulture)))));
                                        }
                                        else
                                        {
                                            // Without a format entry, the values print in the
                                            // default invariant-culture format.
                                            _row.Cells.Add(new TableCell(new Paragraph(new Run(point.X.ToString(CultureInfo.InvariantCulture)))));
                                            _row.Cells.Add(new TableCell(new Paragraph(new Run(point.Y.ToString(CultureInfo.InvariantCulture)))));
                                        }
                                        
                                        // Called once per data row, and only when Params is set.
                                        proc_func_const.proc.DoEvents(true);
                                    }
                                    _row.Cells[0].Style = _style;
                                    _row.Cells[1].Style = _style;
                                }
                                grProgress.Visibility = Visibility.Collapsed;
                            }
                            catch (Exception ex)
                            {
                                grProgress.Visibility = Visibility.Collapsed;
                            }

						    // Cell text is centred, and the table is appended after its caption
						    // paragraph.
						    table.TextAlignment = TextAlignment.Center;
						    flowDocument.Blocks.Add(table);
						}
					}
				}
			}
            // Skips the graph when the window is closing.
            if (boStart == false)
                return;
            if (PreviewGraph)
            {
                //создание графиков в формате XAML
                try
                {
                    // FileInfo on an empty path throws; that and any load or cast error inside
                    // this try is absorbed by the empty catch, so the document is produced without
                    // a graph.
                    var f = new FileInfo(PathXamlGraphFile_);
                    if (f.Exists == false)
                    {
                        return;
                    }
                    using (StreamReader sr = new StreamReader(f.FullName, System.Text.Encoding.GetEncoding("UTF-8")))
                    {
                        // The file must have a Canvas as its root element, which is then resized
                        // to the canvas size passed to the constructor.
                        Canvas canv = (Canvas)XamlReader.Load(XmlReader.Create(sr));
                        canv.Width = CanvasWidth;
                        canv.Height = CanvasHeight;
                        if (HorizontalGraph == false)
                        {
                            // Vertical mode turns the canvas 90 degrees counter-clockwise so a
                            // wide graph runs down the tall page; its laid-out width and height
                            // swap.
                            canv.LayoutTransform = new RotateTransform(-90);
                        }
                        // The viewbox starts at the full usable page, and one side is then shrunk
                        // so the scaled canvas keeps its proportions.
                        Viewbox viewbox = new Viewbox() { Child = canv, Stretch = Stretch.Uniform, Width = dwidthPage, Height = dheightPage };
                        //определение размеров картинки для сохранения пропорции при масштабировании
                        if (CanvasWidth / CanvasHeight > dheightPage / dwidthPage)
                        {
                            // This branch handles a canvas wider than 1074.24/745.92 ≈ 1.44. For
                            // 1000 x 500, horizontal mode sets the height to 745.92 * 500 / 1000 =
                            // 372.96, while vertical mode sets the width to 1074.24 * 500 / 1000 =
                            // 537.12 and keeps the full page height.
                            if (HorizontalGraph)
                            {
                                viewbox.Height = (dwidthPage * CanvasHeight) / CanvasWidth;
                            }
                            else
                            {
                                viewbox.Width = (dheightPage * CanvasHeight) / CanvasWidth;
                            }
                        }
                        else if (CanvasWidth / CanvasHeight < dwidthPage / dheightPage)
                        {
                            // This branch handles a canvas narrower than 745.92/1074.24 ≈ 0.69.
                            // For 400 x 800, horizontal mode sets the width to 1074.24 * 400 / 800
                            // = 537.12, and vertical mode sets the height to 745.92 * 400 / 800 =
                            // 372.96.
                            if (HorizontalGraph)
                            {
                                viewbox.Width = (dheightPage * CanvasWidth) / CanvasHeight;
                            }
                            else
                            {
                                viewbox.Height = (dwidthPage * CanvasWidth) / CanvasHeight;
                            }
                        }
                        else if (HorizontalGraph)
                        {
                            // Ratios between about 0.69 and 1.44 adjust only the height; for 800 x
                            // 600, horizontal mode gives 745.92 * 600 / 800 = 559.44.
                            viewbox.Height = (dwidthPage * CanvasHeight) / CanvasWidth;
                        }
                        else
                        {
                            // In vertical mode, 800 x 600 gives 745.92 * 800 / 600 = 994.56, which
                            // fits within the 1074.24 page height.
                            viewbox.Height = (dwidthPage * CanvasWidth) / CanvasHeight;
                        }

                        Figure figure = new Figure(new BlockUIContainer(viewbox));
                        figure.HorizontalAnchor = FigureHorizontalAnchor.PageCenter;
                        figure.VerticalAnchor = FigureVerticalAnchor.PageTop;
                        figure.Padding = new Thickness(0.0);
                        figure.Margin = new Thickness(0.0);
                        // BreakPageBefore puts the graph on its own page after the header and
                        // tables, centred at the page top.
                        flowDocument.Blocks.Add(new Paragraph(figure) { BreakPageBefore = true, Padding = new Thickness(0.0), Margin = new Thickness(0.0) });
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        // дополнительный метод, на основе данных FlowDocument создает поток XPS
        // в результате его работы получаем XPS-документ обладающий нужными нам данными        
        private void ConvertToXps(FlowDocument flowDocument)
        {
            // GetTempFileName creates an empty file, which is deleted so the XPS package is
            // created fresh at that unique path.
            string tmpFile = Path.GetTempFileName();
            if (File.Exists(tmpFile))
            {
                File.Delete(tmpFile);
            }
            var xpsDocument = new System.Windows.Xps.Packaging.XpsDocument(tmpFile, FileAccess.ReadWrite);
            // Writing through the document paginator splits the flow content into fixed pages,
            // using the page size, padding and column width set in FillWithData.
            System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(xpsDocument).Write(((IDocumentPaginatorSource)flowDocument).DocumentPaginator);
            // The fixed document sequence is taken from the package before it is closed, and
            // assigning it replaces what docViewer showed.
            docViewer.Document = xpsDocument.GetFixedDocumentSequence();
            xpsDocument.Close();
        }

        private void SingleColumnButt_Click(object sender, RoutedEventArgs e)
        {
            // Each toolbar handler shows the busy indicator first, changes one layout flag and
            // queues a rebuild; the queued build hides the indicator when it is done.
            busyDecorator.IsBusyIndicatorHidden = false;
            DoubleColumn = false;
            ReloadDocument();
        }

        private void DoubleColumnButt_Click(object sender, RoutedEventArgs e)
        {
            busyDecorator.IsBusyIndicatorHidden = false;
            DoubleColumn = true;
            ReloadDocument();
        }

        private void VerticalGraphButt_Click(object sender, RoutedEventArgs e)
        {
            busyDecorator.IsBusyIndicatorHidden = false;
            HorizontalGraph = false;
            ReloadDocument();
        }

        private void HorizontalGraphButt_Click(object sender, RoutedEventArgs e)
        {
            busyDecorator.IsBusyIndicatorHidden = false;
            HorizontalGraph = true;
            ReloadDocument();        
        }

        private void DisplayHeaderButt_Click(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as System.Windows.Controls.Primitives.ToggleButton;
            busyDecorator.IsBusyIndicatorHidden = false;
            if (checkbox != null)
            {
                // A null IsChecked (indeterminate state) counts as off; if the sender is not a
                // toggle button, the flag keeps its value but the document is still rebuilt.
                PreviewHeader = checkbox.IsChecked == true;
            }
            ReloadDocument();
        }

        private void DisplayTableButt_Click(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as System.Windows.Controls.Primitives.ToggleButton;
            busyDecorator.IsBusyIndicatorHidden = false;
            if (checkbox != null)
            {
                PreviewTable = checkbox.IsChecked == true;
            }
            ReloadDocument();
        }

        private void DisplayGraphButt_Click(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as System.Windows.Controls.Primitives.ToggleButton;
            busyDecorator.IsBusyIndicatorHidden = false;
            if (checkbox != null)
            {
                PreviewGraph = checkbox.IsChecked == true;
            }
            ReloadDocument();
        }
    }
}
