/*
 * Holds a progress value, its maximum and a caption that defaults to empty.
 */
namespace Installer.Models;

public class ProgressData(int value, int maximum, string text = "")
{
    public int Value { get; set; } = value;
    public int Maximum { get; set; } = maximum;
    public string? Text { get; set; } = text;
}
