/*
 * Handles updates of an existing installation. CheckUpdate asks the server whether a newer version
 * exists, GetUpdateSize totals the bytes that differ between two versions, and CheckPreUpdate
 * validates a target version. UpdateProduct repeats the pre-update check itself and fetches the
 * product, the channel and both versions. It records the new version on the installation before
 * files change, then saves again after IntUpdate.ExecuteUpdate.
 */
using Installer.Client.ApiClient;
using Installer.Client.Core.Internal;
using Installer.Client.Core.Utilities;
using Installer.Models;
using Installer.Models.Responses;

namespace Installer.Client.Core.Api
{
    public static class Update
    {
        public static async Task<GetUpdateResponse?> CheckUpdate(Guid instId, bool fromUpdater = true)
        {
            // Reads the installation without calling Load first. The scheduled flag passed on from
            // here is always false.
            Installation? inst = IntConfig.GetInstallation(instId);
            if (inst is null) return null;
            return await IntUpdate.CheckUpdate(inst, fromUpdater, false);
        }

        public static async Task<long> GetUpdateSize(Guid source, Guid target)
        {
            var res = await ApiVersion.Compare(source, target, WebApi.GetConnection());
            if (res.Code != ApiClient.ResultType.Success) return -1;
            // Only positive sizes count, and failure returns -1 so callers can tell it apart from
            // a zero-byte difference. For example, file sizes 100, 0 and 50 give 150.
            return res.Value.Where(x => x.Size > 0).Sum(x => x.Size);
        }

        public static async Task<CheckResult> CheckPreUpdate(Guid instId, GetUpdateResponse update)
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

            return await IntUpdate.CheckPreUpdate(inst, update.AvailableVersion);
        }

        public static async Task<bool> UpdateProduct(Guid instId, Guid newVId, IProgress<ProgressData> progress)
        {
            try
            {
                if (!IntConfig.Load()) return false;

                Connection conn = WebApi.GetConnection();
                Installation? inst = IntConfig.GetInstallation(instId);
                if (inst is null)
                {
                    IntConfig.Unlock();
                    return false;
                }

                var preCheck = await IntUpdate.CheckPreUpdate(inst, newVId);
                // Only ItsAllFine lets the update proceed; unlike install, no other check code is
                // accepted.
                if (preCheck.Code != CheckResultCode.ItsAllFine)
                {
                    IntConfig.Unlock();
                    return false;
                }

                var prod = (await ApiProduct.GetProduct(inst.ProductId, conn)).Value;
                var chan = (await ApiChannel.GetChannel(inst.ChannelId, conn)).Value;
                var oldVers = (await ApiVersion.GetVersion(inst.VersionId, conn)).Value;
                var vers = (await ApiVersion.GetVersion(newVId, conn)).Value;
                if (prod is null || chan is null || oldVers is null || vers is null)
                {
                    IntConfig.Unlock();
                    return false;
                }

                inst.VersionId = newVId;
                inst.Name = prod.Name;
                inst.Version = vers.ProductVersionNumber;

                // The new version id, name and version number are saved before ExecuteUpdate
                // without asking to unlock, so the stored configuration points at the target
                // version while files are being replaced.
                IntConfig.Save(false);

                var res = await IntUpdate.ExecuteUpdate(inst, oldVers, vers, progress);

                IntConfig.SetInstallation(inst);
                IntConfig.Save(unlock: true);

                return res;
            }
            catch (Exception e)
            {
                Logging.LogException(e);
                IntConfig.Unlock();
                throw;
            }
        }
    }
}
