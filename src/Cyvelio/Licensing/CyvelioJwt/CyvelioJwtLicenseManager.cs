using Microsoft.Extensions.Logging;

namespace Cyvelio.Licensing.CyvelioJwt;

/// <summary>
/// Verifies a Cyvelio license JWT offline and tracks its expiry, raising the same
/// LicenseStateChanged(bool) event as the Dorsavia-backed DukeEntLicenseManager.
///
/// Lifecycle:
///   1. VerifyAsync() reads the configured token, verifies it (signature, lifetime,
///      machine binding) and raises LicenseStateChanged.
///   2. If valid, a timer checks the token's exp periodically and deactivates the
///      extension once it has passed.
/// </summary>
public sealed class CyvelioJwtLicenseManager : IDisposable
{
    private readonly ILogger _logger;
    private readonly string _tokenPath;

    private Timer? _expiryTimer;
    private DateTimeOffset? _expiry;
    private string? _clientName;
    private string? _sub;

    /// <summary>Fires after verification with the resulting activation state.</summary>
    public event EventHandler<bool>? LicenseStateChanged;

    /// <summary>UTC timestamp when the current token expires, or null while not licensed.</summary>
    public DateTimeOffset? LicenseExpiry => _expiry;

    /// <summary>Customer name from the verified token, falling back to the subject id.</summary>
    public string? ClientName => _clientName ?? _sub;

    /// <summary>Human-readable reason for the last verification failure; cleared on success.</summary>
    public string? LastFailureReason { get; private set; }

    public CyvelioJwtLicenseManager(ILogger logger, string tokenPath)
    {
        _logger = logger;
        // A null path becomes empty so VerifyAsync reports it through the "no token path
        // configured" branch.
        _tokenPath = tokenPath ?? string.Empty;
    }

    /// <summary>
    /// Reads and verifies the configured token file. Fires LicenseStateChanged with the
    /// outcome. A missing or empty path, unreadable file, or invalid token all result in
    /// (false) and are logged.
    /// </summary>
    public async Task VerifyAsync()
    {
        LastFailureReason = null;

        if (string.IsNullOrEmpty(_tokenPath))
        {
            _logger.LogWarning("License (JWT): no token path configured");
            LastFailureReason = "JWT licensing is enabled but no token file is selected. Choose one in Options → RenneMex.";
            LicenseStateChanged?.Invoke(this, false);
            return;
        }

        _logger.LogInformation("License (JWT): verifying token file {Path}", _tokenPath);

        if (!File.Exists(_tokenPath))
        {
            _logger.LogWarning("License (JWT): token file not found: {Path}", _tokenPath);
            LastFailureReason = $"JWT licensing is enabled but the token file was not found:\n{_tokenPath}";
            LicenseStateChanged?.Invoke(this, false);
            return;
        }

        string token;
        try
        {
            // Trim removes surrounding whitespace and line breaks, such as a trailing newline in
            // the file, so they do not become part of the token.
            token = (await File.ReadAllTextAsync(_tokenPath).ConfigureAwait(false)).Trim();
        }
        catch (Exception ex)
        {
            _logger.LogWarning("License (JWT): token file {Path} could not be read — {Message}", _tokenPath, ex.Message);
            LastFailureReason = $"The JWT token file could not be read:\n{_tokenPath}\n{ex.Message}";
            LicenseStateChanged?.Invoke(this, false);
            return;
        }

        // LoadPem throws if the resource is missing. That exception is not caught here, so
        // VerifyAsync then throws without firing LicenseStateChanged.
        var verifier = new CyvelioJwtVerifier(
            EmbeddedPublicKey.LoadPem(),
            new DelegateMachineIdProvider(MachineFingerprint.GetMachineId));

        var result = await verifier.VerifyAsync(token).ConfigureAwait(false);
        if (!result.IsValid)
        {
            _logger.LogWarning("License (JWT): token file {Path} rejected — {Reason}", _tokenPath, result.FailureReason);
            LastFailureReason = $"The JWT license token was rejected: {result.FailureReason}";
            LicenseStateChanged?.Invoke(this, false);
            return;
        }

        _clientName = result.Claims?.ClientName;
        _sub = result.Claims?.Sub;
        _expiry = result.Claims?.Expiry;
        _logger.LogInformation("License (JWT): valid token for {ClientName} ({Sub}), expires {Expiry:o}",
            ClientName, _sub, _expiry);

        StartExpiryTimer();
        LicenseStateChanged?.Invoke(this, true);
    }

    /// <summary>
    /// Verifying again disposes any previous timer, so only one expiry check runs at a time.
    /// </summary>
    private void StartExpiryTimer()
    {
        if (_expiry is null)
            return;

        // Check every 5 minutes.
        _expiryTimer?.Dispose();
        // The first check runs 5 minutes after verification, so deactivation can lag exp by up to
        // 5 minutes. The callback runs on a thread-pool thread, so listeners receive the event
        // there.
        _expiryTimer = new Timer(_ => CheckExpiry(), null,
            TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5));
    }

    private void CheckExpiry()
    {
        // Compared against the current UTC time with none of the 5-minute skew the verifier
        // allows.
        if (_expiry is not DateTimeOffset expiry || DateTimeOffset.UtcNow < expiry)
            return;

        _logger.LogInformation("License (JWT): token expired at {Expiry:o}, deactivating extension", expiry);
        // The timer stops after the expiry event, so deactivation is raised once per verification.
        _expiryTimer?.Dispose();
        _expiryTimer = null;
        LicenseStateChanged?.Invoke(this, false);
    }

    public void Dispose()
    {
        _expiryTimer?.Dispose();
        _expiryTimer = null;
    }
}
