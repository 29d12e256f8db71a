/*
 * Exposes the state and lifecycle of the installer's own installation. Status, path and the
 * installation record come from IntClient, while product and version data is fetched remotely
 * using IntClient.InstallerProductId. EnsureStatus drives the whole flow: it installs the runtime
 * if needed, then installs, updates or does nothing, and finally repairs any installation that
 * exists. Install and Update load the configuration first and end with either Save(unlock: true)
 * or Unlock. On an exception they log it and unlock before rethrowing.
 */
using System.Runtime.InteropServices;

using Installer.Client.ApiClient;
using Installer.Client.Core.Internal;
using Installer.Client.Core.Utilities;
using Installer.Models;
using Installer.Models.Responses;

namespace Installer.Client.Core.Api
{
    public static class Client
    {
        public static bool GetInstallStatus()
        {
            return IntClient.IsInstalled();
        }

        public static Installation? GetInstallation()
        {
            return IntClient.GetInstallation();
        }

        public static string GetPath()
        {
            return IntClient.InstallerPath();
        }

        public static async Task<ProductResponse?> GetProduct()
        {
            var res = await ApiProduct.GetProduct(IntClient.InstallerProductId, WebApi.GetConnection());
            if (res.Code != ApiClient.ResultType.Success) return null;
            return res.Value;
        }

        public static async Task<ProductVersionResponse?> GetCurrentVersion()
        {
            // With no installation record, this yields null before any request is made.
            Guid? id = IntClient.GetInstallation()?.VersionId;
            if (id is null) return null;

            var res = await ApiVersion.GetVersion((Guid)id, WebApi.GetConnection());
            if (res.Code != ApiClient.ResultType.Success) return null;

            return res.Value;
        }

        public static async Task<ProductVersionResponse?> GetLatestVersion()
        {
            ProductResponse? prod = await GetProduct();
            if (prod is null) return null;

            var conn = WebApi.GetConnection();
            // The latest version is whatever is current on the product's default channel.
            // DefaultChannelId must be set, because calling .Value on a null nullable throws
            // InvalidOperationException.
            var res = await ApiProduct.GetCurrent(IntClient.InstallerProductId, prod.DefaultChannelId!.Value, conn);
            if (res.Code != ApiClient.ResultType.Success) return null;

            return res.Value;
        }

        public static async Task<bool> EnsureStatus(byte[] runtimesetup, IProgress<ProgressData> progress)
        {
            bool result = false;

            // The runtime check and install happen outside the try block, so a failure here
            // reaches the caller instead of being swallowed.
            if (!NetRuntime.NetCoreInstalled("WindowsDesktop.App 6"))
            {
                NetRuntime.InstallRuntime(runtimesetup);
            }

            try
            {
                if (!GetInstallStatus())
                {
                    result = await Install(progress);
                }
                else if (await HasUpdate(false, false))
                {
                    result = await Update(progress);
                }
                else
                {
                    result = true;
                }
            }
            catch
            {
                /// so the program doesn't crash
            }

            // Exceptions from install, update or the update check are swallowed above and leave
            // result false. Repair then runs on any existing installation and its outcome replaces
            // result. For example, a failed update followed by a successful repair returns true.
            Installation? inst = GetInstallation();
            if (inst != null)
            {
                result = await Repair.Execute(inst, progress);
            }
            return result;
        }

        public static async Task<bool> Install(IProgress<ProgressData> progress)
        {
            try
            {
                if (!IntConfig.Load()) return false;

                var res = await IntClient.Install(progress);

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

        public static async Task<bool> HasUpdate(bool fromUpdater, bool scheduled)
        {
            try
            {
                if (!IntConfig.LoadAndUnlock()) return false;

                return await IntClient.CheckUpdate(fromUpdater, scheduled);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
                throw;
            }
        }

        public static async Task<bool> Update(IProgress<ProgressData> progress)
        {
            try
            {
                if (!IntConfig.Load()) return false;

                var res = await IntClient.Update(progress);
                // A failed update releases the configuration without saving. On success, the
                // return value also depends on Save succeeding.
                if (!res) IntConfig.Unlock();

                return res && IntConfig.Save(unlock: true);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
                IntConfig.Unlock();
                throw;
            }
        }

        public static async Task<bool> Uninstall()
        {
            if (!IntConfig.Load()) return false;
            var res = await IntClient.Uninstall();
            if (!res) IntConfig.Unlock();
            else res = IntConfig.Save(unlock: true);
            return res;
        }
    }
}
