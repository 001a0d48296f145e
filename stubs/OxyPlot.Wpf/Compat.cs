// Compatibility piece beside the OxyPlot.Wpf stand-in: the program was written against an older OxyPlot API that is
// called in hundreds of places; these few members forward the old names to OxyPlot.Core 2.0.0 (see README).
using System.Runtime.CompilerServices;

namespace OxyPlot
{
    /// <summary>Old names of the annotation text alignments (now OxyPlot.VerticalAlignment).</summary>
    public static class VerticalTextAlign
    {
        public const VerticalAlignment Top = VerticalAlignment.Top;
        public const VerticalAlignment Middle = VerticalAlignment.Middle;
        public const VerticalAlignment Bottom = VerticalAlignment.Bottom;
    }

    /// <summary>Old names of the annotation text alignments (now OxyPlot.HorizontalAlignment).</summary>
    public static class HorizontalTextAlign
    {
        public const HorizontalAlignment Left = HorizontalAlignment.Left;
        public const HorizontalAlignment Center = HorizontalAlignment.Center;
        public const HorizontalAlignment Right = HorizontalAlignment.Right;
    }
}

// The extensions stand in namespace OxyPlot.Annotations, which every part using OxyPlot imports through its csproj
// (<Using Include="OxyPlot.Annotations" />), so they are found also in files without `using OxyPlot;`.
namespace OxyPlot.Annotations
{
    public static class PlotModelCompat
    {
        /// <summary>Old name of PlotModel.InvalidatePlot.</summary>
        public static void RefreshPlot(this PlotModel model, bool updateData)
        {
            model.InvalidatePlot(updateData);
        }

        private static readonly ConditionalWeakTable<PlotModel, object> busy = new ConditionalWeakTable<PlotModel, object>();

        extension(PlotModel model)
        {
            /// <summary>The program's "measurement running" flag carried with the model (no OxyPlot member).</summary>
            public bool boBusy
            {
                get
                {
                    object value;
                    return busy.TryGetValue(model, out value) && (bool)value;
                }
                set
                {
                    busy.Remove(model);
                    busy.Add(model, value);
                }
            }
        }
    }

    public static class AnnotationCompat
    {
        extension(Annotation annotation)
        {
            /// <summary>Old Annotation.Text: now a member of the text-bearing annotations.</summary>
            public string Text
            {
                get { return ((TextualAnnotation)annotation).Text; }
                set { ((TextualAnnotation)annotation).Text = value; }
            }
        }
    }
}
