using System.Linq;
using R64_AKA_KEDR_PRD;
using Xunit;

namespace Tests.P007
{
    // Save and Load of AKA_KEDR_PRD_Param_and_Result name PresentationFramework types (MessageBox, MessageBoxEx) and
    // don't run under Mono; what the panel rests on beneath them is tested here.
    public class AkaKedrPrdTests
    {
        // The panel opens a check for a row's command number and the check keeps its results in the record of that
        // number (CheckMain.SetParam/GetParam, proc_sp's <%Pn-m%> tags): each row needs exactly one record.
        [Fact]
        public void EveryRowOfTheListHasItsRecordInTheProtocol()
        {
            var data = new AKA_KEDR_PRD_Param_and_Result();
            foreach (uint command in new uint[] { 0, 19, 21, 22 })   // the rows of ListBoxItems_AKA_KEDR_PRD (ListBoxItemSP needs PresentationCore)
                Assert.Equal(1, data.Count(t => t.byNumberProv == command));
        }

        // check_20 stores row bNum in parameters 2*bNum-1 and 2*bNum: КЧ1/КЧ2 are numbered past the 32 commands.
        [Fact]
        public void CommandTableHasControlFrequenciesFirstThenCommands()
        {
            var rows = new AKA_KEDR_PRD_Param_Check_20_R();
            rows.AddElements(null, 16);
            Assert.Equal(18, rows.Count);
            Assert.Equal(new byte[] { 33, 34, 1, 2 }, rows.Take(4).Select(r => r.bNum).ToArray());
            Assert.Equal(new[] { "КЧ1", "КЧ2", "ПА1", "ПА16" }, new[] { rows[0].Col_1, rows[1].Col_1, rows[2].Col_1, rows[17].Col_1 });
        }
    }
}
