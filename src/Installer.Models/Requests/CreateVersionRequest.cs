/*
 * Describes a product version to create, bundling its file extensions, shortcuts and context menu
 * items as nested create requests.
 */
namespace Installer.Models.Requests;

public class CreateVersionRequest
{
    public string? ProductVersionNumber { get; set; }
    /// <summary>
    /// Non-nullable, so an omitted value stays Guid.Empty.
    /// </summary>
    public Guid ProductId { get; set; }
    public string? Description { get; set; }
    public string? ChangelogUrl { get; set; }
    public string? IconPath { get; set; }
    public string? StartupString { get; set; }
    public List<CreateFileExtensionRequest> FileExtensions { get; set; } = new();
    public List<CreateShortcutRequest> Shortcuts { get; set; } = new();
    public List<CreateContextMenuItemRequest> ContextMenuItems { get; set; } = new();
}
