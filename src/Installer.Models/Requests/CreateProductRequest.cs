/*
 * Describes a product to create, optionally under a parent product and with a default channel.
 */
namespace Installer.Models.Requests;

public class CreateProductRequest
{
    public Guid? ParentProductId { get; set; }
    public Guid? DefaultChannelId { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public bool AllowSidebySide { get; set; }
    public bool PurgeFiles { get; set; }
    public bool RequireLicense { get; set; }

    /// <summary>
    /// Ids of other products; starts empty rather than null.
    /// </summary>
    public List<Guid> RequiredProducts { get; set; } = new();
}
