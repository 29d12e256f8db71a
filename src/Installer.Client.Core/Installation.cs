using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Models;

namespace Installer.Client.Core
{
    /// <summary>
    /// Represents a local installation
    /// </summary>
    public class Installation
    {
        /// <summary>
        /// [Ignore for ALT] Installation id
        /// </summary>
        public Guid InstallationId { get; set; }

        /// <summary>
        /// [Ignore for ALT] Product id (id of Product)
        /// </summary>
        public Guid ProductId { get; set; }

        /// <summary>
        /// [Ignore for ALT] Version id (id of Product Version / Release)
        /// </summary>
        public Guid VersionId { get; set; }

        /// <summary>
        /// [Ignore for ALT] Channel id (id of Installation Channel)
        /// </summary>
        public Guid ChannelId { get; set; }

        /// <summary>
        /// Product Name of this installation
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Version of this installation
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Installation directory
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// [Ignore for ALT] Installation is default
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// [Ignore for ALT] List of dependency product ids
        /// </summary>
        public List<Guid> Dependencies { get; set; } = new List<Guid>();

        /// <summary>
        /// Configured installation options
        /// </summary>
        public InstallationOptions Options { get; set; } = new InstallationOptions();
    }

    /// <summary>
    /// Installation options of an installation
    /// </summary>
    public class InstallationOptions
    {
        /// <summary>
        /// [Ignore for ALT] Check for updates automatically
        /// </summary>
        public bool AutoCheck { get; set; }

        /// <summary>
        /// [Ignore for ALT] Update Product automatically
        /// </summary>
        public bool AutoUpdate { get; set; }

        /// <summary>
        /// [Ignore for ALT] Predownload updates (automatic download before the update needs to be installed)
        /// </summary>
        public bool PreDownload { get; set; }

        /// <summary>
        /// [Ignore for ALT] Registered file extensions
        /// </summary>
        public List<LocalFileExtension> Extensions { get; set; } = new List<LocalFileExtension>();

        /// <summary>
        /// Created shortcuts
        /// </summary>
        public List<LocalShortcut> Shortcuts { get; set; } = new List<LocalShortcut>();

        /// <summary>
        /// Registered context menu items
        /// </summary>
        public List<LocalContextMenuItem> ContextMenuItems { get; set; } = new List<LocalContextMenuItem>();
    }

    /// <summary>
    /// Local file extension element
    /// </summary>
    public class LocalFileExtension
    {
        /// <summary>
        /// [Ignore for ALT] Original object from the web response
        /// </summary>
        public Models.Responses.FileExtensionResponse Original { get; set; }

        /// <summary>
        /// Text to show in the Windows context menu
        /// </summary>
        public string MenuText { get; set; }

        /// <summary>
        /// Local path to the icon for the file extension
        /// </summary>
        public string IconPath { get; set; }

        /// <summary>
        /// Command to execute when opening the file with the context menu actions
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// [Ignore for ALT] Prog id for the registry
        /// </summary>
        public string ProgId { get; set; }

        /// <summary>
        /// [Ignore for ALT] File type description
        /// </summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// Local shortcut
    /// </summary>
    public class LocalShortcut
    {
        /// <summary>
        /// [Ignore for ALT] Original object from the web response
        /// </summary>
        public Models.Responses.ShortcutResponse Original { get; set; }

        /// <summary>
        /// Path where the shortcut should be saved
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Shortcut name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Icon path of the shortcut
        /// </summary>
        public string IconPath { get; set; }

        /// <summary>
        /// Target path of the shortcut (what is the shortcut pretending to be)
        /// </summary>
        public string Target { get; set; }
    }

    /// <summary>
    /// Local context menu item
    /// </summary>
    public class LocalContextMenuItem
    {
        /// <summary>
        /// [Ignore for ALT] Original object from the web response
        /// </summary>
        public Models.Responses.ContextMenuItemResponse Original { get; set; }

        /// <summary>
        /// Name of the item in the context menu
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Icon path of the context menu item
        /// </summary>
        public string IconPath { get; set; }

        /// <summary>
        /// Command to execute when clicking the item
        /// </summary>
        public string Command { get; set; }
    }
}
