/*
 * Data types passed between the registry helpers and product setup, plus resume handling.
 * WindowsRegistration carries the fields RegUtil writes into an Add/Remove Programs entry.
 * MetaData bundles the product, version and channel responses used to build install paths.
 * ResumeFile relaunches a program named in a per-product resume file and then deletes that file.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Installer.Models;

namespace Installer.Client.Core
{
    /// <summary>
    /// Internal structure for registering app with Windows
    /// </summary>
    internal class WindowsRegistration
    {
        internal Guid InstallationId { get; set; }
        internal string DisplayName { get; set; }
        internal string DisplayIcon { get; set; }
        internal string DisplayVersion { get; set; }
        /// <summary>
        /// RegUtil writes this value with the DWord registry kind.
        /// </summary>
        internal UInt64 EstimatedSize { get; set; }
        internal DateTime InstallDate { get; set; }
        internal string InstallLocation { get; set; }
        internal string Publisher { get; set; }
        internal string UninstallString { get; set; }
        internal string ModifyPath { get; set; }
        /// <summary>
        /// RegUtil writes the Major and Minor parts as VersionMajor and VersionMinor, while
        /// FullVersion is written as the Version string.
        /// </summary>
        internal VersionNumber Version { get; set; }
        internal string FullVersion { get; set; }
    }

    /// <summary>
    /// Meta data object to contain product, version and channel
    /// </summary>
    public class MetaData
    {
        public Models.Responses.ProductResponse Product { get; set; }
        public Models.Responses.ProductVersionResponse Version { get; set; }
        public Models.Responses.ChannelResponse Channel { get; set; }

        /// <summary>
        /// Constructor for meta data with product, version and channel
        /// </summary>
        public MetaData(Models.Responses.ProductResponse product, Models.Responses.ProductVersionResponse version, Models.Responses.ChannelResponse channel)
        {
            Product = product;
            Version = version;
            Channel = channel;
        }
    }

    public class ResumeFile
    {
        /// <summary>
        /// resumes an installation from resume.txt in the product's data folder
        /// </summary>
        /// <param name="instpath">Installation directory</param>
        /// <param name="name">Product name</param>
        public static void Resume(string instpath, string name)
        {
            // Expands to <ProgramData>\<vendor>\<product name>\resume.txt before use.
            string tempPath = "%PROGRAMDATA%\\Oblero Systems\\"+name+"\\resume.txt";
            
            tempPath = Environment.ExpandEnvironmentVariables(tempPath);

            if(!Sharpunits.IO.File.Exists(tempPath))
            {
                return;
            }

            using(StreamReader reader = new StreamReader(Sharpunits.IO.File.OpenRead(tempPath)))
            {
                // The first line names the program and the second holds an optional argument. Only
                // the file name of the first line is kept, and the first match found under the
                // installation directory is started.
                string? path = reader.ReadLine();
                string? arguments = reader.ReadLine();
                if(path == null)
                {
                    reader.Close();
                    return;
                }
                path = Sharpunits.IO.File.GetName(path);

                List<string> files = Sharpunits.IO.Directory.GetFilesRecursive(instpath, path);
                if(files.Count >= 1)
		        {
                    if(string.IsNullOrEmpty(arguments))
                    {
                        System.Diagnostics.Process.Start(files[0]);
                    }
                    else
                    {
                        // The whole second line goes through as one quoted argument, e.g. a b
                        // becomes "a b".
                        System.Diagnostics.Process.Start(files[0], "\"" + arguments + "\"");
                    }
                }
            }
            // Runs even when no matching program was found; the file is kept only when its first
            // line is missing or when starting the program throws.
            Sharpunits.IO.File.Delete(tempPath);
        }
    }
}
