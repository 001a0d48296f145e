using System.IO;
using System.Linq;
using R64_PVZL;
using Xunit;

namespace Tests.P012
{
    // The check windows and check_27's bandwidth (oxypGraph_Control.GetParam lives in a WPF UserControl) need
    // PresentationFramework; what the panel rests on is tested here.
    public class PvzlTests
    {
        // The panel saves Data after each check and 017 loads it back (LAST.PVZL, or a file the user picks): values,
        // graphs and points come back into the records of their check numbers; a file of an older version
        // (< 1.2.10) asks the user first (MessageBoxEx), which needs WPF and isn't run here.
        [Fact]
        public void SavedProtocolLoadsBack()
        {
            string file = Path.GetTempFileName();
            var data = new PVZL_Param_and_Result();
            var rec = data.First(t => t.byNumberProv == 27);
            rec.CollectionParam[4] = "2750";
            rec.CollectionGraph[1] = "iVBORw0";
            rec.CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            Assert.True(data.Save(file));

            var loaded = new PVZL_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);

            var back = loaded.First(t => t.byNumberProv == 27);
            Assert.Equal("2750", back.CollectionParam[4]);
            Assert.Equal("iVBORw0", back.CollectionGraph[1]);
            Assert.Equal(new System.Windows.Point(1000, -3.5), back.CollectionPoints.Single());
            Assert.Equal(data.Count, loaded.Count);
        }

        // Two records carry check number 15 (the listed 15 and the first number counted from 15): each file block
        // comes back into its own record, so the second one's defaults don't overwrite the first one's values.
        [Fact]
        public void RecordsSharingNumber15LoadIntoTheirOwn()
        {
            string file = Path.GetTempFileName();
            var data = new PVZL_Param_and_Result();
            data.First(t => t.byNumberProv == 15).CollectionParam[0] = "1500";
            Assert.True(data.Save(file));

            var loaded = new PVZL_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);

            Assert.Equal("1500", loaded.First(t => t.byNumberProv == 15).CollectionParam[0]);
        }

        // A record without graphs is saved with an empty GRAPH_PARAM element; its points, written after it, come back.
        [Fact]
        public void PointsAfterEmptyGraphSectionLoadBack()
        {
            string file = Path.GetTempFileName();
            var data = new PVZL_Param_and_Result();
            data.First(t => t.byNumberProv == 20).CollectionPoints.Add(new System.Windows.Point(500, 2.5));
            Assert.True(data.Save(file));

            var loaded = new PVZL_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);

            Assert.Equal(new System.Windows.Point(500, 2.5), loaded.First(t => t.byNumberProv == 20).CollectionPoints.Single());
        }
    }
}
