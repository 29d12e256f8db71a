/*
 * Gives callers access to installation records held by IntConfig and lets them edit those records.
 * Read-only queries pass straight through, and IsDefault and GetDefault use LoadAndUnlock.
 * ChangeChannel and MakeDefault call Load, modify the record and persist it with Save(true);
 * ChangeChannel calls Unlock when the target installation is missing.
 */
using Installer.Client.ApiClient;
using Installer.Client.Core.Utilities;
using Installer.Client.Core.Internal;

using static Installer.Client.Core.Utilities.Constants;

namespace Installer.Client.Core.Api
{
    public static class Config
    {
        public static bool IsLocked()
        {
            return IntConfig.IsLocked();
        }

        public static Installation? MatchInstallation(string callerPath, Guid productId)
        {
            return IntConfig.MatchInstallation(callerPath, productId);
        }

        public static List<Installation> GetInstallations()
        {
            return IntConfig.GetInstallations();
        }

        public static Installation? GetInstallation(Guid instId)
        {
            return IntConfig.GetInstallation(instId);
        }

        public static bool ChangeChannel(Guid instId, Guid channel)
        {
            if (!IntConfig.Load()) return false;
            Installation? oldInst = IntConfig.GetInstallation(instId);
            if (oldInst is null)
            {
                IntConfig.Unlock();
                return false;
            }
            oldInst.ChannelId = channel;
            // Only the channel id changes and the installation's version is left as it is. Save
            // runs only if SetInstallation returns true.
            return IntConfig.SetInstallation(oldInst) && IntConfig.Save(true);
        }

        public static bool MakeDefault(Installation inst)
        {
            if (!IntConfig.Load()) return false;
            IntConfig.SetDefault(inst);
            // The default is written to the registry before saving, so the registry entry changes
            // even if Save then returns false.
            RegUtil.WriteDefaultInst(inst);
            return IntConfig.Save(true);
        }

        public static bool IsDefault(Installation inst)
        {
            if (!IntConfig.LoadAndUnlock()) return false;
            return IntConfig.IsDefault(inst);
        }

        public static Installation? GetDefault(Guid productId)
        {
            if (!IntConfig.LoadAndUnlock()) return null;
            return IntConfig.GetDefault(productId);
        }

        public static void Unlock()
        {
            IntConfig.Unlock();
        }
    }
}
