using System;
using System.Collections.Generic;

namespace Installer.Client.Core
{
    /// <summary>
    /// Contains the result of an installation check for a new product
    /// </summary>
    public class CheckResult
    {
        /// <summary>
        /// [Ignore for ALT] Check result code
        /// </summary>
        public CheckResultCode Code { get; set; }

        /// <summary>
        /// [Ignore for ALT] Existing installation id (if installed already)
        /// </summary>
        public Guid? InstallationId { get; set; }

        /// <summary>
        /// Products that need to be installed additionally (if any)
        /// </summary>
        public List<Guid> RequiredProducts { get; set; } = new List<Guid>();

        /// <summary>
        /// [Ignore for ALT] Processes that need to be closed in order to continue (if any)
        /// </summary>
        public List<int> Processes { get; set; } = new List<int>();
    }

    /// <summary>
    /// Extensions for check result code
    /// </summary>
    public static class CheckExtensions
    {
        /// <summary>
        /// Code to string
        /// </summary>
        /// <param name="code">Code</param>
        /// <returns>String</returns>
        public static string UserFriendlyString(this CheckResultCode code)
        {
            // The switch maps each code to a fixed English phrase, not a localized text. Any value
            // without an arm, including a cast integer outside the enum, falls to the discard arm
            // and shows "unknown".
            return code switch
            {
                CheckResultCode.ItsAllFine =>
                    "okay",
                CheckResultCode.CombinationInstalled =>
                    "conflict with existing installation",
                CheckResultCode.ExecuteAsUpdate =>
                    "should execute as update",
                CheckResultCode.Denied =>
                    "product does not allow multiple installations",
                CheckResultCode.Failed =>
                    "check could not be completed",
                CheckResultCode.RunningProcesses =>
                    "a running process is blocking this action",
                CheckResultCode.ProductsMissing =>
                    "product is missing dependencies",
                CheckResultCode.IsDependency =>
                    "this product is a dependency",
                _ =>
                    "unknown",
            };
        }
    }
}
