// Stand-in for WpfBulletGraph.BulletGraphWithLegend, an outside bullet-graph control that is not
// served here. A plain bar (a ProgressBar) stands in for the graph: GraphRange is its maximum and
// FeaturedMeasure its value; the comparative mark, the qualitative bands, legend and units are kept
// as plain values and not drawn.
using System.Collections.Generic;
using System.Windows.Controls;

namespace WpfBulletGraph
{
    public class BulletGraphWithLegend : ProgressBar
    {
        public class QualitativeRange
        {
            public double Maximum { get; set; }
        }

        public List<QualitativeRange> QualitativeRanges { get; } = new List<QualitativeRange> { new QualitativeRange(), new QualitativeRange(), new QualitativeRange() };
        public double GraphRange { get => Maximum; set => Maximum = value; }
        public double FeaturedMeasure { get => Value; set => Value = value; }
        public double ComparativeMeasure { get; set; }
        public string Legend { get; set; }
        public string Units { get; set; }
    }
}
