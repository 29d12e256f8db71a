/*
 * File extension registration as returned: the same fields as CreateFileExtensionRequest plus
 * FileExtensionId, with strings nullable and booleans defaulting to false.
 */
namespace Installer.Models.Responses;
public class FileExtensionResponse
{
    public Guid FileExtensionId { get; set; }
    public string? Extension { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? MenuText { get; set; }
    public string? Verb { get; set; }
    public string? Command { get; set; }
    public string? IconPath { get; set; }
    public bool DefaultOpen { get; set; }
    public bool Overwrite { get; set; }
    public bool AlwaysInstall { get; set; }
    public bool EnabledByDefault { get; set; }
    public bool AddToNewMenu { get; set; }
}
