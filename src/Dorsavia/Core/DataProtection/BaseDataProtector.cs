using System.Security.Cryptography;

namespace Dorsavia.Core.DataProtection;

/// <summary>
/// Base class for data protectors.
/// </summary>
internal class BaseDataProtector : IAccessTokenProtector, ILicenseTokenProtector, IDisposable
{
    /// <summary>
    /// Guards Dispose so a second call does nothing.
    /// </summary>
    private bool _disposedValue;

    /// <summary>
    /// The <see cref="Aes"/> to use for encryption and decyrption.
    /// </summary>
    protected Aes? Key { get; set; }

    /// <summary>
    /// Unprotects the given data.
    /// <para>
    /// This is the opposite method of <see cref="Protect"/>.
    /// </para>
    /// </summary>
    /// <param name="data">The data to unprotect.</param>
    /// <returns>The data in plaintext.</returns>
    public string Unprotect(string data)
    {
        // Key must be set by the derived constructor before use; both calls dereference it without
        // a null check.
        return SymmetricEncryption.Decrypt(Key!, data);
    }

    /// <summary>
    /// Protects the given data.
    /// <para>
    /// This is the opposite method of <see cref="Unprotect"/>.
    /// </para>
    /// </summary>
    /// <param name="data">The data to protect.</param>
    /// <returns>The protected data.</returns>
    public string Protect(string data)
    {
        return SymmetricEncryption.Encrypt(Key!, data);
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
        if (!_disposedValue)
        {
            if (disposing)
            {
                // Disposing the Aes clears its key material; calls to Protect or Unprotect after
                // this point are not supported.
                Key?.Dispose();
            }

            _disposedValue = true;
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
