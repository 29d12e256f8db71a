/*
 * Reads two or three dot-separated numbers, with an optional leading "v" and a dropped "-" or "+"
 * suffix; a missing patch becomes 0, so "v2.5-rc1" gives 2.5.0.
 */
using System.Text.RegularExpressions;
using Installer.Models;

namespace Installer.Utilities;

public static class SemanticVersioning
{
    public static bool TryParse(string? input, out VersionNumber version)
    {
        // Each part is at most nine digits, so int.Parse cannot overflow; null is matched as empty
        // and fails.
        var match = Regex.Match(input ?? "", @"^v?(\d{1,9})\.(\d{1,9})(?:\.(\d{1,9}))?(?:[-+].*)?$");
        version = null!;
        if (!match.Success) return false;

        version = new VersionNumber
        {
            Major = int.Parse(match.Groups[1].Value),
            Minor = int.Parse(match.Groups[2].Value),
            Patch = match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : 0
        };
        return true;
    }
}
