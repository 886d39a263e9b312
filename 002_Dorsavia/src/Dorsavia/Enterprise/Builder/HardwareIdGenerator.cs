using System.Security.Cryptography;
using System.Text;

namespace Dorsavia.Enterprise.Builder
{
    /// <summary>
    /// Gives a stable id of this machine: a SHA-256 hash of the operating system's machine id, or
    /// of the machine name where there is none.
    /// </summary>
    internal static class HardwareIdGenerator
    {
        internal static string Generate()
        {
            var source = new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" }
                .Where(File.Exists)
                .Select(path => File.ReadAllText(path).Trim())
                .FirstOrDefault() ?? Environment.MachineName;
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source))).ToLowerInvariant();
        }
    }
}
