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

        // check_17, check_26 and check_37 list one row per command: post types 0..3 (two-frequency commands) show
        // "f1/f2", the others f1 only; a missing frequency is "---", which check_26's table reports as not ready.
        [Fact]
        public void CommandTablesShowBothFrequenciesOnlyForTwoFrequencyPosts()
        {
            int[] f1 = { 500, 0 }, f2 = { 1450, 1550 };
            var t17 = new UPKC_PRM_Param_Check_17_R();
            t17.AddElements(f1, f2, 0, 2);
            var t26 = new UPKC_PRM_Param_Check_26_R();
            bool ready = t26.AddElements(f1, f2, 4, 2);
            var t37 = new UPKC_PRM_Param_Check_37_R();
            t37.AddElements(f1, f2, 3, 1);

            Assert.Equal(new[] { "500/1450", "---/1550" }, t17.Select(r => r.Col_2).ToArray());
            Assert.Equal(new[] { "500", "---" }, t26.Select(r => r.Col_2).ToArray());
            Assert.False(ready);
            Assert.Equal(new byte[] { 1, 2 }, t26.Select(r => r.bNum).ToArray());
            Assert.Equal("500/1450", t37.Single().Col_2);
            Assert.True(new UPKC_PRM_Param_Check_26_R().AddElements(f2, f1, 4, 2));
        }
    }
}
