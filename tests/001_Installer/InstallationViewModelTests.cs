/*
 * Each test writes a BootstrapperApplicationData.xml next to the assembly under test, builds the
 * install panel through RootViewModel with a Host whose Run does nothing, and reads CapacityInfo.
 * The file is deleted in a finally block so that the next test starts without it.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Tools.WindowsInstallerXml.UX;
using Xunit;

namespace Tests.P001
{
    // The install panel's capacity line: package size from BootstrapperApplicationData.xml, shown in B/KB/MB...
    public class InstallationViewModelTests
    {
        // BA itself holds the WPF window, which Mono lacks: the application Burn would create, without a window.
        class Host : BootstrapperApplication { protected override void Run() { } }

        /// <summary>
        /// Sizes are scaled by 1024. For example, 1000000 + 572864 = 1572864 = 1.5 × 1048576 gives
        /// "1.5 MB", 500 + 12 = 512 stays in bytes, and 15938355 / 1048576 = 15.2000… gives "15.2
        /// MB".
        /// </summary>
        [Theory]
        [InlineData("500", "12", "512 B")]
        [InlineData("1000000", "572864", "1.5 MB")]
        [InlineData("157286000", "400", "150 MB")]
        [InlineData("15938355", "0", "15.2 MB")]
        public void CapacityInfo_AddsInstalledAndPackageSize_ScalesAndRounds(string installed, string package, string expected)
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(InstallationViewModel).Assembly.Location), "BootstrapperApplicationData.xml");
            // The NetFx48 row has other sizes, and the expected texts add only the msi row's
            // InstalledSize and PackageSize, so that row must be ignored.
            File.WriteAllText(file,
                "<BootstrapperApplicationData xmlns=\"http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData\">" +
                "<WixPackageProperties Package=\"NetFx48\" InstalledSize=\"999\" PackageSize=\"1\" />" +
                "<WixPackageProperties Package=\"RETOM-HF64.msi\" InstalledSize=\"" + installed + "\" PackageSize=\"" + package + "\" />" +
                "</BootstrapperApplicationData>");
            try
            {
                // As BA.Run builds it: the panel the root view-model holds; no folder chosen, so no free space.
                var panel = new RootViewModel(new Model(new Host())).InstallationViewModel;
                // Turning commas into points lets the check pass whatever decimal separator the
                // current culture uses.
                Assert.Equal("Требуется: " + expected + "; ", panel.CapacityInfo.Replace(',', '.'));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CapacityInfo_DamagedDataFile_ShowsNothingAndReturns()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(InstallationViewModel).Assembly.Location), "BootstrapperApplicationData.xml");
            File.WriteAllText(file, "<BootstrapperApplicationData><WixPackageProperties Package=");
            try
            {
                var panel = new RootViewModel(new Model(new Host())).InstallationViewModel;
                // The read runs on a task with a 10-second limit, so a parser stuck on the cut-off
                // XML fails the test instead of hanging the run.
                var read = Task.Run(() => panel.CapacityInfo);
                Assert.True(read.Wait(10000));
                Assert.Equal("", read.Result);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
