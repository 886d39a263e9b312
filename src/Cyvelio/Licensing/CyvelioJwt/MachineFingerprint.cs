using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Cyvelio.Licensing.CyvelioJwt;

/// <summary>
/// The stable per-machine id that licence tokens are bound to: the operating system's machine id
/// (Windows' MachineGuid, elsewhere /etc/machine-id), hashed with SHA-256 as lowercase hex.
/// </summary>
public static class MachineFingerprint
{
    /// <summary>Returns the hashed machine id, or null when none can be read.</summary>
    public static string? GetMachineId()
    {
        string? raw;
        try
        {
            if (OperatingSystem.IsWindows())
            {
                using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using var key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                raw = key?.GetValue("MachineGuid") as string;
            }
            else
            {
                raw = File.ReadAllText("/etc/machine-id");
            }
        }
        catch
        {
            return null;
        }

        raw = raw?.Trim();
        if (string.IsNullOrEmpty(raw))
            return null;
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(raw))).ToLowerInvariant();
    }
}
