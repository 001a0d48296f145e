// Stand-in for WpfBulletGraph.BulletGraphWithLegend, an outside bullet-graph control that is not
// served here. 017's Indikator places it by name only and sets nothing on it, so a plain bar
// (a ProgressBar) stands in for the graph; there is no legend.
using System.Windows.Controls;

namespace WpfBulletGraph
{
    public class BulletGraphWithLegend : ProgressBar
    {
    }
}
