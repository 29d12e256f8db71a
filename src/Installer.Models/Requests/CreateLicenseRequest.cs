/*
 * Request to create a license; carries only the customer's numeric identifier.
 */
namespace Installer.Models.Requests;
public class CreateLicenseRequest
{
    public long CustomerId { get; set; }
}
