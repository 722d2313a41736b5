// A stand-in for the maker's activation tool that always refuses: it knows no installed key, and
// run as "C1LicenseActivation.exe activate <serial>" or "deactivate <serial>" it activates
// nothing, says so on standard error and exits with 1 (Failed).
using System;

namespace C1LicenseActivation
{
    /// <summary>
    /// Queried in-process by the installer.
    /// </summary>
    public static class QueryKeys
    {
        /// <summary>
        /// The installed keys, each "product|valid till|serial key"; this stand-in has none.
        /// </summary>
        public static string[] GetInstalledKeys()
        {
            return new string[0];
        }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.Error.WriteLine("{0} refused: this stand-in activates and deactivates no licence.", string.Join(" ", args));
            return 1;
        }
    }
}
