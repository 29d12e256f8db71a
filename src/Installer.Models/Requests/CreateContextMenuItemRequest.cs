/*
 * Describes a context menu item to create; items can nest through Children or point at an existing
 * parent through ParentItemId.
 */
namespace Installer.Models.Requests;
public class CreateContextMenuItemRequest
{
    public Guid? ParentItemId { get; set; }
    public string? FileExtension { get; set; }
    public string? Name { get; set; }
    public string? IconPath { get; set; }
    public bool VersionSpecific { get; set; }
    public string? Command { get; set; }
    public bool AlwaysInstall { get; set; }
    public bool EnabledByDefault { get; set; }

    /// <summary>
    /// Initialized empty, so a leaf item has an empty list rather than null.
    /// </summary>
    public List<CreateContextMenuItemRequest> Children { get; set; } = [];
}
