using System.Resources;

namespace ZenteRo
{
    /// <summary>
    /// Texts and settings of the running app, read from its resx (AppResourcesText.&lt;app&gt;).
    /// </summary>
    public static class AppResourceTexts
    {
        public static string appTitle { get; set; }
        /// <summary>Tile template of the base map with {z}, {x} and {y}.</summary>
        public static string basemapUrl { get; set; }
        /// <summary>Base URL of the ZenteRo server.</summary>
        public static string serverUrl { get; set; }
        public static string dlgTitleGps { get; set; }
        public static string dlgErrEnableGps { get; set; }
        public static string dlgTitleError { get; set; }
        public static string dlgErrCouldNotLoadData { get; set; }

        public static void SetResourceManager(string name)
        {
            var resources = new ResourceManager("ZenteRo." + name, typeof(AppResourceTexts).Assembly);
            appTitle = resources.GetString(nameof(appTitle));
            basemapUrl = resources.GetString(nameof(basemapUrl));
            serverUrl = resources.GetString(nameof(serverUrl));
            dlgTitleGps = resources.GetString(nameof(dlgTitleGps));
            dlgErrEnableGps = resources.GetString(nameof(dlgErrEnableGps));
            dlgTitleError = resources.GetString(nameof(dlgTitleError));
            dlgErrCouldNotLoadData = resources.GetString(nameof(dlgErrCouldNotLoadData));
        }
    }
}
