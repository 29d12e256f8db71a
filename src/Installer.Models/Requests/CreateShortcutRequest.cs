/*
 * Describes a shortcut to create: its location, name, target and icon, plus three boolean options
 * that default to false.
 */
namespace Installer.Models.Requests;
public class CreateShortcutRequest
{
    public string? Path { get; set; }
    public string? Name { get; set; }
    public string? Target { get; set; }
    public string? IconPath { get; set; }
    public bool VersionSpecific { get; set; }
    public bool AlwaysInstall { get; set; }
    public bool EnabledByDefault { get; set; }
}
