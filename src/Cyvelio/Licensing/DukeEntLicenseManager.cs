using System.Reflection;
using Microsoft.Extensions.Logging;
using Dorsavia.Core.Auth;
using Dorsavia.Core.Builder;
using Dorsavia.Core.Config;
using Dorsavia.Enterprise.Api.LicenseConsumption;
using Dorsavia.Enterprise.Builder;

namespace Cyvelio.Licensing;

/// <summary>
/// Manages the Dorsavia licensing lifecycle: interactive OIDC login (PKCE) and license
/// checkout/release via the Dorsavia Enterprise client.
///
/// Configuration is read from config.json next to the extension DLL.
///
/// Authentication flow:
///   1. LoginAsync() — builds the client and signs the user in. Returns true on success.
///   2. CheckoutLicensesAsync() — consumes named licence offers via the consumption client.
///      Returns true on success and fires LicenseStateChanged.
///   3. LogoutAsync() — releases any held leases, signs out, deletes the stored OIDC token,
///      and fires LicenseStateChanged(false).
/// </summary>
internal class DukeEntLicenseManager
{
    private readonly ILogger _logger;

    /// <summary>
    /// _client and _login are assigned together only after sign-in returns a token, and cleared
    /// together only when sign-out succeeds. A null _client is how checkout and release tell that
    /// nobody is signed in.
    /// </summary>
    private ILicenseConsumptionClient? _client;
    private ILoginService? _login;

    // Populated after a successful LoginAsync, used for the user's name.
    private TokenResponse? _tokenResponse;

    // Earliest license validity end across the licences granted by the most recent
    // checkout; null if unknown or nothing is held.
    private DateTimeOffset? _licenseExpiry;
    public DateTimeOffset? LicenseExpiry => _licenseExpiry;

    /// <summary>
    /// Holds only the leases from the most recent checkout. Each checkout replaces the list, and a
    /// release empties it before calling the service.
    /// </summary>
    private List<Guid> _activeLeaseIds = new();

    private const string AppName = "RenneMex";

    // Stored token location: %LOCALAPPDATA%\RenneMex\authn\access_token.json
    private const string TokenSubfolder = "authn";
    private const string TokenFileName = "access_token.json";

    /// <summary>
    /// Directory pre-creation, HasStoredToken and DeleteStoredToken all resolve the file through
    /// this, so they always agree on the location.
    /// </summary>
    private static string GetTokenFilePath()
    {
        string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return Path.Combine(localAppData, AppName, TokenSubfolder, TokenFileName);
    }

    /// <summary>
    /// Fires after every checkout and release attempt. The bool is true when the
    /// required license is held and the extension should be active.
    /// </summary>
    public event EventHandler<bool>? LicenseStateChanged;

    /// <summary>
    /// Uses the same fallback order as the sign-in log line: the user record first, then the
    /// unverified id_token claim. Null before sign-in and after a successful sign-out.
    /// </summary>
    public string? GivenName
        => _tokenResponse?.User?.GivenName ?? GetIdTokenClaim(_tokenResponse?.IdToken, "given_name");

    public string? FamilyName
        => _tokenResponse?.User?.FamilyName ?? GetIdTokenClaim(_tokenResponse?.IdToken, "family_name");

    public DukeEntLicenseManager(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Signs the user in. Returns false if login fails or config.json is missing auth settings.
    /// </summary>
    public async Task<bool> LoginAsync()
    {
        // Any exception from building the client or from the browser sign-in is logged and
        // reported as false. The fields are assigned only after a token is obtained, so a failure
        // leaves earlier state untouched.
        try
        {
            return await LoginCoreAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "License: login failed");
            return false;
        }
    }

    /// <summary>
    /// True when the exception, or its inner exception, indicates an unreadable token file.
    /// </summary>
    private static bool IsTokenFileCorrupted(Exception ex)
        => ex is System.Text.Json.JsonException or System.Security.Cryptography.CryptographicException or FormatException
           || ex.InnerException is System.Text.Json.JsonException or System.Security.Cryptography.CryptographicException or FormatException;

    private async Task<bool> LoginCoreAsync()
    {
        // The assembly name and version feed the User-Agent. When the metadata lacks them, AppName
        // and 1.0 are used instead.
        var assemblyName = Assembly.GetExecutingAssembly().GetName();
        var appName = assemblyName.Name ?? AppName;
        var appVersion = assemblyName.Version ?? new Version(1, 0);

        // Pre-create the token directory so the token store doesn't fail on first use.
        string? tokenDir = Path.GetDirectoryName(GetTokenFilePath());
        if (tokenDir != null)
            Directory.CreateDirectory(tokenDir);

        // config.json is resolved next to the extension DLL, not in the host process's working
        // directory.
        string? assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
        string configPath = Path.Combine(assemblyDir, "config.json");

        var clientBuilder = new LicenseConsumptionClientPkceBuilder(
            configurationBuilder => configurationBuilder.AddJsonFile(configPath),
            authBuilder =>
            {
                authBuilder.UserAgentBuilder.WithApplication(appName, appVersion);
                authBuilder.WithFileSystemTokenStore(AppName, useEncryption: true);
                return authBuilder;
            });
        // The client builder gets the same AppName-scoped, encrypted file token store as the auth
        // builder above.
        var (client, login) = await clientBuilder.WithFileBasedTokenStore(AppName, useEncryption: true)
                                                 .AddHardwareIdGenerator()
                                                 .BuildAsync();

        // Without a login service nothing is stored, so the manager stays signed out and checkout
        // keeps refusing.
        if (login is null)
        {
            _logger.LogWarning("License: no login service available — verify auth settings in config.json");
            return false;
        }

        _logger.LogInformation("License: signing in");
        var tokenResponse = await login.LoginAsync();
        if (tokenResponse is null)
        {
            _logger.LogWarning("License: sign-in returned no token");
            return false;
        }

        _client = client;
        _login = login;
        _tokenResponse = tokenResponse;

        // Prefer the user record over the id_token claims when it is present.
        string? givenName = tokenResponse.User?.GivenName ?? GetIdTokenClaim(tokenResponse.IdToken, "given_name");
        string? familyName = tokenResponse.User?.FamilyName ?? GetIdTokenClaim(tokenResponse.IdToken, "family_name");
        _logger.LogInformation("License: signed in as {GivenName} {FamilyName}", givenName, familyName);
        return true;
    }

    /// <summary>Human-readable reason for the most recent checkout failure, if any.</summary>
    public string? LastCheckoutError { get; private set; }

    /// <summary>
    /// Consumes one or more named license offers.
    /// Returns true only when every offer is granted.
    /// Fires LicenseStateChanged with the result.
    /// </summary>
    public async Task<bool> CheckoutLicensesAsync(IEnumerable<string> licensedItems)
    {
        // Reset on entry so no later exit, including the early return below, reports the previous
        // checkout's error or expiry.
        LastCheckoutError = null;
        _licenseExpiry = null;

        // _client is null until LoginAsync has succeeded.
        if (_client is null)
        {
            // This return does not fire LicenseStateChanged.
            _logger.LogWarning("License: cannot checkout — client not ready, call LoginAsync first");
            return false;
        }

        var args = licensedItems.Select(item => new LicenseConsumptionArguments { LicensedItemName = item });
        var options = new LicenseConsumptionOptions { Consume = true };

        try
        {
            var responses = await _client.CheckoutLicensesAsync(args, options);

            var leaseIds = new List<Guid>();
            // If the client returns no responses, allGranted stays true and the event reports the
            // extension as active.
            bool allGranted = true;
            // Responses that are neither ConsumeResponse nor ErrorResponse are ignored and do not
            // affect allGranted.
            foreach (var response in responses)
            {
                if (response is ConsumeResponse granted)
                {
                    _logger.LogInformation("License: granted {Item}, expires {Expiry}",
                        granted.LicensedItemName, granted.LicenseValidityEndTime);
                    leaseIds.Add(granted.LeaseId);
                    // Keeps the earliest end. Grants ending in 30 and 10 days leave the 10-day
                    // end. The MaxValue seed makes the first grant replace null.
                    _licenseExpiry = granted.LicenseValidityEndTime < (_licenseExpiry ?? DateTimeOffset.MaxValue)
                        ? granted.LicenseValidityEndTime
                        : _licenseExpiry;
                }
                else if (response is ErrorResponse denied)
                {
                    _logger.LogWarning("License: denied {Item} — {ErrorMessage} (key: {ErrorKey}, code: {ErrorCode}, technical: {ErrorTechnical})",
                        denied.FailedItem, denied.ErrorMessage, denied.ErrorKey, denied.ErrorCode, denied.ErrorTechnical);
                    // Only the last denial's text is kept. ErrorKey is used when the message is
                    // blank.
                    LastCheckoutError = string.IsNullOrWhiteSpace(denied.ErrorMessage)
                        ? denied.ErrorKey
                        : denied.ErrorMessage;
                    allGranted = false;
                }
            }

            // Granted leases are recorded even when another item was denied, so a partial checkout
            // can still be released.
            _activeLeaseIds = leaseIds;
            LicenseStateChanged?.Invoke(this, allGranted);
            return allGranted;
        }
        catch (Exception ex)
        {
            // After an exception no lease is tracked and listeners are told the extension is
            // inactive.
            _activeLeaseIds = new List<Guid>();
            _licenseExpiry = null;
            _logger.LogError(ex, "License: checkout failed");
            LicenseStateChanged?.Invoke(this, false);
            return false;
        }
    }

    /// <summary>
    /// Releases all held leases. Safe to call when no leases are held.
    /// Fires LicenseStateChanged(false) after release.
    /// </summary>
    public async Task ReleaseLicensesAsync()
    {
        // No event fires on this early return.
        if (_client is null || _activeLeaseIds.Count == 0)
            return;

        try
        {
            // The list is swapped out before awaiting, so a second call during the await finds
            // nothing to release. A failed release does not put the ids back.
            var leaseIds = _activeLeaseIds;
            _activeLeaseIds = new List<Guid>();
            var responses = await _client.ReleaseLicencesAsync(leaseIds);

            foreach (var response in responses)
            {
                if (response is ErrorResponse error)
                    _logger.LogWarning("License: failed to release a lease — {ErrorMessage}", error.ErrorMessage);
            }

            _logger.LogInformation("License: released {Count} lease(s)", leaseIds.Count);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "License: release failed");
        }

        // Runs even when the release call threw, so every release attempt ends with the extension
        // deactivated.
        _licenseExpiry = null;
        LicenseStateChanged?.Invoke(this, false);
    }

    /// <summary>Releases all leases and deletes the stored OIDC token.</summary>
    public async Task LogoutAsync()
    {
        // Release must run while _client is still set; once it is cleared below, release becomes a
        // no-op.
        await ReleaseLicensesAsync();

        if (_login is not null)
        {
            try
            {
                await _login.LogoutAsync();
                // Cleared only when sign-out succeeds; after a failed sign-out the client remains
                // usable.
                _login = null;
                _client = null;
                _tokenResponse = null;
                _logger.LogInformation("License: signed out");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "License: sign-out failed");
            }
        }

        // Deleting the token file ensures the next start requires a fresh browser login.
        DeleteStoredToken();
    }

    public bool HasStoredToken() => File.Exists(GetTokenFilePath());

    private void DeleteStoredToken()
    {
        string tokenFile = GetTokenFilePath();
        // A missing file is not an error. A failed delete is logged and swallowed, so logout
        // always completes.
        if (!File.Exists(tokenFile))
            return;

        try
        {
            File.Delete(tokenFile);
            _logger.LogInformation("License: stored OIDC token deleted");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "License: could not delete stored OIDC token file");
        }
    }

    /// <summary>
    /// Extracts a single claim from a JWT id_token without signature verification.
    /// Used as a fallback display source when the token response carries no user record.
    /// </summary>
    private static string? GetIdTokenClaim(string? idToken, string claimName)
    {
        if (string.IsNullOrEmpty(idToken))
            return null;

        // Only the payload segment is read, so a two-segment string is enough.
        var parts = idToken.Split('.');
        if (parts.Length < 2)
            return null;

        try
        {
            // JWT segments use base64url: - and _ instead of + and /, no padding.
            string b64 = parts[1].Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of 4. A 22-character segment gets 2 '=', 23 gets 1, 24 gets none.
            // A length of 4n+1 gets 3, which makes decoding throw into the catch.
            b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
            byte[] payload = Convert.FromBase64String(b64);

            using var doc = System.Text.Json.JsonDocument.Parse(System.Text.Encoding.UTF8.GetString(payload));
            // GetString throws for a non-string claim value; the catch turns that, and any decode
            // failure, into null.
            return doc.RootElement.TryGetProperty(claimName, out var val) ? val.GetString() : null;
        }
        catch
        {
            return null;
        }
    }
}
