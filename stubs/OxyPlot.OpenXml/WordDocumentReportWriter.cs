// Stand-in for the OxyPlot.OpenXml package, which the package registry here does not serve.
// WordDocumentReportWriter writes an OxyPlot.Reporting report to a .docx through DocumentFormat.OpenXml:
// headers, paragraphs, tables with their captions, and each plot as a PNG drawn with System.Drawing.
namespace OxyPlot.OpenXml
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;
    using OxyPlot.Reporting;
    using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
    using A = DocumentFormat.OpenXml.Drawing;
    using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
    using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
    using SD = System.Drawing;

    public class WordDocumentReportWriter : IReportWriter, IDisposable
    {
        private readonly WordprocessingDocument doc;
        private readonly Body body = new Body();
        private ReportStyle style;
        private uint imageId;

        public WordDocumentReportWriter(string file)
        {
            doc = WordprocessingDocument.Create(file, WordprocessingDocumentType.Document);
            doc.AddMainDocumentPart().Document = new Document(body);
        }

        public void WriteReport(Report report, ReportStyle reportStyle)
        {
            // Only the caption numbering reads reportStyle here; headings and body text get fixed
            // bold and font sizes, whereas the OxyPlot.OpenXml package turns the report style into
            // Word paragraph styles.
            style = reportStyle;
            report.Write(this);
        }

        public void Save()
        {
            doc.MainDocumentPart.Document.Save();
        }

        public void Dispose()
        {
            doc.Dispose();
        }

        private void Text(string text, bool bold = false, int halfPoints = 22, bool center = false)
        {
            var rp = new RunProperties(new FontSize { Val = halfPoints.ToString() });
            if (bold) rp.Append(new Bold());
            var p = new Paragraph(new Run(rp, new Text(text ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve }));
            if (center) p.PrependChild(new ParagraphProperties(new Justification { Val = JustificationValues.Center }));
            body.Append(p);
        }

        public void WriteHeader(OxyPlot.Reporting.Header h)
        {
            Text(h.ToString(), true, Math.Max(24, 40 - 4 * h.Level));
        }

        public void WriteParagraph(OxyPlot.Reporting.Paragraph p)
        {
            Text(p.Text);
        }

        public void WriteEquation(Equation equation)
        {
            Text(equation.Content, false, 22, true);
        }

        public void WriteDrawing(DrawingFigure d)
        {
            Text(d.GetFullCaption(style), false, 20, true);
        }

        public void WriteTable(OxyPlot.Reporting.Table t)
        {
            if (t.Caption != null) Text(t.GetFullCaption(style), false, 20);
            var b = new EnumValue<BorderValues>(BorderValues.Single);
            var table = new DocumentFormat.OpenXml.Wordprocessing.Table(new TableProperties(new TableBorders(
                new TopBorder { Val = b, Size = 4 }, new BottomBorder { Val = b, Size = 4 }, new LeftBorder { Val = b, Size = 4 },
                new RightBorder { Val = b, Size = 4 }, new InsideHorizontalBorder { Val = b, Size = 4 }, new InsideVerticalBorder { Val = b, Size = 4 })));
            foreach (var row in t.Rows)
            {
                var tr = new DocumentFormat.OpenXml.Wordprocessing.TableRow();
                foreach (var c in row.Cells)
                {
                    var rp = new RunProperties();
                    if (row.IsHeader) rp.Append(new Bold());
                    tr.Append(new DocumentFormat.OpenXml.Wordprocessing.TableCell(new Paragraph(
                        new ParagraphProperties(new Justification { Val = JustificationValues.Center }), new Run(rp, new Text(c.Content ?? string.Empty)))));
                }
                table.Append(tr);
            }
            body.Append(table);
        }

        public void WriteImage(OxyPlot.Reporting.Image i)
        {
            if (!File.Exists(i.Source)) return;
            using (var bmp = new SD.Bitmap(i.Source))
                AddPicture(File.ReadAllBytes(i.Source), bmp.Width, bmp.Height);
            Text(i.GetFullCaption(style), false, 20, true);
        }

        public void WritePlot(PlotFigure plot)
        {
            int w = (int)plot.Width, h = (int)plot.Height;
            using (var bmp = new SD.Bitmap(w, h))
            using (var ms = new MemoryStream())
            {
                using (var g = SD.Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SD.Drawing2D.SmoothingMode.AntiAlias;
                    g.Clear(SD.Color.White);
                    ((IPlotModel)plot.PlotModel).Update(true);
                    ((IPlotModel)plot.PlotModel).Render(new GraphicsRenderContext(g), w, h);
                }
                bmp.Save(ms, SD.Imaging.ImageFormat.Png);
                AddPicture(ms.ToArray(), w, h);
            }
            Text(plot.GetFullCaption(style), false, 20, true);
        }

        private void AddPicture(byte[] png, int w, int h)
        {
            var part = doc.MainDocumentPart.AddImagePart(ImagePartType.Png);
            using (var ms = new MemoryStream(png)) part.FeedData(ms);
            string rid = doc.MainDocumentPart.GetIdOfPart(part);
            uint id = ++imageId;
            // 6 inches wide at most, in EMU (914400 per inch); the height keeps the aspect ratio.
            long cx = Math.Min(w * 9525L, 6 * 914400L), cy = cx * h / Math.Max(1, w);
            var graphic = new A.Graphic(new A.GraphicData(new PIC.Picture(
                new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = id, Name = "plot" + id + ".png" }, new PIC.NonVisualPictureDrawingProperties()),
                new PIC.BlipFill(new A.Blip { Embed = rid }, new A.Stretch(new A.FillRectangle())),
                new PIC.ShapeProperties(new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = cx, Cy = cy }),
                    new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
            { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" });
            var inline = new DW.Inline(new DW.Extent { Cx = cx, Cy = cy }, new DW.DocProperties { Id = id, Name = "Picture " + id }, graphic)
            { DistanceFromTop = 0U, DistanceFromBottom = 0U, DistanceFromLeft = 0U, DistanceFromRight = 0U };
            body.Append(new Paragraph(new ParagraphProperties(new Justification { Val = JustificationValues.Center }), new Run(new Drawing(inline))));
        }

        /// <summary>Draws a plot model on a System.Drawing surface (lines, polygons, text).</summary>
        private class GraphicsRenderContext : RenderContextBase
        {
            private readonly SD.Graphics g;

            public GraphicsRenderContext(SD.Graphics g)
            {
                this.g = g;
            }

            private static SD.Color C(OxyColor c) => SD.Color.FromArgb(c.A, c.R, c.G, c.B);

            private static SD.PointF[] P(IList<ScreenPoint> pts) => pts.Select(p => new SD.PointF((float)p.X, (float)p.Y)).ToArray();

            private static SD.Pen Pen(OxyColor c, double t, double[] dash)
            {
                var pen = new SD.Pen(C(c), (float)t);
                if (dash != null && dash.Length > 0) pen.DashPattern = dash.Select(d => (float)Math.Max(d, 0.1)).ToArray();
                return pen;
            }

            public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
            {
                if (points.Count < 2 || stroke.IsInvisible() || thickness <= 0) return;
                using (var pen = Pen(stroke, thickness, dashArray)) g.DrawLines(pen, P(points));
            }

            public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
            {
                if (points.Count < 2) return;
                var pts = P(points);
                if (fill.IsVisible()) using (var br = new SD.SolidBrush(C(fill))) g.FillPolygon(br, pts);
                if (stroke.IsVisible() && thickness > 0) using (var pen = Pen(stroke, thickness, dashArray)) g.DrawPolygon(pen, pts);
            }

            public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate,
                HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
            {
                if (string.IsNullOrEmpty(text)) return;
                using (var font = new SD.Font(fontFamily ?? "Arial", (float)(fontSize > 0 ? fontSize : 12) * 0.75f, fontWeight >= 700 ? SD.FontStyle.Bold : SD.FontStyle.Regular))
                using (var br = new SD.SolidBrush(C(fill)))
                {
                    var size = g.MeasureString(text, font);
                    float dx = halign == HorizontalAlignment.Center ? -size.Width / 2 : halign == HorizontalAlignment.Right ? -size.Width : 0;
                    float dy = valign == VerticalAlignment.Middle ? -size.Height / 2 : valign == VerticalAlignment.Bottom ? -size.Height : 0;
                    var state = g.Save();
                    g.TranslateTransform((float)p.X, (float)p.Y);
                    g.RotateTransform((float)rotate);
                    g.DrawString(text, font, br, dx, dy);
                    g.Restore(state);
                }
            }

            public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
            {
                if (string.IsNullOrEmpty(text)) return OxySize.Empty;
                using (var font = new SD.Font(fontFamily ?? "Arial", (float)(fontSize > 0 ? fontSize : 12) * 0.75f))
                {
                    var s = g.MeasureString(text, font);
                    return new OxySize(s.Width, s.Height);
                }
            }

            public override bool SetClip(OxyRect rect)
            {
                g.SetClip(new SD.RectangleF((float)rect.Left, (float)rect.Top, (float)rect.Width, (float)rect.Height));
                return true;
            }

            public override void ResetClip()
            {
                g.ResetClip();
            }
        }
    }
}
