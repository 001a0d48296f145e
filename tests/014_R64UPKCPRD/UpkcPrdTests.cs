using System.IO;
using System.Linq;
using R64_UPKC_PRD;
using Xunit;

namespace Tests.P014
{
    public class UpkcPrdTests
    {
        // The panel saves Data after each check and 017 loads it back (LAST file, or one the user picks): values,
        // graphs and points come back into the records of their check numbers, over the defaults. A file of an older
        // version (< 1.2.10) asks the user first (MessageBoxEx), which needs WPF and isn't run here.
        [Fact]
        public void SavedProtocolLoadsBack()
        {
            string file = Path.GetTempFileName();
            var data = new UPKC_PRD_Param_and_Result();
            data.First(t => t.byNumberProv == 20).CollectionParam[2] = "12.5";
            var rec = data.First(t => t.byNumberProv == 4);
            rec.CollectionGraph[1] = "iVBORw0";
            rec.CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            Assert.True(data.Save(file));

            var loaded = new UPKC_PRD_Param_and_Result();
            loaded.First(t => t.byNumberProv == 0).CollectionParam[0] = "stale";
            Assert.True(loaded.Load(file));
            File.Delete(file);

            Assert.Equal("12.5", loaded.First(t => t.byNumberProv == 20).CollectionParam[2]);
            var back = loaded.First(t => t.byNumberProv == 4);
            Assert.Equal("iVBORw0", back.CollectionGraph[1]);
            Assert.Equal(new System.Windows.Point(1000, -3.5), back.CollectionPoints.Single());
            Assert.Equal(data.Count, loaded.Count);
            Assert.Equal("P0_1", loaded.First(t => t.byNumberProv == 0).CollectionParam[0]);
        }

        // A section with nothing in it is saved as an empty element: point 4 without parameters, point 20 (no
        // graphs) with a curve point. The sections after the empty one still load into their point.
        [Fact]
        public void EmptySectionLeavesTheNextSectionsOfItsPoint()
        {
            string file = Path.GetTempFileName();
            var data = new UPKC_PRD_Param_and_Result();
            var rec = data.First(t => t.byNumberProv == 4);
            rec.CollectionParam.Clear();
            rec.CollectionGraph[0] = "iVBORw0";
            data.First(t => t.byNumberProv == 20).CollectionPoints.Add(new System.Windows.Point(2, 3));
            Assert.True(data.Save(file));

            var loaded = new UPKC_PRD_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);

            Assert.Equal("iVBORw0", loaded.First(t => t.byNumberProv == 4).CollectionGraph[0]);
            Assert.Equal(new System.Windows.Point(2, 3), loaded.First(t => t.byNumberProv == 20).CollectionPoints.Single());
        }

        // A point without its curve section, followed by another point: the load reads on past both and ends.
        [Fact]
        public void PointWithoutCurveSectionLetsTheLoadEnd()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<RETOM-HF64><Info SoftwareVersion=\"1.3.10\" /><PROVERKI COUNT_PUNKT=\"2\">"
                + "<PUNKT N=\"0\" N_P=\"0\"><VAR_PARAM Count_Param=\"1\"><Param Num_P=\"0\" DATA=\"5\" /></VAR_PARAM><GRAPH_PARAM Count_Param=\"0\" /></PUNKT>"
                + "<PUNKT N=\"1\" N_P=\"20\"><VAR_PARAM Count_Param=\"1\"><Param Num_P=\"0\" DATA=\"12.5\" /></VAR_PARAM><GRAPH_PARAM Count_Param=\"0\" />"
                + "<GRAPH_POINTS_PARAM Count_Param=\"0\" /></PUNKT></PROVERKI></RETOM-HF64>");

            var loaded = new UPKC_PRD_Param_and_Result();
            var load = System.Threading.Tasks.Task.Run(() => loaded.Load(file));
            Assert.True(load.Wait(10000));
            File.Delete(file);

            Assert.True(load.Result);
            Assert.Equal("12.5", loaded.First(t => t.byNumberProv == 20).CollectionParam[0]);
        }

        // check_20 builds its table with AddElements(CommandFreq, CountCommands + 4) and keeps row bNum in slots
        // 4*bNum-3..4*bNum of record 5: every row, for the 32 commands of the largest post, needs its slots there.
        [Fact]
        public void ControlSignalTableFitsTheRecordOfItsCheck()
        {
            var t20 = new UPKC_PRD_Param_Check_20_R();
            t20.AddElements(null, 32 + 4);
            Assert.True(4 * t20.Max(r => r.bNum) <= new UPKC_PRD_Param_and_Result().First(t => t.byNumberProv == 5).CollectionParam.Count);
        }
    }
}
