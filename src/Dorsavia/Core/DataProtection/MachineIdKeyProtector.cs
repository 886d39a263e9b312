using System.Security.Cryptography;
using Dorsavia.Core.System.IO;

namespace Dorsavia.Core.DataProtection;

/// <summary>
/// A key protector that uses a key derived from the machine ID to protect keys.
/// <para>
/// The key file content cannot be protected using a random key, because the
/// key file must be available for subsequent application packages so that access tokens
/// can be read in the same manner. The key file is protected path with a key that matches
/// the machine ID.
/// </para>
/// </summary>
internal sealed class MachineIdKeyProtector : IKeyProtector, IDisposable
{
    // NOTE: Not security critical, so use static salt and IV.
    // The security factor is low, assuming that the machine ID is secret and individual to the machine,
    // and the adversary only has access to the symmetrically encrypted file, and has the algorithm.
    // 
    // It is far more secure to use Windows Data Protection API  (DPAPI) or macOS Keychain on supported platforms.
    // Same for Linux, if the system provides means to protect access keys.
    private static readonly byte[] Salt = [0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00];
    /// <summary>
    /// The fixed salt and IV make the derived key depend on the machine ID alone, so the same key
    /// file decrypts on every run on that machine.
    /// </summary>
    private static readonly byte[] IV = [0xd5, 0xe2, 0x45, 0x67, 0xe8, 0x0e, 0x56, 0xb7, 0xa1, 0xae, 0xe0, 0x6a, 0x17, 0x02, 0x50, 0x1d];

    private const int KeyBytes = 32;                         // 256-bit key
    private readonly string _machineId;

    private Aes? _key;
    private bool _disposed;

    /// <summary>
    /// Creates new instance and derives the key from the machine ID.
    /// </summary>
    /// <param name="fileSystem">The file system to use for operations.</param>
    internal MachineIdKeyProtector(IFileSystem fileSystem)
    {
      // The ID is read before derivation; if it changes, key files written earlier can no longer
      // be decrypted.
      _machineId = GetMachineId(fileSystem);
      DeriveKeyFromMachineId();
    }

    /// <inheritdoc />
    public string Protect(string data)
    {
      return SymmetricEncryption.Encrypt(_key!, data);
    }

    /// <inheritdoc />
    public string Unprotect(string data)
    {
      return SymmetricEncryption.Decrypt(_key!, data);
    }

    internal static string GetMachineId(IFileSystem fileSystem)
    {
      // Tries the systemd location, then the D-Bus location, then the host name; the value is
      // trimmed because these files end with a newline.
      if (fileSystem.FileExists("/etc/machine-id"))
        return fileSystem.ReadAllText("/etc/machine-id").Trim();

      if (fileSystem.FileExists("/var/lib/dbus/machine-id"))
        return fileSystem.ReadAllText("/var/lib/dbus/machine-id").Trim();

      return Environment.MachineName; // fallback
    }

    private void DeriveKeyFromMachineId()
    {
      var aes = Aes.Create();
      aes.IV = IV;
      // PBKDF2-SHA256 with 125000 iterations yields 32 bytes, giving an AES-256 key; changing any
      // of these parameters makes existing key files unreadable.
      aes.Key = Rfc2898DeriveBytes.Pbkdf2(
          _machineId,
          Salt,
          125000,
          HashAlgorithmName.SHA256,
          KeyBytes);

      _key = aes;
    }

    #region IDisposable implementation
    private void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          _key?.Dispose();
        }

        _disposed = true;
      }
    }

    /// <inheritdoc />
    public void Dispose()
    {
      // No finalizer is defined, so GC.SuppressFinalize is not called.
      Dispose(true);
    }

    #endregion
}
