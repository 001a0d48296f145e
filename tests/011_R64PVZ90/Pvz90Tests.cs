using System.IO;
using System.Linq;
using R64_PVZ_90;
using Xunit;

namespace Tests.P011
{
    // The check windows need PresentationFramework; what the panel and the checks rest on is tested here.
    public class Pvz90Tests
    {
        // The panel saves Data after each check and 017 loads it back (LAST.PVZ_90, or a file the user picks): values,
        // graphs and points come back into the records of their check numbers, the tabs' records (+100/+200) apart; a
        // file of an older version (< 1.2.10) asks the user first (MessageBoxEx), which needs WPF and isn't run here.
        [Fact]
        public void SavedProtocolLoadsBack()
        {
            string file = Path.GetTempFileName();
            var data = new PVZ_90_Param_and_Result();
            var rec = data.First(t => t.byNumberProv == 204);
            rec.CollectionParam[2] = "12.5";
            rec.CollectionGraph[1] = "iVBORw0";
            rec.CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            Assert.True(data.Save(file));

            var loaded = new PVZ_90_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);

            var back = loaded.First(t => t.byNumberProv == 204);
            Assert.Equal("12.5", back.CollectionParam[2]);
            Assert.Equal("iVBORw0", back.CollectionGraph[1]);
            Assert.Equal(new System.Windows.Point(1000, -3.5), back.CollectionPoints.Single());
            Assert.Equal(data.Count, loaded.Count);
            Assert.NotEqual("12.5", loaded.First(t => t.byNumberProv == 4).CollectionParam[2]);
        }

        // Init lists check number 15 twice (Tакт ПА, then the calibration file version); each record loads back into its own.
        [Fact]
        public void BothRecordsOfCheck15LoadBack()
        {
            string file = Path.GetTempFileName();
            var data = new PVZ_90_Param_and_Result();
            data.Where(t => t.byNumberProv == 15).ElementAt(0).CollectionParam[2] = "12.5";
            data.Where(t => t.byNumberProv == 15).ElementAt(1).CollectionParam[0] = "2.1";
            Assert.True(data.Save(file));

            var loaded = new PVZ_90_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);

            Assert.Equal("12.5", loaded.Where(t => t.byNumberProv == 15).ElementAt(0).CollectionParam[2]);
            Assert.Equal("2.1", loaded.Where(t => t.byNumberProv == 15).ElementAt(1).CollectionParam[0]);
        }

        // Save writes a section with no entries as an empty element (<GRAPH_PARAM Count_Param="0" />); the section after
        // it still loads: points of a record without graphs, curve 2 of a record without curve 1.
        [Fact]
        public void EmptySectionDoesNotHideTheNextOne()
        {
            string file = Path.GetTempFileName();
            var data = new PVZ_90_Param_and_Result();
            data.First(t => t.byNumberProv == 13).CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            data.First(t => t.byNumberProv == 204).CollectionPoints2.Add(new System.Windows.Point(1500, 2));
            Assert.True(data.Save(file));

            var loaded = new PVZ_90_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);

            Assert.Equal(new System.Windows.Point(1000, -3.5), loaded.First(t => t.byNumberProv == 13).CollectionPoints.Single());
            Assert.Equal(new System.Windows.Point(1500, 2), loaded.First(t => t.byNumberProv == 204).CollectionPoints2.Single());
        }

        // check_30 is a form over this table: row k (0-based) keeps its mark, value and note in Param(3k+1..3k+3) of
        // record 29 (29.html shows them): every row needs its three slots in the record.
        [Fact]
        public void GainDistributionTableFitsTheRecordOfItsCheck()
        {
            var rows = new PVZ_90_Param_check_30_R();
            rows.AddElements(null);
            Assert.True(3 * rows.Count <= new PVZ_90_Param_and_Result().Single(t => t.byNumberProv == 29).CollectionParam.Count);
        }
    }
}
