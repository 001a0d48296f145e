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

        // check_30 is a form over this table: row k keeps its mark and values in Param(3k+1..3k+3) and shows the norm.
        [Fact]
        public void GainDistributionTableHoldsTheThreeStagesWithTheirNorms()
        {
            var rows = new PVZ_90_Param_check_30_R();
            rows.AddElements(null);
            Assert.Equal(new byte[] { 4, 5, 6 }, rows.Select(r => r.bNum));
            Assert.Equal(new[] { "ЛФ", "'УВЧ' ПРМ-1", "'ПЧ' ПРМ-1" }, rows.Select(r => r.Col_1));
            Assert.Equal(new[] { "80-300", "90-150", "200-280" }, rows.Select(r => r.Col_4));
            Assert.Equal(new[] { true, false, true }, rows.Select(r => r.bg));
            Assert.True(rows.All(r => r.cbC && !r.Isbinding));
        }

        // check_07 (brought from 012) fills both tables by bNum 1..6 (Param1..18 on Rэкв, Param19..36 on the cable)
        // and binds each row's formats once, guarded by Isbinding; check_04_1 and check_06 switch on bNum the same way.
        [Fact]
        public void CheckTablesNumberTheirRowsAsTheChecksSwitchOnThem()
        {
            foreach (var table in new System.Collections.Generic.List<ListParamProverka_Check_07>[] { new PVZ_90_Param_Check_07(), new PVZ_90_Param_Check_07_R() })
            {
                Assert.Equal(Enumerable.Range(1, 6).Select(i => (byte)i), table.Select(r => r.bNum));
                Assert.True(table.All(r => !r.Isbinding && r.Col_0_8 == " "));
            }
            Assert.Equal(Enumerable.Range(1, 5).Select(i => (byte)i), new PVZ_90_Param_check_04_1().Select(r => r.bNum));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, new PVZ_90_Param_Check_06().Select(r => r.bNum));
            Assert.Equal(new byte[] { 1, 2, 3 }, new PVZ_90_Param_Check_06_ГСЧ().Select(r => r.bNum));
        }
    }
}
