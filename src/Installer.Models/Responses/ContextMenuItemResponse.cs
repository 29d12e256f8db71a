/*
 * Context menu item as returned; unlike the create request it has no parent id, so nesting appears
 * only through Children.
 */
namespace Installer.Models.Responses;
public class ContextMenuItemResponse
{
    public Guid ContextMenuItemId { get; set; }
    public string? FileExtension { get; set; }
    public string? Name { get; set; }
    public string? IconPath { get; set; }
    public bool VersionSpecific { get; set; }
    public string? Command { get; set; }
    public bool AlwaysInstall { get; set; }
    public bool EnabledByDefault { get; set; }
    /// <summary>
    /// Empty by default rather than null.
    /// </summary>
    public List<ContextMenuItemResponse> Children { get; set; } = [];
}
