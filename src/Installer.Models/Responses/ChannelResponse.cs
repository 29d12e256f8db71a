/*
 * Channel as returned, mirroring the fields of CreateChannelRequest plus its ChannelId.
 */
namespace Installer.Models.Responses;
public class ChannelResponse
{
    public Guid ChannelId { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public bool ShowInList { get; set; }
    public bool InternalOnly { get; set; }
    public bool AppendNameToVersion { get; set; }
    public bool Protect { get; set; }
}
