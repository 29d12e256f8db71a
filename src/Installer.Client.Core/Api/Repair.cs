/*
 * Repairs an existing installation after loading the configuration. It fetches product, channel
 * and version remotely, builds MetaData, hands off to IntRepair and then saves with unlock.
 */
using Installer.Client.ApiClient;
using Installer.Client.Core.Internal;
using Installer.Client.Core.Utilities;
using Installer.Models;

namespace Installer.Client.Core.Api
{
    public static class Repair
    {
        public static async Task<bool> Execute(Installation inst, IProgress<ProgressData> progress)
        {
            try
            {
                if (!IntConfig.Load()) return false;

                Connection conn = WebApi.GetConnection();

                // Result codes are not checked; Value is read directly. If any of the three
                // lookups gives null, the repair unlocks and returns false.
                var prod = (await ApiProduct.GetProduct(inst.ProductId, conn)).Value;
                var chan = (await ApiChannel.GetChannel(inst.ChannelId, conn)).Value;
                var vers = (await ApiVersion.GetVersion(inst.VersionId, conn)).Value;
                if (prod is null || chan is null || vers is null)
                {
                    IntConfig.Unlock();
                    return false;
                }

                var res = await IntRepair.ExecuteRepair(inst, new MetaData(prod, vers, chan), progress);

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
