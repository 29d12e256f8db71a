/*
 * Carries a shortcut's id, path, name, target and icon path, plus three boolean flags, as plain
 * settable properties.
 */
namespace Installer.Models.Responses;
public class ShortcutResponse
{
    public Guid ShortcutId { get; set; }
    public string? Path { get; set; }
    public string? Name { get; set; }
    public string? Target { get; set; }
    public string? IconPath { get; set; }
    public bool VersionSpecific { get; set; }
    public bool AlwaysInstall { get; set; }
    public bool EnabledByDefault { get; set; }
}
