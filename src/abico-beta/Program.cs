namespace Installer.Client.AbicoSwitch;

static class Program
{
    /// <summary>
    ///  The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
        Application.SetHighDpiMode(HighDpiMode.PerMonitorV2);
        // Must run before MainForm is constructed, while no window exists yet.
        ApplicationConfiguration.Initialize();
        Application.Run(new MainForm());
    }
}
