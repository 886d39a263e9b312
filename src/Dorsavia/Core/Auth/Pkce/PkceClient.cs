/*
 * Runs an interactive OIDC authorization-code login with PKCE by pairing a Duende OidcClient with
 * a localhost callback listener that acts as its browser. The constructor checks the configuration
 * with PkceClientConfigurationValidator before it stores its dependencies. Each LoginAsync call
 * opens a new listener and builds a new OidcClient around it, with endpoints, issuer and signing
 * keys taken from configuration and the JWKS service. A successful result becomes a TokenResponse,
 * and a failed one becomes an AuthenticationException.
 */
using System.Threading;
using Duende.IdentityModel.Client;
using Duende.IdentityModel.OidcClient;
using Microsoft.Extensions.Logging;
using Dorsavia.Core.Config;
using Dorsavia.Core.Jwt;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Auth.Pkce;

internal class PkceClient : ILogin
{
    /// <summary>
    /// Only RS256 is accepted for identity token signatures; the client policy below uses this
    /// array.
    /// </summary>
    private static readonly string[] _algorithms = new[] { "RS256" };

    private readonly IBrowser _browser;
    private readonly Config.IOidcConfig _config;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly string? _httpClientName;
    private readonly IJwksService _jwksService;

    private readonly ILogger<PkceClient>? _logger;
    private readonly ILoggerFactory? _loggerFactory;

    internal PkceClient(Config.IOidcConfig config, IHttpClientFactory httpClientFactory, string? httpClientName, IJwksService jwksService, IBrowser browser, ILoggerFactory? loggerFactory)
        : base()
    {
        _logger = loggerFactory?.CreateLogger<PkceClient>();

        ThrowHelper.ThrowIfNull(config, nameof(config));
        ThrowHelper.ThrowIfNull(httpClientFactory, nameof(httpClientFactory));

        new PkceClientConfigurationValidator().Validate(config);

        _config = config;
        _httpClientFactory = httpClientFactory;
        _httpClientName = httpClientName;
        _jwksService = jwksService;
        _browser = browser;
        _loggerFactory = loggerFactory;
    }

    /// <summary>
    /// Setting ProviderInformation directly gives OidcClient its endpoints, issuer and key set
    /// without a discovery request, so the key set is fetched from the JWKS service each time a
    /// client is built.
    /// </summary>
    private async Task<OidcClient> CreateOidcClientAsync(PkceLocalHostCallbackListener listener)
    {
        var issuerProvider = new IdpIssuerProvider(_config);
        // The authority uses only the host and port of the token URL, and its scheme is always
        // https.
        var authority = "https://" + _config.IdpOAuthTokenUrl!.Authority;
        // With a blank client secret, the credentials go in the token request body; with a secret,
        // they go in an Authorization header.
        var credentialStyle = string.IsNullOrWhiteSpace(_config.IdpOAuthClientSecret) ? ClientCredentialStyle.PostBody : ClientCredentialStyle.AuthorizationHeader;

        // The redirect URI is built from the listener's own port and the effective redirect path,
        // so the callback reaches this listener. The first valid issuer is the single name checked
        // against the token issuer.
        var options = new OidcClientOptions
        {
            Authority = authority,
            Browser = listener,
            ClientId = _config.IdpOAuthClientId!,
            ClientSecret = _config.IdpOAuthClientSecret,
            FilterClaims = false,
            HttpClientFactory = _ => _httpClientFactory.CreateClient(_httpClientName!),
            IdentityTokenValidator = new IdentityTokenValidator(),
            LoadProfile = false,
            Policy = new Policy
            {
                ValidateTokenIssuerName = true,
                RequireIdentityTokenSignature = true,
                ValidSignatureAlgorithms = _algorithms
            },
            RedirectUri = $"http://localhost:{listener.Port}{_config.EffectiveRedirectPath}",
            Scope = _config.IdpOAuthScope,
            TokenClientCredentialStyle = credentialStyle,
            ProviderInformation = new ProviderInformation
            {
                AuthorizeEndpoint = _config.IdpOAuthAuthorizationUrl?.AbsoluteUri!,
                IssuerName = issuerProvider.ValidIssuers().First(),  // DiscoverEndpoint -hassle, we're getting the correct IssueName anyway
                KeySet = await _jwksService.GetJsonWebKeySetAsync().ConfigureAwait(false),
                TokenEndpoint = _config.IdpOAuthTokenUrl?.AbsoluteUri!,
                UserInfoEndpoint = _config.IdpUserinfoUrl?.AbsoluteUri!,
            },
        };

        return new OidcClient(options);
    }

    public Task<TokenResponse?> LoginAsync() => LoginAsync(default);

    public async Task<TokenResponse?> LoginAsync(CancellationToken cancellationToken)
    {
        // The listener is disposed when the method exits, whether the login succeeded or threw.
        using var listener = CreateLocalHostCallbackListener();

        var loginResult = await (await CreateOidcClientAsync(listener).ConfigureAwait(false)).LoginAsync(null, cancellationToken).ConfigureAwait(false);
        if (loginResult.IsError)
        {
            // Trim drops the trailing space when the description is null. For example, error
            // access_denied with no description gives "Login failed: access_denied".
            var message = ("Login failed: " + loginResult.Error + " " + loginResult.ErrorDescription).Trim();
            _logger?.LogWarning("Login failed: {Error} {Description}", loginResult.Error, loginResult.ErrorDescription);
            throw new global::System.Security.Authentication.AuthenticationException(message);
        }

        return TokenResponse.FromLoginResult(loginResult);
    }

    /// <summary>
    /// Passes the effective redirect port, which may be null, the success message in the
    /// response-file argument, and the redirect timeout in seconds.
    /// </summary>
    private PkceLocalHostCallbackListener CreateLocalHostCallbackListener() => new(_config.EffectiveRedirectPort, _browser, _config.AuthSuccessMessage, _config.AuthRedirectTimeoutSeconds, _loggerFactory);
}
