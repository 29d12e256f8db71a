/*
 * Checks for and performs the removal of one installation by id. PreCheck uses LoadAndUnlock and
 * reports Failed for an unknown id. RemoveInstall loads, uninstalls, and then either saves with
 * unlock or just unlocks.
 */
using Installer.Client.ApiClient;
using Installer.Client.Core.Internal;
using Installer.Client.Core.Utilities;

namespace Installer.Client.Core.Api
{
    public static class Uninstall
    {
        public static async Task<CheckResult> PreCheck(Guid instId)
        {
            if (!IntConfig.LoadAndUnlock()) return new()
            {
                Code = CheckResultCode.Failed,
            };

            Installation? inst = IntConfig.GetInstallation(instId);
            if (inst is null) return new()
            {
                Code = CheckResultCode.Failed,
            };

            return await IntUninstall.CheckPreUninstall(inst);
        }

        public static bool RemoveInstall(Guid instId)
        {
            if (!IntConfig.Load()) return false;

            Installation? inst = IntConfig.GetInstallation(instId);
            if (inst is null)
            {
                IntConfig.Unlock();
                return false;
            }

            var res = IntUninstall.UninstallProduct(inst);
            // On failure nothing is saved and the configuration is only unlocked. On success the
            // result becomes Save's outcome, so a successful uninstall whose save fails still
            // returns false.
            if (!res) IntConfig.Unlock();
            else res = IntConfig.Save(unlock: true);
            return res;
        }
    }
}
