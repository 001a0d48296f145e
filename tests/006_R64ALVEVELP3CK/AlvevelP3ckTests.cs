using System.IO;
using System.Linq;
using R64_ALVEVEL_P3CK;
using Xunit;

namespace Tests.P006
{
    public class AlvevelP3ckTests
    {
        // The panel saves Data after each check and 017 loads it back (LAST.ALVEVEL_P3CK, or a file the user picks):
        // values, graphs and points come back into the records of their check numbers; a file of an older version
        // (< 1.2.10) asks the user first (MessageBoxEx), which needs WPF and isn't run here.
        [Fact]
        public void SavedProtocolLoadsBack()
        {
            string file = Path.GetTempFileName();
            var data = new ALVEVEL_P3CK_Param_and_Result();
            var rec = data.First(t => t.byNumberProv == 0xE6);
            rec.CollectionParam[2] = "12.5";
            rec.CollectionGraph[1] = "iVBORw0";
            rec.CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            Assert.True(data.Save(file));

            var loaded = new ALVEVEL_P3CK_Param_and_Result();
            loaded.First(t => t.byNumberProv == 48).CollectionParam[0] = "stale";
            Assert.True(loaded.Load(file));
            File.Delete(file);

            var back = loaded.First(t => t.byNumberProv == 0xE6);
            Assert.Equal("12.5", back.CollectionParam[2]);
            Assert.Equal("iVBORw0", back.CollectionGraph[1]);
            Assert.Equal(new System.Windows.Point(1000, -3.5), back.CollectionPoints.Single());
            Assert.Equal(data.Count, loaded.Count);
            Assert.NotEqual("stale", loaded.First(t => t.byNumberProv == 48).CollectionParam[0]);
        }

        // The command tables of checks 19, 37, 38 and 49 take command n's frequency from CommandFreq[n - 1], as CheckMain fills it;
        // check_21's table (as check_21 calls it) labels row n with command n's number and frequency.
        [Fact]
        public void CommandTablesShowEachCommandsFrequency()
        {
            int[] freq = { 1140, 1260, 1380, 1500, 1620 };
            var t49 = new ALVEVEL_P3CK_Param_Check_49_R();
            t49.AddElements(freq, 5);
            var t37 = new ALVEVEL_P3CK_Param_Check_37_R();
            t37.AddElements(freq, freq, 0, 6);
            var t38 = new ALVEVEL_P3CK_Param_Check_38_R();
            t38.AddElements(freq, freq, 0, 5);
            var t19 = new ALVEVEL_P3CK_Param_Check_19_R();
            t19.AddElements(freq, 5);
            var t21 = new ALVEVEL_P3CK_Param_Check_21_R();
            t21.AddElements(freq, freq.Length + 4);

            Assert.Equal(new[] { "1140", "1260", "1380", "1500", "1620" }, t49.Select(r => r.Col_2).ToArray());
            Assert.Equal(new[] { "1140", "1620", " " }, new[] { t37[0].Col_2, t37[4].Col_2, t37[5].Col_2 });
            Assert.Equal("Команда 6", t37[5].Col_1);
            Assert.Equal(new[] { "1140", "1620" }, new[] { t38[0].Col_2, t38[4].Col_2 });
            Assert.Equal(new[] { "1140", "1620" }, new[] { t19[0].Col_2, t19[4].Col_2 });
            Assert.Equal(new[] { "1 (1140Гц)", "3 (1380Гц)", "5 (1620Гц)" }, new[] { t21[0].Col_1, t21[2].Col_1, t21[4].Col_1 });
        }
    }
}
