/*
 * Keeps the installations configuration in one JSON file, loaded into a shared static object and
 * guarded by a file lock from Semaphore. Writers call Load, which takes the lock and keeps it,
 * then change the in-memory object through the add, set, remove and default methods, then call
 * Save, which writes the file and by default releases the lock. Read helpers reload through
 * LoadAndUnlock unless this process already owns the lock; in that case they use the in-memory
 * state as it is, so pending edits are not overwritten. Save writes through a backup copy and
 * verifies the result.
 */
using Installer.Client.Core.Utilities;
using Sharpunits.IO;
using Sharpunits.Serialization;
using Directory = Sharpunits.IO.Directory;
using File = Sharpunits.IO.File;
using Path = Sharpunits.IO.Path;
using Semaphore = Installer.Client.Core.Utilities.Semaphore;

namespace Installer.Client.Core.Internal;

internal static class IntConfig
{
    private static readonly string _configFile = Path.Combine(FileSystem.ObleroData, "env.json");
    private static readonly string _backupFile = _configFile + ".bck";
    /// <summary>
    /// Shared in-memory configuration. It starts empty and stays empty if no file exists yet.
    /// </summary>
    internal static Configuration _loadedConfig = new();

    internal static bool IsLocked()
    {
        return Semaphore.IsLocked(_configFile);
    }

    internal static bool Unlock()
    {
        return Semaphore.UnlockFile(_configFile);
    }

    internal static bool Lock()
    {
        return Semaphore.LockFile(_configFile);
    }

    /// <summary>
    /// Loads, then releases the lock at once. It returns false only when the lock could not be
    /// taken.
    /// </summary>
    internal static bool LoadAndUnlock()
    {
        // For read operations
        if (Load())
            Unlock();
        else
            return false;

        return true;
    }

    /// <summary>
    /// On success the lock stays held for the caller. A missing file is not an error: Load returns
    /// true and leaves _loadedConfig as it was. If the file fails to parse or deserializes to null,
    /// Load releases the lock and rethrows.
    /// </summary>
    internal static bool Load()
    {
        // For write operations
        if (!Lock()) return false;

        if (File.Exists(_configFile))
        {
            try
            {
                var conf = Json.Deserialize<Configuration>(File.ReadAllText(_configFile));
                if (conf is null) throw new Exception("Configuration file is corrupted!");

                _loadedConfig = conf;
                return true;
            }
            catch
            {
                Unlock();
                throw;
            }
        }

        return true;
    }

    internal static bool Save(bool unlock = true)
    {
        Directory.Create(File.GetDirectory(_configFile));
        
        // Refuses to write while another holder has the lock. A file that nobody has locked is
        // written anyway.
        if (Semaphore.IsLocked(_configFile) && !Semaphore.OwnsLock(_configFile)) return false;
        
        // A leftover backup is removed first so that the copy below can create it afresh.
        if (File.Exists(_backupFile))
            File.Delete(_backupFile);

        if (File.Exists(_configFile))
            File.Copy(_configFile, _backupFile);

        var content = Json.Serialize(_loadedConfig);
        File.WriteAllText(_configFile, content);

        // Reads the file back and compares it with what was serialized. Only on an exact match is
        // the backup discarded.
        if (File.ReadAllText(_configFile) == content)
        {
            File.Delete(_backupFile);

            if (unlock)
                Unlock();

            return true;
        }

        // On a mismatch the previous file is restored from the backup.
        File.Delete(_configFile);
        File.Move(_backupFile, _configFile);

        if (unlock)
            Unlock();

        return false;
    }

    internal static void AddInstallation(Installation inst)
    {
        _loadedConfig.Installations.Add(inst);
    }

    internal static bool SetInstallation(Installation inst)
    {
        if (!RemoveInstallation(inst.InstallationId)) return false;

        AddInstallation(inst);
        return true;
    }

    internal static bool RemoveInstallation(Guid instId)
    {
        // If no entry has the id, Find yields null and Remove returns false, which makes
        // SetInstallation add nothing.
        return _loadedConfig.Installations.Remove(
            _loadedConfig.Installations.Find(x => x.InstallationId == instId)!);
    }

    internal static Installation? GetInstallation(Guid instId)
    {
        if (!Semaphore.OwnsLock(_configFile))
            if (!LoadAndUnlock())
                return null;

        return _loadedConfig.Installations.Find(x => x.InstallationId == instId);
    }

    internal static List<Installation>? GetInstallations()
    {
        if (!Semaphore.OwnsLock(_configFile))
            if (!LoadAndUnlock())
                return null;

        return _loadedConfig.Installations;
    }

    internal static Installation? MatchInstallation(string path, Guid productId)
    {
        if (!Semaphore.OwnsLock(_configFile))
            if (!LoadAndUnlock())
                return null;

        return _loadedConfig.Installations.Find(x =>
            x.ProductId == productId && Directory.Exists(x.Location) && Path.EqualOrChild(path, x.Location));
    }

    internal static Installation? GetDefault(Guid productId)
    {
        // Looks up the default in the configuration already in memory; only GetInstallation below
        // may reload the file.
        var found = _loadedConfig.Defaults.TryGetValue(productId, out var instId);
        
        if (found) return GetInstallation(instId);
        
        return null;
    }

    internal static bool IsDefault(Installation inst)
    {
        return _loadedConfig.Defaults.ContainsKey(inst.ProductId) &&
               _loadedConfig.Defaults[inst.ProductId] == inst.InstallationId;
    }

    internal static void SetDefault(Installation inst)
    {
        // Adds or overwrites the product's default in memory only; a Save is needed to persist it.
        if (_loadedConfig.Defaults.ContainsKey(inst.ProductId))
            _loadedConfig.Defaults[inst.ProductId] = inst.InstallationId;
        else
            _loadedConfig.Defaults.Add(inst.ProductId, inst.InstallationId);
    }
}
