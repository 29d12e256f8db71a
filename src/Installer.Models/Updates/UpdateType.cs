/*
 * Update levels; values run from 0 (Major) to 4 (None) in declaration order.
 */
namespace Installer.Models;

public enum UpdateType
{
    Major, Minor, Patch, Micro, None
}
