using System.IO;
using System.Linq;
using R64_AKA_KEDR_PRD;
using Xunit;

namespace Tests.P007
{
    public class AkaKedrPrdTests
    {
        // The panel saves Data after each check and 017 loads it back: check_23's levels, graph and points come back
        // into record 22 (a file older than 1.2.10 asks the user first, which needs WPF and isn't run here).
        [Fact]
        public void SavedProtocolLoadsBack()
        {
            string file = Path.GetTempFileName();
            var data = new AKA_KEDR_PRD_Param_and_Result();
            var rec = data.First(t => t.byNumberProv == 22);
            rec.CollectionParam[3] = "-10.2";
            rec.CollectionGraph[0] = "iVBORw0";
            rec.CollectionPoints.Add(new System.Windows.Point(2000, -10.2));
            Assert.True(data.Save(file));

            var loaded = new AKA_KEDR_PRD_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);

            var back = loaded.First(t => t.byNumberProv == 22);
            Assert.Equal("-10.2", back.CollectionParam[3]);
            Assert.Equal("iVBORw0", back.CollectionGraph[0]);
            Assert.Equal(new System.Windows.Point(2000, -10.2), back.CollectionPoints.Single());
            Assert.Equal(data.Count, loaded.Count);
        }

        // Save writes a section with no entries as an empty element; the section after it still loads: graphs of a
        // record without values, points of a record without graphs.
        [Fact]
        public void EmptySectionDoesNotHideTheNextOne()
        {
            string file = Path.GetTempFileName();
            var data = new AKA_KEDR_PRD_Param_and_Result();
            var noValues = data.First(t => t.byNumberProv == 22);
            noValues.CollectionParam.Clear();
            noValues.CollectionGraph.Clear();
            noValues.CollectionGraph.Add("iVBORw0");
            var noGraphs = data.First(t => t != noValues);
            noGraphs.CollectionGraph.Clear();
            noGraphs.CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            Assert.True(data.Save(file));

            var loaded = new AKA_KEDR_PRD_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);
            Assert.Equal(new[] { "iVBORw0" }, loaded.First(t => t.byNumberProv == 22).CollectionGraph.Cast<string>());
            Assert.Equal(new System.Windows.Point(1000, -3.5), loaded[data.IndexOf(noGraphs)].CollectionPoints.Single());
        }

        // check_20 stores row bNum in parameters 2*bNum-1 and 2*bNum: КЧ1/КЧ2 are numbered past the 32 commands.
        // Called as check_20 calls it: AddElements(CommandFreq (34 tones, CheckMain), CountCommands (16 or 32)).
        [Fact]
        public void CommandTableHasControlFrequenciesFirstThenCommands()
        {
            var rows = new AKA_KEDR_PRD_Param_Check_20_R();
            rows.AddElements(new int[34], 16);
            Assert.Equal(18, rows.Count);
            Assert.Equal(new byte[] { 33, 34, 1, 2 }, rows.Take(4).Select(r => r.bNum).ToArray());
            Assert.Equal(new[] { "КЧ1", "КЧ2", "ПА1", "ПА16" }, new[] { rows[0].Col_1, rows[1].Col_1, rows[2].Col_1, rows[17].Col_1 });
        }
    }
}
