using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.P017
{
    /// <summary>The graph files of the instrument windows: the name a save dialog proposes is shown by the open dialog's filter.</summary>
    public class FileFilterTests
    {
        [Theory]
        [InlineData("strFilter_AFC", "strFilter_Ext_AFC")]            // AFC, afc_t, AutoAFC_IN1
        [InlineData("strFilter_AFC", "strFilter_Ext_AFC_T_N")]        // afc_t_n
        [InlineData("strFilter_AX", "strFilter_Ext_AX")]
        [InlineData("strFilter_Oscil_ADC1", "strFilter_Ext_Oscil_ADC1")]
        [InlineData("strFilter_Oscil_ADC1_RMS", "strFilter_Ext_Oscil_ADC1_RMS")]
        [InlineData("strFilter_Oscil_ADC2", "strFilter_Ext_Oscil_ADC2")]  // Ocsil_IN2, Ocsil_IN2_RMS
        [InlineData("strFilter_Panorama", "strFilter_Ext_Panorama")]
        [InlineData("strFilter_RZ", "strFilter_Ext_RZ")]
        [InlineData("strFilter_ФП_Zвх", "strFilter_Ext_ФП_Zвх_кабель")]
        [InlineData("strFilter_ФП_Zвх", "strFilter_Ext_ФП_Zвх_линия")]
        [InlineData("strFilter_ФП_A", "strFilter_Ext_ФП_Aнс_линия")]
        public void SavedGraphName_IsShownByTheLoadFilter(string filter, string ext)
        {
            var rm = new ResourceManager("RetomHF64_HAND.Properties.Resources", typeof(RetomHF64_HAND.Param_Check_gen_R).Assembly);
            string e = rm.GetString(ext);
            Assert.DoesNotContain("|", e);   // it is the DefaultExt and the file name's tail
            // As the windows build them: Filter = string.Format(filter, ext), FileName = "..._d.m.y." + ext.
            string pattern = string.Format(rm.GetString(filter), e).Split('|')[1];
            string name = "RETOM_HF64_graph_13.12.2026." + e;
            Assert.Contains(pattern.Split(';'), p => Regex.IsMatch(name, "^" + Regex.Escape(p).Replace(@"\*", ".*") + "$"));
        }
    }
}
