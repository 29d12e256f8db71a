using System;
using System.Collections.Generic;

namespace Installer.Client.Core
{
    /// <summary>
    /// Represents the configuration used by the installer
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// List of installations in this scope
        /// </summary>
        public List<Installation> Installations { get; set; } = new List<Installation>();

        /// <summary>
        /// Defaults by product id and installation id
        /// </summary>
        public Dictionary<Guid, Guid> Defaults { get; set; } = new Dictionary<Guid, Guid>();
    }
}
