using System.Security.Cryptography;
using Dorsavia.Core.System.IO;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.DataProtection;

/// <summary>
/// Uses symmetric encryption (ie. encryption and decryption use the same key and algorithm)
/// to encrypt the access token and the same key to decrypt it.
/// </summary>
internal class SymmetricEncryptionDataProtector : BaseDataProtector
{
    internal const string KeyFileName = "calmelix.user.dat";

    /// <summary>
    /// Creates the data protector and initializes it.
    /// <para>
    /// If the key file is not found in the root directory, given by <paramref name="rootDirectory"/>,
    /// a key file will be created. A key file contains a key that is used subsequently for
    /// decrypting the access token. The key file is encrypted by using the given
    /// key protector.
    /// </para>
    /// </summary>
    /// <param name="rootDirectory">The root data directory where the key file (<see cref="KeyFileName"/>) is.</param>
    /// <param name="keyProtector">The key protector to use for encrypting keys.</param>
    /// <param name="fileSystem"><see cref="IFileSystem"/> to use for file operations.</param>
    internal SymmetricEncryptionDataProtector(string rootDirectory, IKeyProtector keyProtector, IFileSystem fileSystem)
    {
        ThrowHelper.ThrowIfNull(keyProtector);
        ThrowHelper.ThrowIfNull(fileSystem);

        string keyFilePath = Path.Combine(rootDirectory, KeyFileName);
        if (!fileSystem.FileExists(keyFilePath))
        {
            // First run: the new key is stored on this instance and also written to disk,
            // protected by keyProtector.
            string key = SymmetricEncryption.GenerateAesKeyAndIvString();
            Key = SymmetricEncryption.ParseAesKeyAndIvString(key);
            string encryptedKeyAndIv = keyProtector.Protect(key);

            // The directory is created first, because WriteAllText needs the folder to exist.
            fileSystem.CreateDirectory(rootDirectory);
            fileSystem.WriteAllText(keyFilePath, encryptedKeyAndIv);
        }
        else
        {
            string encryptedText = fileSystem.ReadAllText(keyFilePath);
            if (string.IsNullOrWhiteSpace(encryptedText))
                throw new InvalidOperationException("The key file '" + keyFilePath + "' is empty or invalid.");

            // keyProtector is disposed only on this branch; when a new key file is created it
            // stays undisposed.
            string key = keyProtector.Unprotect(encryptedText);

            Key = SymmetricEncryption.ParseAesKeyAndIvString(key);
            (keyProtector as IDisposable)?.Dispose();
        }
    }
}
