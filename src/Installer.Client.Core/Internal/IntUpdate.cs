/*
 * Implements the update steps behind the public Update API. CheckUpdate sends the installation's
 * channel, current version and machine id to the server. CheckPreUpdate decides whether moving to
 * a new version is allowed by looking at running processes, whether the version is installable,
 * and the other installations in IntConfig._loadedConfig. ExecuteUpdate moves the installation,
 * refreshes local and registry data, and builds a file list from the version comparison and the
 * new version's files. It then processes, downloads and installs those files, skipping later steps
 * once one fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Sharpunits.Utilities;
using Installer.Client.ApiClient;
using Installer.Client.Core.Utilities;
using Installer.Models;
using Installer.Models.Requests;
using Installer.Models.Responses;

namespace Installer.Client.Core.Internal
{
    internal static class IntUpdate
    {
        internal static async Task<GetUpdateResponse?> CheckUpdate(Installation inst, bool updater, bool scheduled)
        {
            Connection conn = WebApi.GetConnection();
            ApiResult<GetUpdateResponse> res = await ApiUpdate.CheckUpdate(new GetUpdateRequest
            {
                ChannelId = inst.ChannelId,
                LicenseId = null,
                CurrentVersionId = inst.VersionId,
                MachineId = Machine.GetMachineId(),
                FromUpdater = updater,
                Scheduled = scheduled
            }, conn);
            if (res.Code != ResultType.Success) return null;
            return res.Value;
        }

        public static async Task<CheckResult> CheckPreUpdate(Installation inst, Guid newVersionId)
        {
            Connection conn = WebApi.GetConnection();
            CheckResult result = new()
            {
                Code = CheckResultCode.ItsAllFine,
                InstallationId = null
            };

            // Running processes are checked first and end the check at once, with the list
            // returned in Processes.
            List<int> running = LocalEnvironment.HasRunningProcesses(inst);
            if (running.Count > 0)
            {
                result.Code = CheckResultCode.RunningProcesses;
                result.Processes = running;
                return result;
            }

            var chkVers = await ApiVersion.GetVersion(newVersionId, conn);
            // A missing version and one marked not installable both count as Failed.
            if (chkVers.Value is null || !chkVers.Value.Installable)
            {
                result.Code = CheckResultCode.Failed;
                return result;
            }

            // Each other installation of the same product overwrites Code and InstallationId, so
            // unless a Denied occurs, the last matching one decides. A Denied ends the loop at the
            // start of the next iteration. Example: take other installations B (same product and
            // channel, version X) and C (same product, other channel). Updating to X gives Denied
            // at B, and the loop ends before C is checked.
            foreach (var otherInst in IntConfig._loadedConfig.Installations)
            {
                if (otherInst.InstallationId == inst.InstallationId) continue;
                if (result.Code == CheckResultCode.Denied) break;

                if (otherInst.ProductId == inst.ProductId && otherInst.ChannelId == inst.ChannelId)
                {
                    result.InstallationId = otherInst.InstallationId;
                    // Two installations of one product on one channel may not end up on the same
                    // version.
                    if (otherInst.VersionId == newVersionId)
                    {
                        result.Code = CheckResultCode.Denied;
                    }
                    else
                    {
                        result.Code = CheckResultCode.ItsAllFine;
                    }
                }
                else if (otherInst.ProductId == inst.ProductId)
                {
                    result.InstallationId = otherInst.InstallationId;

                    ChannelResponse currChan = (await ApiChannel.GetChannel(otherInst.ChannelId, conn)).Value;
                    ChannelResponse newChan = (await ApiChannel.GetChannel(inst.ChannelId, conn)).Value;
                    if (currChan is null || newChan is null)
                    {
                        result.Code = CheckResultCode.Failed;
                        return result;
                    }
                    // Installations on different channels of the same product may coexist only if
                    // at least one channel has AppendNameToVersion; otherwise the update is
                    // denied.
                    if (currChan.AppendNameToVersion || newChan.AppendNameToVersion)
                    {
                        result.Code = CheckResultCode.ItsAllFine;
                    }
                    else
                    {
                        result.Code = CheckResultCode.Denied;
                    }
                }
            }

            return result;
        }

        internal static async Task<bool> ExecuteUpdate(Installation inst, ProductVersionResponse oldV,
            ProductVersionResponse newV, IProgress<ProgressData> progress)
        {
            bool success = false;
            List<FileResponse> installList = new();
            FileSystem.InitializeDirectories();
            Connection conn = WebApi.GetConnection();

            ProductResponse prod = (await ApiProduct.GetProduct(inst.ProductId, conn)).Value;
            ChannelResponse chan = (await ApiChannel.GetChannel(inst.ChannelId, conn)).Value;
            // This early return comes before StartAction, so no EndAction is needed here, unlike
            // the file-list failure below.
            if (prod is null || chan is null) return false;
            MetaData newMeta = new(prod, newV, chan);

            Logging.StartAction($"update {prod.Name} from {oldV.ProductVersionNumber} to {newV.ProductVersionNumber}");
            
            await ApiVersion.LogUpdate(oldV.ProductVersionId, newV.ProductVersionId, inst.ChannelId, Machine.GetMachineId(), conn);

            progress.Report(new ProgressData(0, 0, Localization.GetString("preparing_download")));
            var fileRes = await ApiVersion.GetAllFiles(newV.ProductVersionId, conn);
            if (fileRes.Code != ResultType.Success)
            {
                Logging.EndAction();
                return false;
            }
            var res = await ApiVersion.Compare(oldV.ProductVersionId, newV.ProductVersionId, conn);
            if (res.Code == ResultType.Success)
            {
                // Only Remove entries are taken from the comparison. If Compare fails, no removals
                // are queued and the update continues.
                installList.AddRange(res.Value.Where(x => x.State == FileState.Remove));
            }

            success = Download.MoveInstallation(inst, newMeta, progress);

            // Local data and the registry entry are updated even when MoveInstallation failed.
            Windows.UpdateLocals(inst, newMeta);
            RegUtil.UpdateRegistration(Windows.BuildWinReg(inst, newMeta, 0));

            if (success)
            {
                // All files of the new version are added after the removals. ProcessExisting
                // returns the list that is then downloaded and installed.
                installList.AddRange(fileRes.Value);
                installList = (await Download.ProcessExisting(inst, newMeta, installList, progress)).files;
            }

            if (success)
                success = await Download.DownloadFiles(inst, progress, installList);

            if (success)
                success = await Download.InstallFiles(inst, newMeta, installList, progress);

            Logging.EndAction();

            return success;
        }
    }
}
