/*
 * Holds the base URL and API key used by every request; both default to empty strings.
 */
namespace Installer.Client.ApiClient
{
    public class Connection
    {
        public string Url { get; set; } = string.Empty;
        public string ApiKey { get; set; } = string.Empty;
    }
}
