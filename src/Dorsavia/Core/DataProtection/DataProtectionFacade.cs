using Dorsavia.Core.Config;
using Dorsavia.Core.System.IO;
using Dorsavia.Core.System.Runtime.InteropServices;
using Dorsavia.Core.Validation;

using IO = Dorsavia.Core.System.IO;

namespace Dorsavia.Core.DataProtection;

/// <summary>
/// <see cref="IDataProtector"/> implementation that delegates the actual data protection
/// to an <see cref="IDataProtector"/> that is appropriate for the current operating system
/// and configuration.
/// </summary>
internal class DataProtectionFacade : IAccessTokenProtector, ILicenseTokenProtector, IDisposable
{
    private bool _disposed;

    internal IDataProtector DataProtector { get; private set; }

    private static SymmetricEncryptionDataProtector GetSymmetricEncryptionDataProtector(IO.IFileSystem fileSystem, IConfig config, string? rootDirectory)
    {
        // An explicit rootDirectory wins, then config.TokenPath, then a folder under local
        // application data; a whitespace-only TokenPath counts as unset.
        rootDirectory ??= string.IsNullOrWhiteSpace(config.TokenPath) ? global::System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "calmeLix") : config.TokenPath!;
        return new SymmetricEncryptionDataProtector(rootDirectory, new MachineIdKeyProtector(fileSystem), fileSystem);
    }


    /// <summary>
    /// Creates new instance.
    /// <para>
    /// Decides the most appropriate implementation based on the operating system
    /// and configuration.
    /// </para>
    /// </summary>
    internal DataProtectionFacade(IRuntimeInformation runtimeInformation, IO.IFileSystem fileSystem, IConfig config, string? rootDirectory)
    {
        // Windows is checked first, so DPAPI is chosen there even if other checks would also
        // match.
        if (runtimeInformation.IsWindows())
        {
            DataProtector = new DataProtectionApiDataProtector();
            return;
        }

        if (runtimeInformation.IsMacOs())
        {
            DataProtector = new MacOsKeychainDataProtector();
            return;
        }

        // Use AES symmetric encryption for others than Windows and macOS
        // NOTE: rootDirectory would contain a key file and the key itself would be encrypted using a key derived from the machine ID.

        if (runtimeInformation.IsLinux())
        {
            DataProtector = GetSymmetricEncryptionDataProtector(fileSystem, config, rootDirectory);
            return;
        }

        // Reached only when the runtime is none of Windows, macOS or Linux.
        throw new PlatformNotSupportedException("On this platform, data protection requires the application code to provide the calmeLix library with a data protection mechanism. Please initialize the SDK with a customIDataProtector implementation.");
    }

    /// <inheritdoc />
    public string Protect(string data)
    {
        // Empty or whitespace input is rejected here before reaching the platform protector.
        ThrowHelper.ThrowIfNullOrWhitespace(data);
        return DataProtector.Protect(data);
    }

    /// <inheritdoc />
    public string Unprotect(string data)
    {
        ThrowHelper.ThrowIfNullOrWhitespace(data);
        return DataProtector.Unprotect(data);
    }

    #region IDisposable implementation

    /// <summary>
    /// Disposes the resources used for instance.
    /// </summary>
    /// <param name="disposing">
    /// <code>true</code> to dispose all resources,
    /// <code>false</code> to dispose only unmanaged resources.
    /// </param>
    protected virtual void Dispose(bool disposing)
    {
        // Only the AES-based protectors are IDisposable; the DPAPI protector is skipped by the
        // cast.
        if (!_disposed)
        {
            if (disposing)
            {
                (DataProtector as IDisposable)?.Dispose();
            }

            _disposed = true;
        }
    }

    /// <summary>
    /// Disposes the resources used for instance.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
