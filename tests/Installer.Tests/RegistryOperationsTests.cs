/*
 * The tests write proxy settings under the current user's Internet Settings key and uninstall
 * entries under the machine's Uninstall key, then check how RegistryOperations reads them. A proxy
 * counts only when enabled and given as host and port, and a product counts as fully installed
 * unless its InstallationType is eval in any case. The constructor saves the two proxy values;
 * Dispose writes them back, or deletes them if they were absent, and removes both test uninstall
 * entries, so each test ends with the machine's own settings.
 */
using System;
using GrapeCity.Installers.Ultimate.Check;
using GrapeCity.Installers.Ultimate.Operations;
using Microsoft.Win32;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// Writes its entries to the registry (Mono's, under Mono) and removes them afterwards.
    /// </summary>
    public class RegistryOperationsTests : IDisposable
    {
        private const string InternetSettings = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings";
        private const string Product = "Installer.Tests Product";
        private const string Wijmo = "ComponentOne Wijmo";

        /// <summary>
        /// When Misc.CheckIf64 is true the entries go under Wow6432Node, the key that holds 32-bit
        /// programs' uninstall entries on 64-bit Windows.
        /// </summary>
        private static readonly string Uninstall = Misc.CheckIf64()
            ? @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            : @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// These hold the values found before the test, or null where the value was absent.
        /// </summary>
        private readonly object _proxyEnable;
        private readonly object _proxyServer;

        public RegistryOperationsTests()
        {
            using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(InternetSettings))
            {
                _proxyEnable = settings.GetValue("ProxyEnable");
                _proxyServer = settings.GetValue("ProxyServer");
            }
        }

        public void Dispose()
        {
            using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(InternetSettings))
            {
                Restore(settings, "ProxyEnable", _proxyEnable);
                Restore(settings, "ProxyServer", _proxyServer);
            }
            // The false argument keeps a missing key from raising an error, so cleanup also works
            // after tests that never created the entry.
            Registry.LocalMachine.DeleteSubKeyTree(Uninstall + @"\" + Product, false);
            Registry.LocalMachine.DeleteSubKeyTree(Uninstall + @"\" + Wijmo, false);
        }

        /// <summary>
        /// A null value means it did not exist before the test, so it is deleted, silently if
        /// already gone, instead of being written back.
        /// </summary>
        private static void Restore(RegistryKey key, string name, object value)
        {
            if (value == null)
            {
                key.DeleteValue(name, false);
            }
            else
            {
                // SetValue picks the kind from the boxed value, so a saved int goes back as a
                // DWORD and a string as a string.
                key.SetValue(name, value);
            }
        }

        private static void SetProxy(int enable, string server)
        {
            using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(InternetSettings))
            {
                settings.SetValue("ProxyEnable", enable, RegistryValueKind.DWord);
                settings.SetValue("ProxyServer", server);
            }
        }

        /// <summary>
        /// With no displayVersion, a DisplayVersion written by an earlier call stays in place,
        /// since the key is only added to.
        /// </summary>
        private static void SetUninstallEntry(string name, string installationType, string displayVersion = null)
        {
            using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(Uninstall + @"\" + name))
            {
                entry.SetValue("InstallationType", installationType);
                if (displayVersion != null)
                {
                    entry.SetValue("DisplayVersion", displayVersion);
                }
            }
        }

        [Fact]
        public void ProxyIsReportedOnlyWhenEnabledWithHostAndPort()
        {
            string url;
            int port;

            SetProxy(1, "proxy.local:8080");
            // The server text is split at the colon into host and numeric port.
            Assert.True(RegistryOperations.CheckIfProxy(out url, out port));
            Assert.Equal("proxy.local", url);
            Assert.Equal(8080, port);

            SetProxy(1, "proxy.local");
            // Without a port the proxy is not reported at all.
            Assert.False(RegistryOperations.CheckIfProxy(out url, out port));

            SetProxy(0, "proxy.local:8080");
            // A disabled proxy is ignored even with a complete address.
            Assert.False(RegistryOperations.CheckIfProxy(out url, out port));
        }

        [Fact]
        public void FullInstallIsAnyInstallationTypeButEval()
        {
            Assert.False(RegistryOperations.IsFullInstalled(Product));

            SetUninstallEntry(Product, "EVAL");
            // "EVAL" in upper case is still treated as an evaluation install; the Wijmo test below
            // shows lower-case "eval" too.
            Assert.False(RegistryOperations.IsFullInstalled(Product));

            SetUninstallEntry(Product, "full");
            Assert.True(RegistryOperations.IsFullInstalled(Product));
        }

        [Fact]
        public void WijmoInstallsAreTellingEvalFromFullAndMatchTheVersionExactly()
        {
            Assert.False(RegistryOperations.IsWijmoFullInstalled());
            Assert.False(RegistryOperations.IsWijmoEvalInstalled("4.0"));

            SetUninstallEntry(Wijmo, "full", "4.0");
            Assert.True(RegistryOperations.IsWijmoFullInstalled());
            // Without an argument any version counts; with one, "4.0" matches but "4.0.0" does
            // not, so versions are compared as exact text.
            Assert.True(RegistryOperations.IsWijmoFullInstalled("4.0"));
            Assert.False(RegistryOperations.IsWijmoFullInstalled("4.0.0"));
            Assert.False(RegistryOperations.IsWijmoEvalInstalled("4.0"));

            // Rewriting InstallationType on the same entry flips both checks, and the eval check
            // also needs the exact version.
            SetUninstallEntry(Wijmo, "eval", "4.0");
            Assert.False(RegistryOperations.IsWijmoFullInstalled());
            Assert.True(RegistryOperations.IsWijmoEvalInstalled("4.0"));
            Assert.False(RegistryOperations.IsWijmoEvalInstalled("4.1"));
        }
    }
}
