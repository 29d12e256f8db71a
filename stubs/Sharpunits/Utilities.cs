// Stand-in for Sharpunits.Utilities (not served): a file's SHA-256 hash and this machine's id.
using System.Security.Cryptography;
using System.Text;

namespace Sharpunits.Utilities
{
    public static class Hashing
    {
        /// <summary>SHA-256 of the file's content, upper-case hex</summary>
        public static string HashFromFile(string path)
        {
            using var sha = SHA256.Create();
            using var stream = System.IO.File.OpenRead(path);
            return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
        }
    }

    public static class Machine
    {
        /// <summary>Stable id of this machine: /etc/machine-id where there is one, else a hash of the machine name</summary>
        public static Guid GetMachineId()
        {
            const string machineIdFile = "/etc/machine-id";
            if (System.IO.File.Exists(machineIdFile) && Guid.TryParse(System.IO.File.ReadAllText(machineIdFile).Trim(), out var id))
                return id;

            using var md5 = MD5.Create();
            return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)));
        }
    }
}
