/*
 * Request data for an access code: channel, optional expiry and single-use flag.
 */
namespace Installer.Models.Requests;
public class CreateAccessCodeRequest
{
    public Guid? ChannelId { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public bool SingleUse { get; set; }
}
