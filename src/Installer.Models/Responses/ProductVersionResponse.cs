/*
 * Product version as returned, extending the fields of CreateVersionRequest with an id, lifecycle
 * dates and status flags, and nesting file extension, shortcut and context menu item responses.
 */
namespace Installer.Models.Responses;

public class ProductVersionResponse
{
    public Guid ProductVersionId { get; set; }
    public string? ProductVersionNumber { get; set; }
    public Guid ProductId { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// Non-nullable, unlike the other dates, so it always holds a value, DateTime.MinValue if never
    /// set.
    /// </summary>
    public DateTime DateCreated { get; set; }
    public DateTime? DatePublished { get; set; }
    public DateTime? DateClosed { get; set; }
    public DateTime? DateReverted { get; set; }
    public DateTime? EndOfSupport { get; set; }
    public bool Installable { get; set; }
    public bool Reverted { get; set; }
    public string? ChangelogUrl { get; set; }
    public string? IconPath { get; set; }
    public string? StartupString { get; set; }
    public bool Archived { get; set; }

    public List<FileExtensionResponse> FileExtensions { get; set; } = new();
    public List<ShortcutResponse> Shortcuts { get; set; } = new();
    public List<ContextMenuItemResponse> ContextMenuItems { get; set; } = new();
}
