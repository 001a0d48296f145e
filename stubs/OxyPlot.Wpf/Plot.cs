// Stand-in for the OxyPlot.Wpf package (not served here; see README). The real package is a renderer; this plot control
// holds the PlotModel the program builds and answers the calls the program makes (model, axes reset, refresh, saving),
// but draws nothing: SaveBitmap writes the control as it is (a blank picture) and SaveXaml an empty Canvas.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    /// <summary>Plot control (stand-in): holds the model, draws nothing.</summary>
    public class Plot : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model", typeof(PlotModel), typeof(Plot), new PropertyMetadata(null, (d, e) => ((Plot)d).OnModelChanged()));

        // Properties that XAML binds on the plot (017 Oscil_IN1.xaml); the stand-in only keeps the values.
        public static readonly DependencyProperty TitleProperty = Register("Title");
        public static readonly DependencyProperty SubtitleProperty = Register("Subtitle");
        public static readonly DependencyProperty PlotTypeProperty = Register("PlotType");
        public static readonly DependencyProperty IsLegendVisibleProperty = Register("IsLegendVisible");
        public static readonly DependencyProperty LegendPlacementProperty = Register("LegendPlacement");
        public static readonly DependencyProperty LegendPositionProperty = Register("LegendPosition");
        public static readonly DependencyProperty LegendOrientationProperty = Register("LegendOrientation");
        public static readonly DependencyProperty LegendBackgroundProperty = Register("LegendBackground");
        public static readonly DependencyProperty LegendBorderProperty = Register("LegendBorder");
        public static readonly DependencyProperty LegendBorderThicknessProperty = Register("LegendBorderThickness");
        public static readonly DependencyProperty LegendTitleProperty = Register("LegendTitle");
        public static readonly DependencyProperty LegendSymbolMarginProperty = Register("LegendSymbolMargin");
        public static readonly DependencyProperty LegendMarginProperty = Register("LegendMargin");
        public static readonly DependencyProperty LegendPaddingProperty = Register("LegendPadding");
        public static readonly DependencyProperty LegendItemSpacingProperty = Register("LegendItemSpacing");
        public static readonly DependencyProperty SelectionModeProperty = Register("SelectionMode");

        private static DependencyProperty Register(string name)
        {
            return DependencyProperty.Register(name, typeof(object), typeof(Plot));
        }

        private PlotModel attachedModel;

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public object Title { get { return GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public object Subtitle { get { return GetValue(SubtitleProperty); } set { SetValue(SubtitleProperty, value); } }
        public object PlotType { get { return GetValue(PlotTypeProperty); } set { SetValue(PlotTypeProperty, value); } }
        public object IsLegendVisible { get { return GetValue(IsLegendVisibleProperty); } set { SetValue(IsLegendVisibleProperty, value); } }
        public object LegendPlacement { get { return GetValue(LegendPlacementProperty); } set { SetValue(LegendPlacementProperty, value); } }
        public object LegendPosition { get { return GetValue(LegendPositionProperty); } set { SetValue(LegendPositionProperty, value); } }
        public object LegendOrientation { get { return GetValue(LegendOrientationProperty); } set { SetValue(LegendOrientationProperty, value); } }
        public object LegendBackground { get { return GetValue(LegendBackgroundProperty); } set { SetValue(LegendBackgroundProperty, value); } }
        public object LegendBorder { get { return GetValue(LegendBorderProperty); } set { SetValue(LegendBorderProperty, value); } }
        public object LegendBorderThickness { get { return GetValue(LegendBorderThicknessProperty); } set { SetValue(LegendBorderThicknessProperty, value); } }
        public object LegendTitle { get { return GetValue(LegendTitleProperty); } set { SetValue(LegendTitleProperty, value); } }
        public object LegendSymbolMargin { get { return GetValue(LegendSymbolMarginProperty); } set { SetValue(LegendSymbolMarginProperty, value); } }
        public object LegendMargin { get { return GetValue(LegendMarginProperty); } set { SetValue(LegendMarginProperty, value); } }
        public object LegendPadding { get { return GetValue(LegendPaddingProperty); } set { SetValue(LegendPaddingProperty, value); } }
        public object LegendItemSpacing { get { return GetValue(LegendItemSpacingProperty); } set { SetValue(LegendItemSpacingProperty, value); } }
        public object SelectionMode { get { return GetValue(SelectionModeProperty); } set { SetValue(SelectionModeProperty, value); } }

        /// <summary>The model shown (the Model property, kept in a field so other threads can read it).</summary>
        public PlotModel ActualModel
        {
            get { return attachedModel; }
        }

        /// <summary>Updates the model's data (axes ranges; invalidate also re-reads the series' points). Any thread.</summary>
        public void RefreshPlot(bool invalidate)
        {
            var model = ActualModel;
            if (model != null)
                ((IPlotModel)model).Update(invalidate);
        }

        /// <summary>Resets every axis of the model to its set range and refreshes.</summary>
        public void ResetAllAxes()
        {
            var model = ActualModel;
            if (model != null)
                model.ResetAllAxes();
            RefreshPlot(false);
        }

        /// <summary>Saves the control as a PNG picture (stand-in: nothing is drawn on it). 0 means the control's size.</summary>
        public void SaveBitmap(string fileName, int width = 0, int height = 0, Brush background = null)
        {
            if (width <= 0) width = (int)ActualWidth;
            if (height <= 0) height = (int)ActualHeight;
            PngExporter.Export(ActualModel, fileName, width, height, background ?? Background);
        }

        /// <summary>Saves the plot as a XAML Canvas of the control's size (stand-in: the canvas is empty).</summary>
        public void SaveXaml(string fileName)
        {
            var canvas = new Canvas { Width = Math.Max(ActualWidth, 1), Height = Math.Max(ActualHeight, 1) };
            using (var sw = new StreamWriter(fileName, false, System.Text.Encoding.UTF8))
                XamlWriter.Save(canvas, sw);
        }

        private void OnModelChanged()
        {
            // The model keeps one view: it is attached here unless another plot already shows it.
            if (attachedModel != null && ReferenceEquals(attachedModel.PlotView, this))
                ((IPlotModel)attachedModel).AttachPlotView(null);
            attachedModel = Model;
            if (attachedModel != null && attachedModel.PlotView == null)
                ((IPlotModel)attachedModel).AttachPlotView(this);
            RefreshPlot(true);
        }

        // IPlotView: the model calls back here on InvalidatePlot.
        Model IView.ActualModel { get { return ActualModel; } }
        PlotModel IPlotView.ActualModel { get { return ActualModel; } }
        IController IView.ActualController { get { return null; } }
        OxyRect IView.ClientArea { get { return new OxyRect(0, 0, ActualWidth, ActualHeight); } }
        void IPlotView.InvalidatePlot(bool updateData) { RefreshPlot(updateData); }
        void IPlotView.HideTracker() { }
        void IPlotView.ShowTracker(TrackerHitResult trackerHitResult) { }
        void IPlotView.SetClipboardText(string text) { Clipboard.SetText(text); }
        void IView.SetCursorType(CursorType cursorType) { }
        void IView.HideZoomRectangle() { }
        void IView.ShowZoomRectangle(OxyRect rectangle) { }
    }

    /// <summary>PNG export (stand-in: writes a blank picture of the given size).</summary>
    public static class PngExporter
    {
        public static void Export(IPlotModel model, string fileName, int width, int height, Brush background = null)
        {
            if (width <= 0) width = 800;
            if (height <= 0) height = 500;
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
                dc.DrawRectangle(background ?? Brushes.White, null, new Rect(0, 0, width, height));
            var bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(visual);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            using (var fs = File.Create(fileName))
                encoder.Save(fs);
        }
    }

    /// <summary>XPS printing (stand-in: nothing is drawn, so nothing is printed).</summary>
    public static class XpsExporter
    {
        public static void Print(IPlotModel model, double width = double.NaN, double height = double.NaN)
        {
        }
    }

    /// <summary>Render context onto a WPF Canvas (stand-in: draws nothing on it).</summary>
    public class ShapesRenderContext : RenderContextBase
    {
        public ShapesRenderContext(Canvas canvas)
        {
        }

        public override void DrawLine(System.Collections.Generic.IList<ScreenPoint> points, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
        }

        public override void DrawPolygon(System.Collections.Generic.IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            return new OxySize(0, 0);
        }
    }
}
