/*
 * Encrypts and decrypts strings with Windows DPAPI under the current user's scope; Protect turns
 * UTF-8 bytes into Base64 ciphertext and Unprotect reverses exactly those steps.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Dorsavia.Core.DataProtection;

/// <summary>
/// <see cref="IDataProtector"/> that works with Windows DataProtectionAPI (DPAPI).
/// </summary>
internal class DataProtectionApiDataProtector : IAccessTokenProtector, ILicenseTokenProtector
{
    /// <inheritdoc />
    public string Unprotect(string data)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            throw new PlatformNotSupportedException("DataProtectionApiDataProtector is only supported on Windows.");
        }

        // Input must be Base64 as Protect produces it, or Convert.FromBase64String throws; with no
        // extra entropy, only the CurrentUser scope ties the data to the Windows user who
        // protected it.
        byte[] unprotectBytes = ProtectedData.Unprotect(Convert.FromBase64String(data), null, DataProtectionScope.CurrentUser);
        return Encoding.UTF8.GetString(unprotectBytes);
    }

    /// <inheritdoc />
    public string Protect(string data)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            throw new PlatformNotSupportedException("DataProtectionApiDataProtector is only supported on Windows.");
        }
        return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(data), null, DataProtectionScope.CurrentUser));

    }
}
