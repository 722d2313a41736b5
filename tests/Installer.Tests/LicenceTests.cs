/*
 * The tests drive C1LicenseActivationProcess the way the licence page does, and check the key
 * queries in Misc. They expect no installed key, an activation that ends as Failed, and an
 * authorization number that is computed once and then cached in Global.AuthCode. Tests that need a
 * fresh computation set Global.AuthCode to null first, because that static value outlives each
 * test.
 */
using System.IO;
using System.Linq;
using System.Threading;
using GrapeCity.Installers.Ultimate;
using GrapeCity.Installers.Ultimate.Check;
using GrapeCity.Installers.Ultimate.Enums;
using GrapeCity.Installers.Ultimate.Variables;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// The activation tool and authorization library embedded in the program are the stand-ins,
    /// which know no key and refuse every activation.
    /// </summary>
    public class LicenceTests
    {
        /// <summary>
        /// This is where the authorization library would land if it were extracted to temp; the
        /// tests expect it never to appear there.
        /// </summary>
        private static readonly string ExtractedSac = Path.Combine(Path.GetTempPath(), "c1sac.dll");

        [Fact]
        public void ActivationAsTheLicencePageRunsItIsRefused()
        {
            // Clearing the cache makes CreateAuthorizationNumber compute the number instead of
            // reusing one left by an earlier test.
            Global.AuthCode = null;
            C1LicenseActivationProcess process = new C1LicenseActivationProcess();

            Assert.True(File.Exists(process.GetLicenseActivationExePath()));
            process.CreateAuthorizationNumber();
            Assert.Empty(process.GetInstalledKeyList());
            process.Action = ActivationAction.Activate;
            process.ActivationCode = "1234-5678";
            // The tool exits with 1, which the test expects to be reported as
            // ApplicationExitCode.Failed.
            process.StartProcess("activate " + process.ActivationCode);

            Assert.NotEmpty(process.AuthorizationNumber);
            // Under Mono the Exited handler may still be running when StartProcess returns.
            Assert.True(SpinWait.SpinUntil(() => process.AppExitCode == ApplicationExitCode.Failed, 5000));
        }

        [Fact]
        public void InstalledKeysAreReadOnlyOnceTheToolIsExtracted()
        {
            C1LicenseActivationProcess process = new C1LicenseActivationProcess();

            // Until the tool path has been asked for, the key list is null rather than empty.
            Assert.Null(process.GetInstalledKeyList());
            process.GetLicenseActivationExePath();
            Assert.NotNull(process.GetInstalledKeyList());
        }

        [Fact]
        public void NoLicenceIsFoundWithoutAnInstalledKey()
        {
            Assert.False(Misc.CheckIfUltimateInstalled());
            Assert.False(Misc.CheckIfEnterpriseKey("25"));
            Assert.False(Misc.CheckIfWijmoKey("25"));
        }

        [Fact]
        public void TheAuthorizationNumberIsComputedOnceAndKept()
        {
            Global.AuthCode = null;
            C1LicenseActivationProcess first = new C1LicenseActivationProcess();
            first.CreateAuthorizationNumber();

            // The library behind this call hashes the machine and user name into twelve decimal
            // digits.
            Assert.True(first.AuthorizationNumber.All(char.IsDigit));
            Assert.Equal(first.AuthorizationNumber, Global.AuthCode);
            // Computing the number leaves no copy of the library in the temp folder.
            Assert.False(File.Exists(ExtractedSac));

            // A value already cached is returned unchanged, even one that is not a number, and the
            // library is not used again.
            Global.AuthCode = "kept";
            C1LicenseActivationProcess second = new C1LicenseActivationProcess();
            second.CreateAuthorizationNumber();

            Assert.Equal("kept", second.AuthorizationNumber);
            Assert.False(File.Exists(ExtractedSac));
        }
    }
}
