/*
 * Holds one process-wide API connection, created lazily with the default URL. SetConnection
 * replaces it for later GetConnection calls; connections already handed out keep their settings.
 */
using Installer.Client.ApiClient;

namespace Installer.Client.Core.Utilities;

internal static class WebApi
{
    internal const string DefaultUrl = "https://updater.example/api";
    private static Connection? _connection;

    internal static Connection GetConnection()
    {
        _connection ??= new Connection { Url = DefaultUrl };
        return _connection;
    }

    internal static void SetConnection(string url, string apiKey = "")
    {
        _connection = new Connection { Url = url, ApiKey = apiKey };
    }
}
