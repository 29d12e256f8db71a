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

                var chk1 = await ApiProduct.GetProduct(inst.ProductId, conn);
                var prod = chk1.Value;
                var chk2 = await ApiChannel.GetChannel(inst.ChannelId, conn);
                var chan = chk2.Value;
                var chk3 = await ApiVersion.GetVersion(inst.VersionId, conn);
                var vers = chk3.Value;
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
