namespace ZenteRo
{
    /// <summary>
    /// Display values set by the platform at start: density (pixels per dp) and the app's size in dp.
    /// </summary>
    public static class LayoutSettings
    {
        public static float appDisplayDensity = 1;
        public static double appContainerWidth;
        public static double appContainerHeight;
    }
}
