/*
 * Asks about updates for a channel, identifying the current version, the machine and an optional
 * license.
 */
namespace Installer.Models.Requests;

public class GetUpdateRequest
{
    public Guid ChannelId { get; set; }
    public Guid? LicenseId { get; set; }
    public Guid CurrentVersionId { get; set; }
    public Guid MachineId { get; set; }
    public bool FromUpdater { get; set; }
    public bool Scheduled { get; set; }
}
