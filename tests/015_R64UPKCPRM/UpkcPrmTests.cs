using System.IO;
using System.Linq;
using R64_UPKC_PRM;
using Xunit;

namespace Tests.P015
{
    public class UpkcPrmTests
    {
        // The panel saves Data after each check and 017 loads it back (LAST file, or one the user picks): values,
        // graphs and points come back into the records of their check numbers, over the defaults. A file of an older
        // version (< 1.2.10) asks the user first (MessageBoxEx), which needs WPF and isn't run here.
        [Fact]
        public void SavedProtocolLoadsBack()
        {
            string file = Path.GetTempFileName();
            var data = new UPKC_PRM_Param_and_Result();
            data.First(t => t.byNumberProv == 36).CollectionParam[2] = "12.5";
            var rec = data.First(t => t.byNumberProv == 9);
            rec.CollectionGraph[1] = "iVBORw0";
            rec.CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            Assert.True(data.Save(file));

            var loaded = new UPKC_PRM_Param_and_Result();
            loaded.First(t => t.byNumberProv == 0).CollectionParam[0] = "stale";
            Assert.True(loaded.Load(file));
            File.Delete(file);

            Assert.Equal("12.5", loaded.First(t => t.byNumberProv == 36).CollectionParam[2]);
            var back = loaded.First(t => t.byNumberProv == 9);
            Assert.Equal("iVBORw0", back.CollectionGraph[1]);
            Assert.Equal(new System.Windows.Point(1000, -3.5), back.CollectionPoints.Single());
            Assert.Equal(data.Count, loaded.Count);
            Assert.Equal("P0_1", loaded.First(t => t.byNumberProv == 0).CollectionParam[0]);
        }

        // A point without graphs is saved with an empty GRAPH_PARAM element; its curve points, written after it, come back.
        [Fact]
        public void PointsAfterEmptyGraphSectionLoadBack()
        {
            string file = Path.GetTempFileName();
            var data = new UPKC_PRM_Param_and_Result();
            data.First(t => t.byNumberProv == 10).CollectionPoints.Add(new System.Windows.Point(500, 2.5));
            Assert.True(data.Save(file));

            var loaded = new UPKC_PRM_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);

            Assert.Equal(new System.Windows.Point(500, 2.5), loaded.First(t => t.byNumberProv == 10).CollectionPoints.Single());
        }
    }
}
