/*
 * Plain data holder pairing a product name and version with an uninstall string.
 */
using System;

namespace GrapeCity.Installers.Ultimate.Containers
{
    internal class GrapeCityContainer
    {
        internal string ProductName { get; set; }
        internal string Version { get; set; }
        internal string UninstallString { get; set; }
    }
}
