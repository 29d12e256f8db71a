/*
 * Builds a MetaData from product, version and channel and passes it to Variables.ExpandString to
 * substitute variables in a string, with or without an installation. Resume forwards to
 * ResumeFile.
 */
using Installer.Client.Core.Utilities;
using Installer.Models.Responses;

namespace Installer.Client.Core.Api
{
    public static class CoreUtil
    {
        public static string Expand(string inpt, Installation inst, ProductResponse prod, ProductVersionResponse vers, ChannelResponse chan)
        {
            return Variables.ExpandString(inpt, inst, new MetaData(prod, vers, chan));
        }

        public static string Expand(string inpt, ProductResponse prod, ProductVersionResponse vers, ChannelResponse chan)
        {
            return Variables.ExpandString(inpt, new MetaData(prod, vers, chan));
        }

        public static void Resume(string installationPath, string name)
        {
            ResumeFile.Resume(installationPath, name);
        }
    }
}
