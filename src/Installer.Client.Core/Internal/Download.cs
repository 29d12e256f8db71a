/*
 * Stages, verifies and moves product files for install and repair. DownloadFiles fills a
 * per-version staging folder under the temp directory. It first tries one zip archive, and
 * otherwise fetches each file in parallel with hash checks and retries. InstallFiles then moves
 * the staged files to their install paths and deletes the staging folder. For repair,
 * ProcessExisting first compares the files on disk with the server list, deleting files marked for
 * removal and returning only the missing or outdated ones to download.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using Installer.Client.ApiClient;
using Installer.Client.Core.Utilities;
using Installer.Models;
using Installer.Models.Responses;
using Polly;
using Sharpunits.IO;
using Sharpunits.Utilities;

namespace Installer.Client.Core.Internal;

internal static class Download
{
    /// <summary>
    /// With a count of one this works as an async lock shared by DownloadFiles and ProcessExisting;
    /// it guards directory creation and the running totals and progress reports that parallel
    /// workers update.
    /// </summary>
    private static readonly SemaphoreSlim _semaphore = new(1);

    /// <summary>
    /// Returns true only if every non-removed file ends up staged with the expected hash, or if the
    /// archive extracts. Passing files skips the archive attempt; leaving it null fetches the full
    /// file list once the archive attempt fails.
    /// </summary>
    internal static async Task<bool> DownloadFiles(
        Installation inst,
        IProgress<ProgressData> progress,
        List<FileResponse>? files = null,
        string? root = null)
    {
        // The staging folder is wiped first, so every call starts from an empty root and partial
        // downloads from earlier calls are not reused.
        root ??= GetPreDownloadPath(inst.VersionId);

        // Delete pre-downloads and recreate directory
        if (Directory.Exists(root)) Directory.Delete(root, true);
        Directory.Create(root);

        if (files is null)
        {
            // A successful archive extraction ends the call at once; the per-file loop and its
            // hash checks only run when no archive could be used.
            if (await DownloadVersionArchive(inst.VersionId, root, progress)) return true;

            files = (await ApiVersion.GetAllFiles(inst.VersionId, WebApi.GetConnection())).Value;
        }

        // Totals are in whole decimal megabytes, truncated, and the sum covers every file in the
        // list, including ones in the Remove state that the loop skips.
        var totalSize = SizeInMB(files.Sum(x => x.Size));
        var currentSize = 0L;
        var progressText = Localization.GetString("downloading_files");
        var result = true;
        var exceptions = new ConcurrentQueue<Exception>();

        // Holds the last megabyte value reported, so progress is sent only when the truncated
        // total changes: going from 1,900,000 to 2,100,000 bytes moves 1 to 2 and reports "2 / N
        // MB", while going from 2,100,000 to 2,900,000 reports nothing.
        var MBSize = 0;

        await Parallel.ForEachAsync(files
                .Where(x => x.State != FileState.Remove),
            new ParallelOptions {MaxDegreeOfParallelism = 10},
            async (x, _) => {
                try
                {
                    // Directory and name come from the server response, so the combined path is
                    // normalized and rejected by EnsureInsideRoot if it leaves the staging folder;
                    // the exception is caught below and fails the run.
                    var filePath = Path.GetFullPath(Path.Combine(root, x.Directory, x.Name));
                    EnsureInsideRoot(root, filePath);
                    // Directory creation is serialized so parallel workers creating the same
                    // folder tree do not race each other.
                    await _semaphore.WaitAsync(CancellationToken.None);
                    try { Directory.Create(File.GetDirectory(filePath)); }
                    finally { _semaphore.Release(); }

                    // Skip already existing files with correct hash
                    if (File.Exists(filePath))
                        if (Hashing.HashFromFile(filePath) != x.Hash)
                            File.Delete(filePath);
                        else
                            return;

                    // DownloadFile already retries and verifies the hash, so false here means
                    // every attempt failed; that marks the whole run as failed while the other
                    // files keep downloading.
                    if (await DownloadFile(inst.VersionId, x, filePath))
                    {
                        // The size counter, the comparison and the report all run under the
                        // semaphore, so the read-modify-write of currentSize and MBSize is not
                        // interleaved between workers.
                        await _semaphore.WaitAsync(CancellationToken.None);
                        currentSize += x.Size;

                        if (SizeInMB(currentSize) != MBSize)
                        {
                            MBSize = SizeInMB(currentSize);

                            progress.Report(new ProgressData(SizeInMB(currentSize), totalSize,
                                string.Format(progressText, $"{SizeInMB(currentSize)} / {totalSize} MB")));
                        }

                        _semaphore.Release();
                    }
                    else
                    {
                        result = false;
                    }
                }
                catch (Exception ex)
                {
                    result = false;
                    exceptions.Enqueue(ex);
                }
            });

        // Exceptions from all workers are logged together once the loop finishes, instead of one
        // failure stopping the other downloads.
        if (!exceptions.IsEmpty) Logging.LogException(new AggregateException(exceptions));

        return result;
    }

    /// <summary>
    /// Moves staged files one at a time from root to the final paths built by
    /// FileSystem.BuildFilePath. A missing staged file or an exception fails that file. An install
    /// path that already exists is left untouched and logged, but does not fail the result.
    /// Progress counts only moved files, so it can stop short of fileMax, and the staging root is
    /// deleted at the end even when files failed.
    /// </summary>
    internal static async Task<bool> InstallFiles(
        Installation inst,
        MetaData meta,
        List<FileResponse> files,
        IProgress<ProgressData> progress,
        string? root = null)
    {
        var success = true;
        var fileList = files.Where(x => x.State != FileState.Remove).ToList();
        root ??= GetPreDownloadPath(inst.VersionId);

        var fileMax = fileList.Count;
        var fileCounter = 0;
        var fileString = Localization.GetString("moving_files");

        foreach (var file in fileList)
        {
            var workingFile = true;
            var newPath = Path.Combine(root, file.Directory, file.Name);
            var installPath = FileSystem.BuildFilePath(inst, meta, file);

            Logging.LogDebug("Moving downloaded file: \"" + installPath + "\"");

            try
            {
                // Only the staging path is checked against the root; a path that leaves it throws
                // and is handled as a failed file.
                EnsureInsideRoot(root, newPath);

                // Ensure installation directory
                Directory.Create(File.GetDirectory(installPath));

                if (!File.Exists(newPath))
                {
                    Logging.LogWarning("Downloaded file: " + newPath + " missing from disk");
                    workingFile = false;
                }
                else if (!File.Exists(installPath))
                {
                    File.Move(newPath, installPath);
                    FileSystem.SetPermissions(installPath);
                    progress.Report(new ProgressData(++fileCounter, fileMax, fileString));
                    // continue skips the failure check below, and only moved files advance the
                    // counter.
                    continue;
                }
                else
                {
                    Logging.LogWarning("File: \"" + file.Name + "\" already exists, skipping installation.");
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                workingFile = false;
            }

            if (!workingFile)
            {
                Logging.LogError("File: \"" + file.Name + "\" has not been installed, updated or repaired");
                success = false;
            }
        }

        // Delete pre-downloads
        Directory.Delete(root, true);
        return success;
    }

    /// <summary>
    /// Tries the whole-version archive from the server. It is downloaded to a .zip beside the
    /// staging folder, extracted into extractPath with existing entries overwritten, and deleted in
    /// the finally block whether extraction worked or not. Returns false both when no archive is
    /// available and when extraction throws, and either case makes DownloadFiles fall back to
    /// per-file downloads.
    /// </summary>
    internal static async Task<bool> DownloadVersionArchive(Guid versionId, string extractPath,
        IProgress<ProgressData> progress)
    {
        var conn = WebApi.GetConnection();
        var tempPath = GetArchivePath(versionId);
        var template = "{0} MB / {1} MB";

        // Wraps the caller's progress so each report carries the megabyte counts, e.g. "12 MB / 80
        // MB", in place of its own text before it is forwarded.
        var p = new Progress<ProgressData>(x => {
            x.Text = Localization.GetString("downloading_files", string.Format(template, x.Value, x.Maximum));
            progress.Report(x);
        });

        Logging.LogDebug("Attempting archive download");

        if (!await ApiVersion.DownloadVersionAsync(versionId, tempPath, conn, p))
        {
            Logging.LogDebug("Archive not available, downloading individual files");
            return false;
        }

        try
        {
            progress.Report(new ProgressData(0, 1, Localization.GetString("unpacking_archive")));

            using var file = File.OpenRead(tempPath);
            using var zip = new ZipArchive(file, ZipArchiveMode.Read);
            zip.ExtractToDirectory(extractPath, true);

            Logging.LogDebug("Archive extracted");
            return true;
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return false;
        }
        finally
        {
            if (File.Exists(tempPath)) File.Delete(tempPath);
        }
    }

    /// <summary>
    /// The staging folder path plus .zip, so the archive sits beside its extraction target rather
    /// than inside it.
    /// </summary>
    internal static string GetArchivePath(Guid versionId)
    {
        return GetPreDownloadPath(versionId) + ".zip";
    }

    /// <summary>
    /// One staging folder per version under the user's temp directory; the same version id always
    /// maps to the same folder.
    /// </summary>
    internal static string GetPreDownloadPath(Guid versionId)
    {
        return Path.Combine(System.IO.Path.GetTempPath(), "Oblero Systems", "downloads", $"{versionId}");
    }

    /// <summary>
    /// Moves the installation folder when the location built from meta differs from inst.Location,
    /// then stores the new location in the config; it returns true at once if nothing needs moving.
    /// Any exception reports locked files and returns false. The policy then retries up to five
    /// more times, waiting 250, 500, 750, 1000 and 1250 ms, about 3.75 s in all.
    /// </summary>
    internal static bool MoveInstallation(Installation inst, MetaData meta, IProgress<ProgressData> progress)
    {
        // Save data in settings.json
        var retryPolicy = Policy
            .HandleResult<bool>(x => !x)
            .Retry(5, (x, count) => { Thread.Sleep(250 * count); });

        return retryPolicy.Execute(() => {
            try
            {
                var newPath = FileSystem.BuildInstallDir(meta);

                // Location unchanged
                if (newPath == inst.Location) return true;

                Logging.LogDebug($"Moving installation from \"{inst.Location}\" to \"{newPath}\"");
                progress.Report(new ProgressData(0, 0, Localization.GetString("moving_directory")));

                // The config is only updated after the move succeeds, so a failed move leaves the
                // stored location on the old folder.
                Directory.Move(inst.Location, newPath);

                inst.Location = newPath;
                IntConfig.SetInstallation(inst);
                IntConfig.Save();
                return true;
            }
            catch (Exception ex)
            {
                progress.Report(new ProgressData(0, 0, Localization.GetString("locked_files")));
                Logging.LogException(ex);
                return false;
            }
        });
    }

    /// <summary>
    /// Compares the server file list with the disk before a repair. Entries in the Remove state are
    /// deleted and all others are checked; missing, outdated or failing ones go into the returned
    /// list, which is what gets downloaded next. The flag is false if any file could not be
    /// deleted, moved or checked, and the list order varies because of the parallel loop and
    /// ConcurrentBag.
    /// </summary>
    internal static async Task<(bool result, List<FileResponse> files)> ProcessExisting(
        Installation inst,
        MetaData meta,
        List<FileResponse> files,
        IProgress<ProgressData> progress)
    {
        Logging.LogDebug("Processing current state of the files on disk");
        var result = new ConcurrentBag<FileResponse>();
        var success = true;

        var counter = 0;
        var max = files.Count;
        var text = Localization.GetString("process_existing_files");

        Cleanup.CleanTempFiles(inst);

        await Parallel.ForEachAsync(files, new ParallelOptions {MaxDegreeOfParallelism = 4}, async (file, _) => {
            var path = FileSystem.BuildFilePath(inst, meta, file);

            try
            {
                switch (file.State)
                {
                    case FileState.Remove:
                        if (!DeleteFile(path)) success = false;
                        break;

                    default:
                        if (!CheckFile(path, result, file)) success = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                // A file whose check threw is still queued for download, so it gets replaced.
                result.Add(file);
                success = false;
            }

            // The counter increment and the report are serialized, and each file advances progress
            // once whether it succeeded or not.
            await _semaphore.WaitAsync(CancellationToken.None);
            progress.Report(new ProgressData(++counter, max, text));
            _semaphore.Release();
        });

        if (!success) Logging.LogWarning("Could not handle all files while processing current state");

        return (success, result.ToList());
    }

    /// <summary>
    /// Adds the file to the download list when it is missing or its hash differs. An outdated file
    /// is removed first, and false is returned only when that removal fails, though the file is
    /// still queued.
    /// </summary>
    private static bool CheckFile(string path, ConcurrentBag<FileResponse> result, FileResponse file)
    {
        var success = true;

        if (!File.Exists(path))
        {
            Logging.LogDebug("File \"" + path + "\" is missing, adding to download list");

            result.Add(file);
        }
        else if (TryHashFromFile(path) != file.Hash)
        {
            Logging.LogDebug("File \"" + path + "\" is outdated, adding to download list");

            if (!DeleteOrMoveFile(path))
            {
                Logging.LogDebug("Outdated file \"" + path + "\" could not be deleted or removed");
                success = false;
            }

            result.Add(file);
        }

        return success;
    }

    /// <summary>
    /// Deletes a file marked for removal, and a file already gone counts as success. If the delete
    /// throws, FileSystem.MoveFileToTemp is tried, and false is returned only when that also fails.
    /// </summary>
    private static bool DeleteFile(string path)
    {
        Logging.LogDebug("Deleting: " + path);

        if (!File.Exists(path)) return true;

        var success = true;

        try
        {
            File.Delete(path);
        }
        catch
        {
            // Delete not successful: Move to temp
            Logging.LogDebug("Delete not successful, attempting to move to Windows temp directory");

            if (!FileSystem.MoveFileToTemp(path))
            {
                Logging.LogWarning("Could not delete or move file: " + path);
                success = false;
            }
        }

        return success;
    }

    /// <summary>
    /// Hashing exceptions are swallowed so that one unreadable file does not abort the parallel
    /// scan in ProcessExisting.
    /// </summary>
    private static string TryHashFromFile(string path)
    {
        try
        {
            return Hashing.HashFromFile(path);
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// Deletes an outdated file, or, if that throws, renames it to name.tmp so the original path is
    /// free for the download. Any existing .tmp is deleted first to free the target. If that delete
    /// or the move fails, the warning shows which of the two paths was in the way and false is
    /// returned.
    /// </summary>
    private static bool DeleteOrMoveFile(string file)
    {
        try
        {
            File.Delete(file);
        }
        catch
        {
            // Delete not successful: rename to .tmp

            Logging.LogDebug("Delete not successful, attempting to rename to .tmp");
            var target = file + ".tmp";

            try
            {
                File.Delete(target);
                File.Move(file, target);
            }
            catch
            {
                if (File.Exists(target))
                    Logging.LogWarning("Temporary file " + target + " already exists and cannot be deleted.");
                else
                    Logging.LogWarning("Could not delete or move file: " + file);

                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Downloads one file to path and checks its hash, with up to six attempts (one plus five
    /// retries). Before each retry the wrong or partial file is deleted. Before the fifth retry,
    /// the fifth failed attempt is logged with the hash it received, or as missing when no file
    /// existed. Returns whether the last attempt matched.
    /// </summary>
    private static async Task<bool> DownloadFile(Guid versId, FileResponse file, string path)
    {
        var conn = WebApi.GetConnection();

        var (result, _) = await Policy
            .HandleResult<(bool, string?)>(x => !x.Item1)
            .RetryAsync(5, (x, count) => {
                if (File.Exists(path)) File.Delete(path);
                if (count == 5) LogDownloadError(file, x.Result.Item2);
            })
            .ExecuteAsync(async () => {
                await ApiVersion.DownloadFileAsync(versId, file, path, conn);
                var h = File.Exists(path) ? Hashing.HashFromFile(path) : null;
                return (h == file.Hash, h);
            });

        return result;
    }

    /// <summary>
    /// Uses decimal megabytes and truncates, so 2,999,999 bytes gives 2.
    /// </summary>
    private static int SizeInMB(long sizeInBytes)
    {
        return (int)(sizeInBytes / 1000000);
    }

    /// <summary>
    /// Throws IOException unless path resolves under root, ignoring case. A separator is appended
    /// to the root before the prefix test so that a sibling such as downloads/abc-x does not pass
    /// for downloads/abc; the root itself without a trailing separator also fails.
    /// </summary>
    private static void EnsureInsideRoot(string root, string path)
    {
        var fullRoot = System.IO.Path.GetFullPath(root);
        var prefix = System.IO.Path.EndsInDirectorySeparator(fullRoot)
            ? fullRoot
            : fullRoot + System.IO.Path.DirectorySeparatorChar;

        if (!System.IO.Path.GetFullPath(path).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            throw new System.IO.IOException("Path \"" + path + "\" is outside of \"" + fullRoot + "\"");
    }

    /// <summary>
    /// A null actualHash means no file existed after the attempt.
    /// </summary>
    private static void LogDownloadError(FileResponse file, string? actualHash = null)
    {
        var name = file.Name;
        var hash = file.Hash;

        var text = $"Could not download file {name} with expected hash: {hash}, ";

        if (actualHash is not null)
            Logging.LogError(text + " received hash: " + actualHash);
        else
            Logging.LogError(text + " file did not exist after attempt.");
    }
}
