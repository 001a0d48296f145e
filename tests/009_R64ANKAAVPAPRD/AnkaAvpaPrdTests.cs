using System.IO;
using System.Linq;
using R64_ANKA_AVPA_PRD;
using Xunit;

namespace Tests.P009
{
    public class AnkaAvpaPrdTests
    {
        // The panel saves Data after each check and 017 loads it back (LAST.ANKA_AVPA_PRD, or a file the user picks):
        // values, graphs and points come back into the records of their check numbers; a file of an older version
        // (< 1.2.10) asks the user first (MessageBoxEx), which needs WPF and isn't run here.
        [Fact]
        public void SavedProtocolLoadsBack()
        {
            string file = Path.GetTempFileName();
            var data = new ANKA_AVPA_PRD_Param_and_Result();
            var rec = data.First(t => t.byNumberProv == 33);
            rec.CollectionParam[2] = "12.5";
            rec.CollectionGraph[1] = "iVBORw0";
            rec.CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            Assert.True(data.Save(file));

            var loaded = new ANKA_AVPA_PRD_Param_and_Result();
            loaded.First(t => t.byNumberProv == 18).CollectionParam[0] = "stale";
            Assert.True(loaded.Load(file));
            File.Delete(file);

            var back = loaded.First(t => t.byNumberProv == 33);
            Assert.Equal("12.5", back.CollectionParam[2]);
            Assert.Equal("iVBORw0", back.CollectionGraph[1]);
            Assert.Equal(new System.Windows.Point(1000, -3.5), back.CollectionPoints.Single());
            Assert.Equal(data.Count, loaded.Count);
            Assert.NotEqual("stale", loaded.First(t => t.byNumberProv == 18).CollectionParam[0]);
        }

        // Save writes a section with no entries as an empty element; the section after it still loads: graphs of a
        // record without values, points of a record without graphs.
        [Fact]
        public void EmptySectionDoesNotHideTheNextOne()
        {
            string file = Path.GetTempFileName();
            var data = new ANKA_AVPA_PRD_Param_and_Result();
            var noValues = data.First(t => t.byNumberProv == 33);
            noValues.CollectionParam.Clear();
            noValues.CollectionGraph.Clear();
            noValues.CollectionGraph.Add("iVBORw0");
            var noGraphs = data.First(t => t != noValues);
            noGraphs.CollectionGraph.Clear();
            noGraphs.CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            Assert.True(data.Save(file));

            var loaded = new ANKA_AVPA_PRD_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);
            Assert.Equal(new[] { "iVBORw0" }, loaded.First(t => t.byNumberProv == 33).CollectionGraph.Cast<string>());
            Assert.Equal(new System.Windows.Point(1000, -3.5), loaded[data.IndexOf(noGraphs)].CollectionPoints.Single());
        }

        // A check keeps row bNum of its table in slots k*(bNum-1)+1..k*bNum of its record, and GetParamProverka writes only
        // the slots the record holds: a row past the record's count loses its results.
        [Fact]
        public void EveryTableRowFitsTheRecordOfItsCheck()
        {
            var data = new ANKA_AVPA_PRD_Param_and_Result();
            int[] freq = Enumerable.Range(0, 19).Select(i => 1140 + 120 * i).ToArray();
            var t19 = new ANKA_AVPA_PRD_Param_Check_19_R(); t19.AddElements(freq, 14);
            var t20 = new ANKA_AVPA_PRD_Param_Check_20_R(); t20.AddElements(freq, 18);
            var t21 = new ANKA_AVPA_PRD_Param_Check_21_R(); t21.AddElements(freq, 18);
            var t25 = new ANKA_AVPA_PRD_Param_Check_25_R(); t25.AddElements(freq, 14);
            var t28 = new ANKA_AVPA_PRD_Param_check_28_R(); t28.AddElements(freq);
            var t06 = new ANKA_AVPA_PRD_Param_Check_06_R(); t06.AddElements(freq);
            var used = new (uint n, int k, int rows)[]
            {
                (18, 2, t19.Max(r => r.bNum)), (19, 2, t20.Max(r => r.bNum)), (20, 3, t21.Max(r => r.bNum)),
                (24, 3, t25.Max(r => r.bNum)), (27, 2, t28.Max(r => r.bNum)), (5, 3, t06.Max(r => r.bNum)),
                (3, 4, new ANKA_AVPA_PRD_Param_Check_04().Max(r => r.bNum)),
                (305, 4, new ANKA_AVPA_PRD_Param_Check_0405().Max(r => r.bNum)),
            };
            foreach (var (n, k, rows) in used)
                Assert.True(k * rows <= data.Single(t => t.byNumberProv == n).CollectionParam.Count, "check " + n);
        }

        // check_25 builds its table with AddElements(CommandFreq, CountCommands); CheckMain keeps command n at index n + 1.
        [Fact]
        public void CommandDurationRowsHoldTheirCommandsTone()
        {
            int[] freq = Enumerable.Range(0, 19).Select(i => 1140 + 120 * i).ToArray();
            var t25 = new ANKA_AVPA_PRD_Param_Check_25_R(); t25.AddElements(freq, 14);
            Assert.Equal(new[] { "1380", "2940" }, new[] { t25[0].Col_2, t25[13].Col_2 });
        }
    }
}
