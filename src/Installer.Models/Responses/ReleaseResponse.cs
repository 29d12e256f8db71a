/*
 * Identifies a release by its product, version and channel ids.
 */
namespace Installer.Models.Responses;

public class ReleaseResponse
{
    public Guid ProductId { get; set; }
    public Guid VersionId { get; set; }
    public Guid ChannelId { get; set; }
}
