/*
 * Answer to GetUpdateRequest: product, available version id and a new-version flag.
 */
namespace Installer.Models.Responses;

public class GetUpdateResponse
{
    public Guid ProductId { get; set; }
    public Guid AvailableVersion { get; set; }
    public bool NewVersion { get; set; }
}
