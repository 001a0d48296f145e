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

        // check_20 (and check_06) build their table with AddElements(CommandFreq, CountCommands + 4) and address
        // row n's slots by bNum (four each, in record 5): one row per number 1..maxel, and room for all 36.
        [Fact]
        public void ControlSignalTablesHaveOneRowPerNumber()
        {
            var t20 = new UPKC_PRD_Param_Check_20_R();
            t20.AddElements(null, 36);
            var t06 = new UPKC_PRD_Param_Check_06_R();
            t06.AddElements(null, 5);

            Assert.Equal(Enumerable.Range(1, 36).Select(i => (byte)i), t20.Select(r => r.bNum));
            Assert.Equal(Enumerable.Range(1, 5).Select(i => (byte)i), t06.Select(r => r.bNum));
            Assert.Equal(4 * 36, new UPKC_PRD_Param_and_Result().First(t => t.byNumberProv == 5).CollectionParam.Count);
        }

        // check_21 (output power into 75 Ohm) lists the control signal first as row 33, then the commands 1..maxel.
        [Fact]
        public void OutputPowerTableStartsWithTheControlSignal()
        {
            var t21 = new UPKC_PRD_Param_Check_21_R();
            t21.AddElements(null, 3);
            Assert.Equal(new byte[] { 33, 1, 2, 3 }, t21.Select(r => r.bNum).ToArray());
            Assert.Equal(new[] { "КC", "1", "2", "3" }, t21.Select(r => r.Col_1).ToArray());
        }

        // check_25 (command delay) gives row n the frequency CommandFreq[n - 1]; rows past the array stay blank.
        [Fact]
        public void DelayTableTakesTheCommandFrequencies()
        {
            var t25 = new UPKC_PRD_Param_Check_25_R();
            t25.AddElements(new[] { 1140, 1260 }, 3);
            Assert.Equal(new[] { "1140", "1260", " " }, t25.Select(r => r.Col_2).ToArray());
        }
    }
}
