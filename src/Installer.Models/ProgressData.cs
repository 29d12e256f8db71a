namespace Installer.Models;

public class ProgressData(int v, int m, string t = "")
{
    public int Value { get; set; } = v;
    public int Maximum { get; set; } = m;
    public string? Text { get; set; } = t;
}
