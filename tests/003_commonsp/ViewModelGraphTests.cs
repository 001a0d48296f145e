using System.Linq;
using common_sp.Graph;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xunit;

namespace Tests.P003
{
    public class ViewModelGraphTests
    {
        [Fact]
        public void ModelHoldsYThenXAxisThreeSeriesAndTheLevelLine()
        {
            var model = new ViewModel_Graph().Model;

            Assert.Equal(AxisPosition.Left, model.Axes[0].Position);
            Assert.Equal(AxisPosition.Bottom, model.Axes[1].Position);
            Assert.Equal(0, model.Axes[1].Minimum);
            Assert.Equal(3, model.Series.OfType<LineSeries>().Count());
            var la = (LineAnnotation)model.Annotations[0];
            Assert.Equal(LineAnnotationType.Horizontal, la.Type);
            Assert.Equal(0.0.ToString("0.00 ось Y"), la.Text);
        }

        [Fact]
        public void LevelLineOutsideTheNewYRangeMovesToItsMiddle()
        {
            var model = new ViewModel_Graph().Model;
            var la = (LineAnnotation)model.Annotations[0];
            la.Y = 5;

            model.Axes[0].Zoom(0, 10);
            Assert.Equal(5, la.Y);
            model.Axes[0].Zoom(20, 30);

            Assert.Equal(25, la.Y);
            Assert.Equal(25.0.ToString("0.00 ось Y"), la.Text);
        }
    }
}
