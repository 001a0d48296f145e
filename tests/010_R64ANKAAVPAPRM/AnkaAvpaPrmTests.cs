using System.IO;
using System.Linq;
using R64_ANKA_AVPA_PRM;
using Xunit;

namespace Tests.P010
{
    public class AnkaAvpaPrmTests
    {
        // The panel saves Data after each check and 017 loads it back (LAST.ANKA_AVPA_PRM, or a file the user picks):
        // values, graphs and points come back into the records of their check numbers; a file of an older version
        // (< 1.2.10) asks the user first (MessageBoxEx), which needs WPF and isn't run here.
        [Fact]
        public void SavedProtocolLoadsBack()
        {
            string file = Path.GetTempFileName();
            var data = new ANKA_AVPA_PRM_Param_and_Result();
            var rec = data.First(t => t.byNumberProv == 33);
            rec.CollectionParam[2] = "12.5";
            rec.CollectionGraph[1] = "iVBORw0";
            rec.CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            Assert.True(data.Save(file));

            var loaded = new ANKA_AVPA_PRM_Param_and_Result();
            loaded.First(t => t.byNumberProv == 23).CollectionParam[0] = "stale";
            Assert.True(loaded.Load(file));
            File.Delete(file);

            var back = loaded.First(t => t.byNumberProv == 33);
            Assert.Equal("12.5", back.CollectionParam[2]);
            Assert.Equal("iVBORw0", back.CollectionGraph[1]);
            Assert.Equal(new System.Windows.Point(1000, -3.5), back.CollectionPoints.Single());
            Assert.Equal(data.Count, loaded.Count);
            Assert.NotEqual("stale", loaded.First(t => t.byNumberProv == 23).CollectionParam[0]);
        }

        // Save writes a section with no entries as an empty element (<VAR_PARAM Count_Param="0" />); the section after it
        // still loads: graphs of a record without values, points of a record without graphs.
        [Fact]
        public void EmptySectionDoesNotHideTheNextOne()
        {
            string file = Path.GetTempFileName();
            var data = new ANKA_AVPA_PRM_Param_and_Result();
            var noValues = data.First(t => t.byNumberProv == 33);
            noValues.CollectionParam.Clear();
            noValues.CollectionGraph[1] = "iVBORw0";
            data.First(t => t.byNumberProv == 36).CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            Assert.True(data.Save(file));

            var loaded = new ANKA_AVPA_PRM_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);

            Assert.Equal("iVBORw0", loaded.First(t => t.byNumberProv == 33).CollectionGraph[1]);
            Assert.Equal(new System.Windows.Point(1000, -3.5), loaded.First(t => t.byNumberProv == 36).CollectionPoints.Single());
        }

        // A check keeps row bNum of its table in slots k*(bNum-1)+1..k*bNum of its record, and GetParamProverka writes only
        // the slots the record holds: a row past the record's count loses its results.
        [Fact]
        public void EveryTableRowFitsTheRecordOfItsCheck()
        {
            var data = new ANKA_AVPA_PRM_Param_and_Result();
            // CheckMain's 15 tones (CountCommands 14); check_24 lists CountCommands + 1 of them, the others CountCommands.
            int[] freq = Enumerable.Range(0, 15).Select(i => i == 14 ? 3120 : 1380 + 120 * i).ToArray();
            var t24 = new ANKA_AVPA_PRM_Param_Check_24_R(); t24.AddElements(freq, 15);
            var t25 = new ANKA_AVPA_PRM_Param_Check_25_R(); t25.AddElements(freq, 14);
            var t26 = new ANKA_AVPA_PRM_Param_check_26_R(); t26.AddElements(freq, 14);
            var t27 = new ANKA_AVPA_PRM_Param_check_27_R(); t27.AddElements(freq, 14);
            var t28 = new ANKA_AVPA_PRM_Param_check_28_R(); t28.AddElements(freq, 14);
            var t37 = new ANKA_AVPA_PRM_Param_Check_37_R(); t37.AddElements(freq, 14);
            var t06 = new ANKA_AVPA_PRM_Param_Check_06_R(); t06.AddElements(freq);
            var used = new (uint n, int k, int rows)[]
            {
                (23, 8, t24.Max(r => r.bNum)), (24, 5, t25.Max(r => r.bNum)), (25, 9, t26.Max(r => r.bNum)),
                (26, 2, t27.Max(r => r.bNum)), (27, 2, t28.Max(r => r.bNum)), (36, 5, t37.Max(r => r.bNum)),
                (5, 3, t06.Max(r => r.bNum)), (3, 4, new ANKA_AVPA_PRM_Param_Check_04().Max(r => r.bNum)),
                (305, 4, new ANKA_AVPA_PRM_Param_Check_0405().Max(r => r.bNum)),
            };
            foreach (var (n, k, rows) in used)
                Assert.True(k * rows <= data.Single(t => t.byNumberProv == n).CollectionParam.Count, "check " + n);
        }
    }
}
