/*
 * Outcome codes returned by the pre-install, pre-update and pre-uninstall checks.
 */
namespace Installer.Client.Core
{
    public enum CheckResultCode
    {
        ItsAllFine,
        CombinationInstalled,
        ExecuteAsUpdate,
        Denied,
        Failed,
        RunningProcesses,
        ProductsMissing,
        IsDependency,
    }
}
