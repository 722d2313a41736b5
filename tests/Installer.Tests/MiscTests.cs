/*
 * Tests for Misc: whether a product's installer counts as downloaded, whether the running Windows
 * version allows a product and the message when it does not, and how embedded resources are
 * written to the temp folder or to a fallback path. Products are built as XElement with a fixed
 * name and installer URL plus whatever attributes a test adds.
 */
using System.IO;
using System.Xml.Linq;
using GrapeCity.Installers.Ultimate.Check;
using GrapeCity.Installers.Ultimate.Variables;
using Xunit;

namespace Installer.Tests
{
    public class MiscTests
    {
        /// <summary>
        /// The attributes are inserted as raw text, so they must be well-formed; an empty string
        /// leaves only name and installerexe.
        /// </summary>
        private static XElement Product(string attributes)
        {
            return XElement.Parse("<Product name=\"Sample Grid\" installerexe=\"http://localhost/installers/SampleGrid.msi\" " + attributes + " />");
        }

        [Fact]
        public void AnInstallerCountsAsDownloadedWhenItsFileIsInTheDownloadFolder()
        {
            // A fresh random folder means no file from another run can be found; it is deleted
            // with its content in the finally block.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Global.DownloadLocation = folder;
            try
            {
                // The test expects the last segment of installerexe, SampleGrid.msi, to be looked
                // up in Global.DownloadLocation; an empty file is enough to count.
                Assert.False(Misc.CheckIfDownloaded(Product("")));
                File.WriteAllText(Path.Combine(folder, "SampleGrid.msi"), "");
                Assert.True(Misc.CheckIfDownloaded(Product("")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AProductNeedsTheWindowsVersionItNames()
        {
            // Without OSVersion there is no requirement, and 1.0 is expected to be met.
            Assert.True(Misc.CanInstall(Product("")));
            Assert.True(Misc.CanInstall(Product("OSVersion=\"1.0\"")));

            XElement tooNew = Product("OSVersion=\"99.0\" OSVersionName=\"Windows 99\"");
            Assert.False(Misc.CanInstall(tooNew));
            // The message joins the product's name attribute with OSVersionName.
            Assert.Equal("Sample Grid needs Windows 99 or later.", Misc.GetFailureMessage(tooNew));
        }

        [Fact]
        public void EmbeddedResourcesAreWrittenToTempOrTheFallback()
        {
            // The returned path is the requested file name in the temp folder; "MZ" is the header
            // that starts a Windows executable.
            string tool = Misc.ExtractResourceToTemp(".Tools.C1LicenseActivation.exe", "extract-test.exe", "");
            Assert.Equal(Path.Combine(Path.GetTempPath(), "extract-test.exe"), tool);
            Assert.Equal("MZ", File.ReadAllText(tool).Substring(0, 2));
            File.Delete(tool);

            // A resource that does not exist gives an empty string, not a path.
            Assert.Equal("", Misc.ExtractResourceToTemp(".Tools.Missing.exe", "missing.exe", ""));

            // A folder in the way makes the write to temp fail.
            string blocked = Path.Combine(Path.GetTempPath(), "extract-blocked");
            string fallback = Path.Combine(Path.GetTempPath(), "extract-fallback.dll");
            Directory.CreateDirectory(blocked);
            try
            {
                // With the temp target blocked by a folder, the resource is written to the
                // fallback and that path returned; with an empty fallback the result is "".
                Assert.Equal(fallback, Misc.ExtractResourceToTemp(".Resources.c1sac.dll", "extract-blocked", fallback));
                Assert.True(File.Exists(fallback));
                Assert.Equal("", Misc.ExtractResourceToTemp(".Resources.c1sac.dll", "extract-blocked", ""));
            }
            finally
            {
                Directory.Delete(blocked);
                File.Delete(fallback);
            }
        }
    }
}
