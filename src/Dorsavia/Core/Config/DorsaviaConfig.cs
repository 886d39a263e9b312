namespace Dorsavia.Core.Config;

/// <summary>
/// The SDK settings, bound from configuration keys named like the properties.
/// </summary>
public class DorsaviaConfig : IOidcConfig, ILicensingApiConfig
{
    public string? TokenPath { get; set; }
    /// <summary>
    /// In seconds; HttpTimeoutSecondsTimeSpan converts it, for example 30 gives 00:00:30.
    /// </summary>
    public int HttpTimeoutSeconds { get; set; } = 30;
    public TimeSpan HttpTimeoutSecondsTimeSpan => TimeSpan.FromSeconds(HttpTimeoutSeconds);

    public Uri? IdpOpenIdConfigurationUrl { get; set; }
    public string? IdpIssuer { get; set; }
    public Uri? IdpOAuthAuthorizationUrl { get; set; }
    public Uri? IdpOAuthTokenUrl { get; set; }
    public string? IdpOAuthClientId { get; set; }
    public string? IdpOAuthClientSecret { get; set; }
    /// <summary>
    /// A bound scope value replaces this whole string rather than adding to it.
    /// </summary>
    public string? IdpOAuthScope { get; set; } = "openid profile email";
    public Uri? IdpUserinfoUrl { get; set; }
    public Uri? IdpJwksUri { get; set; }
    public Uri? IdpEndSessionEndpoint { get; set; }
    public bool UseAwsCognitoLogout { get; set; }

    public string? AuthRedirectPath { get; set; }
    public Uri? AuthRedirectUri { get; set; }
    /// <summary>
    /// The path of AuthRedirectUri wins over AuthRedirectPath. A URI with path /callback on port
    /// 8765 gives "/callback" and 8765. A URI without an explicit port gives its scheme's default,
    /// such as 80 for http.
    /// </summary>
    public string? EffectiveRedirectPath => AuthRedirectUri?.AbsolutePath ?? AuthRedirectPath;
    public int? EffectiveRedirectPort => AuthRedirectUri?.Port;
    public string? AuthSuccessMessage { get; set; }
    public float AuthRedirectTimeoutSeconds { get; set; } = 120;

    public string? LogoutRedirectPath { get; set; }
    public Uri? LogoutRedirectUri { get; set; }
    /// <summary>
    /// True when either LogoutRedirectUri or LogoutRedirectPath is set.
    /// </summary>
    public bool IsLogoutRedirectConfigured => EffectiveLogoutRedirectPath != null;
    public string? EffectiveLogoutRedirectPath => LogoutRedirectUri?.AbsolutePath ?? LogoutRedirectPath;
    public int? EffectiveLogoutRedirectPort => LogoutRedirectUri?.Port;

    /// <summary>
    /// The logout redirect address on the local listener's <paramref name="port"/>.
    /// </summary>
    public Uri GetEffectiveLogoutRedirectUri(int port) => new UriBuilder(Uri.UriSchemeHttp, "localhost", port, EffectiveLogoutRedirectPath).Uri;
    public string? LogoutSuccessMessage { get; set; }
    public float LogoutRedirectTimeoutSeconds { get; set; } = 30;

    /// <summary>
    /// Names requested from IHttpClientFactory; the clients must be registered under these same
    /// names.
    /// </summary>
    public string OidcHttpClientName { get; set; } = "Dorsavia.Oidc";
    public float TokenRefreshLeewaySeconds { get; set; } = 60;

    public Uri? LicensingApiUrl { get; set; }
    public string LicenseCheckoutHttpClientName { get; set; } = "Dorsavia.Licensing";
}
