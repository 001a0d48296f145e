using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Tools.WindowsInstallerXml.UX;
using Xunit;

namespace Tests.P001
{
    // The install panel's capacity line: package size from BootstrapperApplicationData.xml, shown in B/KB/MB...
    public class InstallationViewModelTests
    {
        static object Call(string name, params object[] args)
        {
            return typeof(InstallationViewModel).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Theory]
        [InlineData(512, "512 B")]
        [InlineData(1572864, "1.5 MB")]
        [InlineData(157286400, "150 MB")]
        [InlineData(15938355, "15.2 MB")]
        public void ConvertSpaceString_ScalesAndRounds(double space, string expected)
        {
            Assert.Equal(expected, ((string)Call("ConvertSpaceString", space)).Replace(',', '.'));
        }

        [Fact]
        public void GetPackSize_AddsInstalledAndPackageSize_ThenReturnsZeroWhenFileMissing()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(InstallationViewModel).Assembly.Location), "BootstrapperApplicationData.xml");
            File.WriteAllText(file,
                "<BootstrapperApplicationData xmlns=\"http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData\">" +
                "<WixPackageProperties Package=\"NetFx48\" InstalledSize=\"999\" PackageSize=\"1\" />" +
                "<WixPackageProperties Package=\"RETOM-HF64.msi\" InstalledSize=\"1000\" PackageSize=\"24\" />" +
                "</BootstrapperApplicationData>");
            try
            {
                Assert.Equal(1024.0, (double)Call("GetPackSize"));
            }
            finally
            {
                File.Delete(file);
            }
            // A missing file ends the read instead of looping forever.
            var missing = Task.Run(() => (double)Call("GetPackSize"));
            Assert.True(missing.Wait(5000));
            Assert.Equal(0.0, missing.Result);
        }
    }
}
