namespace zentero.data
{
    /// <summary>The region (Gnr) an app instance shows, and whether it has the app.</summary>
    public class instanceConfigItem
    {
        public int Gnr { get; set; }
        public bool HasApp { get; set; }
    }

    /// <summary>An entry announced by a push: object (onr) and its region (onrgnr).</summary>
    public class notificationItem
    {
        public string onr { get; set; }
        public string onrgnr { get; set; }
    }
}
