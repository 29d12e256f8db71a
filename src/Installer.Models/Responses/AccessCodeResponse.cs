/*
 * Access code as returned, with optional expiry and usage timestamps plus the single-use flag.
 */
namespace Installer.Models.Responses;
public class AccessCodeResponse
{
    public Guid AccessCodeId { get; set; }
    public Guid ChannelId { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public DateTime? Used { get; set; }
    public bool SingleUse { get; set; }
}
