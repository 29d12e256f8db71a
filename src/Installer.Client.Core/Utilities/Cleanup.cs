/*
 * Best-effort removal of *.tmp files found under an installation's location; a file that cannot be
 * deleted is skipped silently so the remaining files are still tried.
 */
using System.IO;
using Installer.Models;

namespace Installer.Client.Core.Utilities
{
    internal static class Cleanup
    {
        internal static void CleanTempFiles(Installation inst)
        {
            Sharpunits.IO.Directory
                .GetFiles(inst.Location, "*.tmp", true)
                .ForEach(x =>
                {
                    try
                    {
                        Sharpunits.IO.File.Delete(x);
                    }
                    catch { }
                });
        }
    }
}
