namespace Installer.Models;

public class VersionNumber
{
    public int Major { get; set; }
    public int Minor { get; set; }
    public int Patch { get; set; }

    /// <summary>
    /// Numeric version without a pre-release suffix
    /// </summary>
    public string ToStableString()
    {
        // Patch is zero when the parsed input had none.
        return $"{Major}.{Minor}.{Patch}";
    }
}
