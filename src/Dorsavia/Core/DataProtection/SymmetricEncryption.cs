using System.Security.Cryptography;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.DataProtection;

/// <summary>
/// Helpers for symmetric encryption.
/// </summary>
internal static class SymmetricEncryption
{
    /// <summary>
    /// Base64 groups 3 bytes into 4 characters, so decodable text must have a length that is a
    /// multiple of 4.
    /// </summary>
    private const int Base64BlockLength = 4; // 3 octets = 4 characters

    internal static string GenerateAesKeyAndIvString()
    {
        using var aes = Aes.Create();

        aes.GenerateKey();
        aes.GenerateIV();

        // URL-safe base64 without padding keeps '&', '+', '/' and '=' out of each part, so '&' can
        // separate key and IV safely.
        string key = Convert.ToBase64String(aes.Key).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        string iv = Convert.ToBase64String(aes.IV).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return $"{key}&{iv}";
    }

    internal static Aes ParseAesKeyAndIvString(string keyAndIv)
    {
        string[] parts = keyAndIv.Split('&');
        if (parts.Length != 2)
            throw new ArgumentException("Invalid key/IV string format.", nameof(keyAndIv));

        string keyBase64 = parts[0]
            .Replace('-', '+')
            .Replace('_', '/');
        string ivBase64 = parts[1]
            .Replace('-', '+')
            .Replace('_', '/');
        // Restores the padding removed at generation. Example: a 32-byte key gives 43 characters,
        // 43 % 4 = 3, so one '=' is added; a 16-byte IV gives 22 characters, so two are added. A
        // remainder of 0 gives 4, which adds nothing.
        int modulo = Base64BlockLength - keyBase64.Length % Base64BlockLength;
        if (modulo < Base64BlockLength)
            keyBase64 = keyBase64.PadRight(keyBase64.Length + modulo, '=');
        modulo = Base64BlockLength - ivBase64.Length % Base64BlockLength;
        if (modulo < Base64BlockLength)
            ivBase64 = ivBase64.PadRight(ivBase64.Length + modulo, '=');

        byte[] key = Convert.FromBase64String(keyBase64);
        byte[] iv = Convert.FromBase64String(ivBase64);

        var aes = Aes.Create();
        aes.Key = key;
        aes.IV = iv;

        return aes;
    }


    /// <summary>
    /// Encrypts the given data using the provided <see cref="Aes"/>.
    /// </summary>
    /// <param name="aes">The <see cref="Aes"/> instance to use for encryption.</param>
    /// <param name="data">The data to encrypt.</param>
    /// <returns>The encrypted data.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="aes"/> or <paramref name="data"/> is <code>null</code>.</exception>
    internal static string Encrypt(Aes aes, string data)
    {
        ThrowHelper.ThrowIfNull(aes);
        ThrowHelper.ThrowIfNullOrWhitespace(data);

        // Based on: https://learn.microsoft.com/en-us/dotnet/standard/security/encrypting-data#BKMK_SymmetricExample
        using var encryptor = aes.CreateEncryptor();
        using var msEncrypt = new MemoryStream();
        using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
        using (var swEncrypt = new StreamWriter(csEncrypt))
        {
            swEncrypt.Write(data);
            swEncrypt.Flush();
            // Writes the final padded block; without it the last block is lost and decryption
            // fails.
            csEncrypt.FlushFinalBlock();  // <-- important!
        }

        // The output is base64 of the ciphertext only; the IV is not included and comes from the
        // Aes instance used for decryption.
        return Convert.ToBase64String(msEncrypt.ToArray());
    }

    /// <summary>
    /// Decrypts the given data using the specified <see cref="Aes"/> instance.
    /// </summary>
    /// <param name="aes">The <see cref="Aes"/> instance used for decryption.</param>
    /// <param name="data">The encrypted data to decrypt.</param>
    /// <returns>The decrypted data.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="aes"/> or <paramref name="data"/> is <code>null</code>.</exception>
    internal static string Decrypt(Aes aes, string data)
    {
        ThrowHelper.ThrowIfNull(aes);
        ThrowHelper.ThrowIfNullOrWhitespace(data);

        // Based on: https://learn.microsoft.com/en-us/dotnet/standard/security/encrypting-data#BKMK_SymmetricExample
        using var decryptor = aes.CreateDecryptor();
        // Throws FormatException for non-base64 input; a wrong key usually surfaces as a
        // CryptographicException from padding checks.
        using var msDecrypt = new MemoryStream(Convert.FromBase64String(data));
        using var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);
        using var srDecrypt = new StreamReader(csDecrypt);
        return srDecrypt.ReadToEnd();
    }
}
