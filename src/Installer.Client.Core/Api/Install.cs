/*
 * Runs a fresh product installation. PreCheck can be called on its own under LoadAndUnlock, and
 * Execute repeats the same check after Load before creating and installing. Execute proceeds only
 * when the check reports ItsAllFine or ProductsMissing. Any other code, a null new installation or
 * an exception unlocks the configuration instead.
 */
using Installer.Client.ApiClient;
using Installer.Client.Core.Internal;
using Installer.Client.Core.Utilities;
using Installer.Models;
using Installer.Models.Responses;

namespace Installer.Client.Core.Api
{
    public static class Install
    {
        public static CheckResult PreCheck(ProductResponse prod, Guid versId, Guid chanId)
        {
            if (!IntConfig.LoadAndUnlock()) return new()
            {
                Code = CheckResultCode.Failed
            };

            return IntInstall.PreCheck(prod, versId, chanId);
        }

        public static async Task<bool> Execute(ProductResponse prod, ProductVersionResponse vers, ChannelResponse chan,
            InstallationOptions opts, bool makeDefault, IProgress<ProgressData> progress)
        {
            try
            {
                if (!IntConfig.Load()) return false;

                // The ids come from the objects passed in, so the check covers exactly the version
                // and channel that will be installed.
                var preCheck = IntInstall.PreCheck(prod, vers.ProductVersionId, chan.ChannelId);
                switch (preCheck.Code)
                {
                    case CheckResultCode.ItsAllFine:
                    case CheckResultCode.ProductsMissing:
                        var meta = new MetaData(prod, vers, chan);
                        var newInst = IntInstall.Create(meta, opts, makeDefault);
                        if (newInst == null)
                        {
                            IntConfig.Unlock();
                            return false;
                        }

                        var res = await IntInstall.ExecuteInstall(newInst, meta, progress);
                        // The installation record is stored and saved whatever ExecuteInstall
                        // returns, so a failed install still leaves a record. The caller gets the
                        // install result, not Save's result.
                        IntConfig.SetInstallation(newInst);
                        IntConfig.Save(true);
                        return res;
                    default:
                        IntConfig.Unlock();
                        return false;
                }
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
