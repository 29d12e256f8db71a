// Windows Forms on net48 has no HighDpiMode or Application.SetHighDpiMode (the DPI mode comes from the app manifest there).
public enum HighDpiMode
{
    DpiUnaware, SystemAware, PerMonitor, PerMonitorV2, DpiUnawareGdiScaled
}

internal static class HighDpiExtensions
{
    /// <summary>
    /// Callers always get false, and the requested mode is ignored.
    /// </summary>
    extension(Application)
    {
        /// <summary>Returns false: on net48 the mode cannot be set at run time</summary>
        public static bool SetHighDpiMode(HighDpiMode highDpiMode) => false;
    }
}
