/*
 * Expands placeholders in text taken from version metadata. Each {name} token is replaced by a
 * value from the installation or the metadata, and then %VAR% environment references are expanded.
 * Unknown tokens are written back unchanged, so they survive both passes.
 */
using System.Text.RegularExpressions;
using Installer.Models;
using Installer.Utilities;

namespace Installer.Client.Core.Utilities;

internal static class Variables
{
    internal static string? ExpandString(string? inpt, Installation inst, MetaData meta)
    {
        if (inpt is null) return null;

        var ret = inpt;
        // The lazy .+? stops at the first closing brace, so "{appdir}\{prod_name}" yields two
        // tokens rather than one that spans both. Replace changes every occurrence of a token, so
        // the first match already handles any repeats of it.
        var matches = Regex.Matches(inpt, @"(\{(.+?)\})").Cast<Match>();
        foreach (var match in matches) ret = ret.Replace(match.Groups[1].Value, ExpandSingle(match.Groups[2].Value, inst, meta));

        // Runs after token replacement so that values such as the startmenu path, which contains
        // %ProgramData%, are resolved as well.
        ret = Environment.ExpandEnvironmentVariables(ret);
        return ret;
    }

    /// <summary>
    /// Same steps without an installation, so appdir and appfolder are left as tokens.
    /// </summary>
    internal static string? ExpandString(string? inpt, MetaData meta)
    {
        if (inpt is null) return null;

        var ret = inpt;
        var matches = Regex.Matches(inpt, @"(\{(.+?)\})");
        foreach (Match match in matches)
            ret = ret.Replace(match.Groups[1].Value, ExpandSingle(match.Groups[2].Value, meta));

        ret = Environment.ExpandEnvironmentVariables(ret);
        return ret;
    }

    internal static string ExpandSingle(string inpt, Installation inst, MetaData meta)
    {
        string ret;
        switch (inpt)
        {
            // Both names give the install location; every other name is resolved from metadata
            // alone.
            case "appdir" or "appfolder":
                ret = inst.Location;
                break;
            default:
                ret = ExpandSingle(inpt, meta);
                break;
        }

        return ret;
    }

    internal static string ExpandSingle(string inpt, MetaData meta)
    {
        // When the version number does not parse, vers is null and the version-derived tokens
        // below come out empty.
        SemanticVersioning.TryParse(meta.Version.ProductVersionNumber, out var vers);

        string ret;
        switch (inpt)
        {
            case "startmenu":
                ret = $@"%ProgramData%\Microsoft\Windows\Start Menu\Programs\{meta.Product.Name}";
                break;
            case "arkeysdir":
                ret = FileSystem.ObleroRoot();
                break;
            case "arkeyshared":
                ret = Sharpunits.IO.Path.Combine(FileSystem.ObleroRoot(), "shared");
                break;
            case "arkeydata":
                ret = FileSystem.ObleroData;
                break;
            case "arkeyuser":
                ret = FileSystem.UserData;
                break;
            case "vers_number":
                ret = meta.Version.ProductVersionNumber;
                break;
            case "vers_major":
                // Interpolating a null Major produces an empty string.
                ret = $"{vers?.Major}" ?? "";
                break;
            case "vers_short_number":
                ret = vers?.ToStableString() ?? "";
                break;
            case "vers_id":
                ret = meta.Version.ProductVersionId.ToString();
                break;
            case "prod_name":
                ret = meta.Product.Name;
                break;
            case "prod_id":
                ret = meta.Product.ProductId.ToString();
                break;
            case "channel":
                // Gives a leading space and the channel name in parentheses, e.g. " (Beta)", or
                // nothing when the channel does not append its name.
                ret = meta.Channel.AppendNameToVersion ? $" ({meta.Channel.Name})" : "";
                break;
            default:
                ret = "{" + inpt + "}";
                break;
        }

        return ret;
    }
}
