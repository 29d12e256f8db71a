// Stand-in for Sharpunits.IO (not served): the file, directory and path members the project calls, over System.IO.
using System.Security.AccessControl;
using SysIO = System.IO;

namespace Sharpunits.IO
{
    public static class File
    {
        public static bool Exists(string path) => SysIO.File.Exists(path);
        public static void Delete(string path) => SysIO.File.Delete(path);
        public static void Copy(string source, string target) => SysIO.File.Copy(source, target, true);
        public static void Move(string source, string target) => SysIO.File.Move(source, target);
        public static SysIO.FileStream Create(string path) => SysIO.File.Create(path);
        public static SysIO.FileStream OpenRead(string path) => SysIO.File.OpenRead(path);
        public static SysIO.FileStream OpenWrite(string path) => SysIO.File.OpenWrite(path);
        public static string ReadAllText(string path) => SysIO.File.ReadAllText(path);
        public static void WriteAllText(string path, string content) => SysIO.File.WriteAllText(path, content);
        public static void WriteAllBytes(string path, byte[] bytes) => SysIO.File.WriteAllBytes(path, bytes);
        public static long GetLength(string path) => new SysIO.FileInfo(path).Length;
        public static string GetName(string path) => SysIO.Path.GetFileName(path);
        public static string GetExtension(string path) => SysIO.Path.GetExtension(path);
        public static string GetDirectory(string path) => SysIO.Path.GetDirectoryName(path) ?? "";
        public static FileSecurity GetSecurity(string path) => SysIO.File.GetAccessControl(path);
        public static void SetSecurity(string path, FileSecurity security) => SysIO.File.SetAccessControl(path, security);
    }

    public static class Directory
    {
        public static bool Exists(string? path) => SysIO.Directory.Exists(path);
        public static void Create(string? path) => SysIO.Directory.CreateDirectory(path!);
        public static void Move(string source, string target) => SysIO.Directory.Move(source, target);

        public static void Delete(string path, bool recursive)
        {
            if (SysIO.Directory.Exists(path)) SysIO.Directory.Delete(path, recursive);
        }

        public static bool IsEmpty(string? path) =>
            SysIO.Directory.Exists(path) && !SysIO.Directory.EnumerateFileSystemEntries(path!).Any();

        public static List<string> GetFiles(string path, string pattern, bool recursive) =>
            SysIO.Directory.Exists(path)
                ? SysIO.Directory.GetFiles(path, pattern, recursive ? SysIO.SearchOption.AllDirectories : SysIO.SearchOption.TopDirectoryOnly).ToList()
                : new List<string>();

        public static List<string> GetFilesRecursive(string path, string pattern) => GetFiles(path, pattern, true);
        public static DirectorySecurity GetSecurity(string path) => SysIO.Directory.GetAccessControl(path);
        public static void SetSecurity(string path, DirectorySecurity security) => SysIO.Directory.SetAccessControl(path, security);
    }

    public static class Path
    {
        public static string Combine(params string[] parts) => SysIO.Path.Combine(parts);
        public static string GetFullPath(string path) => SysIO.Path.GetFullPath(path);
        public static string GetTempPath() => SysIO.Path.GetTempPath();

        public static string GetName(string path, bool withExtension = true) =>
            withExtension ? SysIO.Path.GetFileName(path) : SysIO.Path.GetFileNameWithoutExtension(path);

        /// <summary>True when path is parent itself or lies inside it</summary>
        public static bool EqualOrChild(string path, string parent)
        {
            string full = SysIO.Path.GetFullPath(path).TrimEnd(SysIO.Path.DirectorySeparatorChar);
            string root = SysIO.Path.GetFullPath(parent).TrimEnd(SysIO.Path.DirectorySeparatorChar);
            return full == root || full.StartsWith(root + SysIO.Path.DirectorySeparatorChar);
        }
    }
}
