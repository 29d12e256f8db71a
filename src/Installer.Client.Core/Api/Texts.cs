/*
 * Looks up a localized string by key through Localization.
 */
using Installer.Client.Core.Utilities;

namespace Installer.Client.Core.Api
{
    public static class Texts
    {
        public static string Get(string key)
        {
            return Localization.GetString(key);
        }
    }
}
