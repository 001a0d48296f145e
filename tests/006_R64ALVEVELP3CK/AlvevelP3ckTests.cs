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

        // Save writes a section with no entries as an empty element; the section after it still loads: graphs of a
        // record without values, points of a record without graphs.
        [Fact]
        public void EmptySectionDoesNotHideTheNextOne()
        {
            string file = Path.GetTempFileName();
            var data = new ALVEVEL_P3CK_Param_and_Result();
            var noValues = data.First(t => t.byNumberProv == 0xE6);
            noValues.CollectionParam.Clear();
            noValues.CollectionGraph.Clear();
            noValues.CollectionGraph.Add("iVBORw0");
            var noGraphs = data.First(t => t != noValues);
            noGraphs.CollectionGraph.Clear();
            noGraphs.CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            Assert.True(data.Save(file));

            var loaded = new ALVEVEL_P3CK_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);
            Assert.Equal(new[] { "iVBORw0" }, loaded.First(t => t.byNumberProv == 0xE6).CollectionGraph.Cast<string>());
            Assert.Equal(new System.Windows.Point(1000, -3.5), loaded[data.IndexOf(noGraphs)].CollectionPoints.Single());
        }

        // A record holding only its values (no graph sections) is left on the next record's start tag; the load
        // goes on past that record and ends.
        [Fact]
        public void RecordWithoutGraphSectionsLetsTheLoadEnd()
        {
            string file = Path.GetTempFileName();
            var data = new ALVEVEL_P3CK_Param_and_Result();
            data[1].CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            Assert.True(data.Save(file));
            var doc = System.Xml.Linq.XDocument.Load(file);
            var first = doc.Descendants("PUNKT").First();
            System.Xml.Linq.Extensions.Remove(first.Elements().Where(e => e.Name != "VAR_PARAM"));
            doc.Save(file);

            var loaded = new ALVEVEL_P3CK_Param_and_Result();
            var load = System.Threading.Tasks.Task.Run(() => loaded.Load(file));
            Assert.True(load.Wait(10000));
            File.Delete(file);
            Assert.Equal(new System.Windows.Point(1000, -3.5), loaded[1].CollectionPoints.Single());
        }

        // Init lists number 11 twice and Save writes both records: each comes back into its own item.
        [Fact]
        public void BothRecordsOfARepeatedCheckNumberComeBack()
        {
            string file = Path.GetTempFileName();
            var data = new ALVEVEL_P3CK_Param_and_Result();
            data.Where(t => t.byNumberProv == 11).First().CollectionParam[0] = "12.5";
            data.Where(t => t.byNumberProv == 11).Last().CollectionParam[0] = "7";
            Assert.True(data.Save(file));

            var loaded = new ALVEVEL_P3CK_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);
            Assert.Equal(new[] { "12.5", "7" }, loaded.Where(t => t.byNumberProv == 11).Select(t => t.CollectionParam[0]));
        }

        // check_21 (record 0xE6) measures step i at CommandFreq[i] and writes row i's results into slots
        // 3*bNum-2..3*bNum, which 230.html shows as command bNum: as check_21 builds the table, row i is command i + 1.
        [Fact]
        public void OutputPowerRowsAreNumberedAsTheCommands()
        {
            int[] freq = { 1140, 1260, 1380, 1500, 1620 };
            var t21 = new ALVEVEL_P3CK_Param_Check_21_R();
            t21.AddElements(freq, freq.Length + 4);
            Assert.Equal(Enumerable.Range(1, freq.Length), t21.Select(r => (int)r.bNum));
        }
    }
}
