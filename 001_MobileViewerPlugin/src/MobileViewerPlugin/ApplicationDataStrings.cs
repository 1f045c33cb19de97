namespace MobileViewerPlugin
{
    /// <summary>
    /// Texts of the plug-in that its commands show or open.
    /// </summary>
    internal static class ApplicationDataStrings
    {
        /// <summary>Shown when a command fails.</summary>
        public const string SERVICECATCHMESSAGE = "The command could not be completed.";

        /// <summary>The help page, appended as it is to the folder above the plug-in, so it brings its own separator.</summary>
        public const string HTMLFILE = "\\MobileViewer_Help.html";
    }
}
