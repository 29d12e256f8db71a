/*
 * Carries one file's name, directory, hash, byte size and state as plain settable properties.
 */
namespace Installer.Models.Responses;

public class FileResponse
{
    public string? Name { get; set; }
    public string? Directory { get; set; }
    public string? Hash { get; set; }
    public long Size { get; set; }
    public FileState State { get; set; }
}
