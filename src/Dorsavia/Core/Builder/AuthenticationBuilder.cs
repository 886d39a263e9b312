using Dorsavia.Core.Auth;
using Dorsavia.Core.Auth.Pkce;
using Dorsavia.Core.Auth.TokenStore;
using Dorsavia.Core.Config;
using Dorsavia.Core.DataProtection;
using Dorsavia.Core.Jwt;
using Dorsavia.Core.System;
using Dorsavia.Core.System.IO;
using Dorsavia.Core.System.Runtime.InteropServices;

namespace Dorsavia.Core.Builder;

/// <summary>
/// Configures and joins sign-in with PKCE in the system browser, token storage, refresh and
/// sign-out.
/// </summary>
public class AuthenticationBuilder
{
    private string? _tokenStoreAppName;
    private bool _useEncryption;

    /// <summary>
    /// The User-Agent of the SDK's HTTP requests.
    /// </summary>
    public UserAgentBuilder UserAgentBuilder { get; } = new();

    /// <summary>
    /// The id-token provider of the most recent <see cref="Build"/>; authorises requests to the
    /// licensing service.
    /// </summary>
    internal IIdTokenProvider? IdTokenProvider { get; private set; }

    /// <summary>
    /// Stores the token in <c>{root}/{appName}/authn/access_token.json</c>, where root is the
    /// configured TokenPath or the local application data folder; encrypted at rest when
    /// <paramref name="useEncryption"/> is true. Without this, the token is kept in memory only.
    /// </summary>
    public AuthenticationBuilder WithFileSystemTokenStore(string appName, bool useEncryption)
    {
        Validation.ThrowHelper.ThrowIfNullOrWhitespace(appName);
        _tokenStoreAppName = appName;
        _useEncryption = useEncryption;
        return this;
    }

    /// <summary>
    /// Builds the login service, or null when the settings hold no sign-in endpoints.
    /// </summary>
    /// <param name="config">The settings.</param>
    /// <param name="httpClientFactory">Factory with the client named by
    /// <see cref="IOidcConfig.OidcHttpClientName"/>.</param>
    internal ILoginService? Build(DorsaviaConfig config, IHttpClientFactory httpClientFactory)
    {
        if (!CanSignIn(config))
            return null;

        var clock = new Clock();
        var fileSystem = new FileSystem();
        var jwksStore = new JwksStore();
        var browser = new SystemDefaultBrowser();
        IAccessTokenStore store = _tokenStoreAppName == null
            ? new DefaultAccessTokenStore()
            : new FileSystemAccessTokenStore(_tokenStoreAppName, fileSystem, config,
                _useEncryption ? new DataProtectionFacade(new DefaultRuntimeInformation(), fileSystem, config, null) : null);
        var refreshService = new AccessTokenRefreshService(config, httpClientFactory, jwksStore, clock);
        var jwtReader = JwtReaderFactory.CreateReader(httpClientFactory, config.OidcHttpClientName, config.HttpTimeoutSecondsTimeSpan, config.IdpJwksUri, jwksStore, null, new IdpIssuerProvider(config));
        var repository = new AccessTokenRepository(store, jwtReader, refreshService, clock);
        var jwksService = new JwksService(httpClientFactory, config.OidcHttpClientName, config.HttpTimeoutSecondsTimeSpan, config.IdpJwksUri!, jwksStore);
        var login = new PkceClient(config, httpClientFactory, config.OidcHttpClientName, jwksService, browser, null);

        ILogout logout = config.IdpEndSessionEndpoint == null
            ? new DorsaviaEnterpriseUserLogoutService(config, repository, browser)
            : config.UseAwsCognitoLogout
                ? new AwsCognitoLogoutService(config, browser, repository)
                : new RelyingPartyInitiatedLogoutService(config, browser, repository);

        IdTokenProvider = new IdTokenProvider(repository, refreshService, clock, config);
        return new LoginFacade(login, logout, repository);
    }

    /// <summary>
    /// Whether the settings hold the sign-in endpoints.
    /// </summary>
    internal static bool CanSignIn(IOidcConfig config) => config.IdpOAuthAuthorizationUrl != null && config.IdpOAuthTokenUrl != null;

    /// <summary>
    /// Sets the timeout of the settings and the User-Agent on an HTTP client of the SDK.
    /// </summary>
    internal void ConfigureHttpClient(IConfig config, HttpClient httpClient) => config.Configure(httpClient, UserAgentBuilder.Build());
}
