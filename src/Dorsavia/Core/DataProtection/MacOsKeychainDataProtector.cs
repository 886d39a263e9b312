using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Dorsavia.Core.DataProtection;

/// <summary>
/// <see cref="IDataProtector"/> that works with macOS Keychain.
/// </summary>
internal class MacOsKeychainDataProtector : BaseDataProtector
{
    /// <summary>
    /// Applies to each call of the security tool, given in milliseconds.
    /// </summary>
    private const int KeychainTimeout = 5000; // 5 seconds

    // Stored under "Local Items" which is not synced to other machines.
    private const string KeychainServiceName = "com.calmelix.dataprotection";

    // Should be unique per app
    private const string KeychainAccountName = "DataProtectionKey";

    private const string PathToSecurityTool = "/usr/bin/security";

    private static string CreateSecretValue()
    {
        // IMPORTANT: If the secret is stored with any other service name and account name,
        // the key file becomes useless, and a new one must be created.
        string secret = SymmetricEncryption.GenerateAesKeyAndIvString();
        // See: https://ss64.com/mac/security-find-generic-password.html
        // Interactive mode reads the command from standard input, so the secret never appears in
        // the process argument list.
        using var process = Process.Start(new ProcessStartInfo
        {
            UseShellExecute = false,
            FileName = PathToSecurityTool,
            RedirectStandardInput = true,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            ArgumentList = { "-i" }
        });

        if (process == null)
            throw new InvalidOperationException("Failed to start security process.");

        process.StandardInput.WriteLine($"add-generic-password -s {KeychainServiceName} -a {KeychainAccountName} -w {secret}");
        process.StandardInput.Close();

        // On timeout the tool is stopped; it has no exit code to report.
        if (!process.WaitForExit(KeychainTimeout))
        {
            process.Kill();
            throw new InvalidOperationException("Failed to save new key in macOS Keychain: the security tool timed out.");
        }
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"Failed to save new key in macOS Keychain. Exit code: '{process.ExitCode}' stderr: '{process.StandardError.ReadToEnd()}'");

        return secret;
    }

    private static string ReadOrCreateSecret()
    {
        using var process = Process.Start(new ProcessStartInfo
        {
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            FileName = PathToSecurityTool,
            ArgumentList = {
                "find-generic-password",
                "-s", KeychainServiceName,
                "-a", KeychainAccountName,
                "-w"
            }
        });
        if (process == null)
            throw new InvalidOperationException("Failed to start security process.");

        if (!process.WaitForExit(KeychainTimeout))
        {
            process.Kill();
            throw new InvalidOperationException("Failed to initialize macOS Keychain Data Protector.");
        }

        if (process.ExitCode != 0)
        {
            string stderr = process.StandardError.ReadToEnd();
            // Only the "item not found" message leads to creating a new secret; any other failure
            // is thrown so that an existing key is never overwritten.
            if (stderr.StartsWith("security: SecKeychainSearchCopyNext: The specified item could not be found in the keychain.",
                    StringComparison.InvariantCultureIgnoreCase))
                return CreateSecretValue();

            throw new InvalidOperationException($"Failed to find key in macOS Keychain. Exit code: '{process.ExitCode}' stderr: '{stderr}'");
        }

        string value = process.StandardOutput.ReadToEnd();
        // The security tool ends its output with a newline, which must be trimmed before parsing.
        return value.Trim();
    }

    internal MacOsKeychainDataProtector()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            throw new PlatformNotSupportedException("MacOsKeychainDataProtector is only supported on MacOS/OSX.");
        }

        string secret = ReadOrCreateSecret();

        try
        {
            // The keychain secret holds the key and IV in the format written by
            // GenerateAesKeyAndIvString.
            Key = SymmetricEncryption.ParseAesKeyAndIvString(secret);
        }
        catch (Exception ex) when (ex is ArgumentException or ArgumentNullException or FormatException)
        {
            // Parse errors are wrapped so that callers see a single exception type for a bad
            // keychain value.
            throw new InvalidOperationException("Failed to parse keychain value.", ex);
        }
    }
}
