namespace GrapeCity.Installers.Ultimate.Containers
{
    internal class ProductContainer
    {
        internal string ProductName { get; set; }
        internal string ProductLink { get; set; }
        internal string ProductType { get; set; }
        internal string ProductSwitches { get; set; }
        /// <summary>
        /// True if the product is being downloaded
        /// </summary>
        internal bool Downloading { get; set; }
        /// <summary>
        /// True if the product needs install after downloading
        /// </summary>
        internal bool Install { get; set; }
        /// <summary>
        /// Download target location
        /// </summary>
        internal string DownloadLoc { get; set; }
        /// <summary>
        /// True if the product is Paused download
        /// </summary>
        internal bool Pause { get; set; }
        /// <summary>
        /// True if user choose to skip downloading, install directly
        /// </summary>
        internal bool InstallOnly { get; set; }

        /// <summary>
        /// True if there is an error during download
        /// </summary>
        internal bool DownLoadError { get; set; }

        /// <summary>
        /// Both defaults mark a failed, stopped download. Downloading takes the pause flag, so a
        /// paused download stays marked as downloading; success clears DownLoadError.
        /// </summary>
        internal void ErrorDownloaded(bool success = false, bool pause = false)
        {
            // Downloading keeps its true value only while paused.
            Downloading = pause;
            DownLoadError = !success;
        }
        /// <summary>
        /// The mode comes from DTITileControl.TileInstallMode and travels with the product.
        /// </summary>
        internal DTITileControl.TileInstallMode InstallMode { get; set; }

        internal string LogFile { get; set; }

        /// <summary>
        /// The uninstall command for this product.
        /// </summary>
        internal string UninstallString { get; set; }
    }
}
