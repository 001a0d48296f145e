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
