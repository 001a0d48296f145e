/*
 * Checks that the level line stays put when the Y zoom still contains it, and otherwise moves to
 * the new range's middle, with its label following.
 */
using common_sp.Graph;
using OxyPlot.Annotations;
using Xunit;

namespace Tests.P003
{
    public class ViewModelGraphTests
    {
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
