using Duende.IdentityModel.OidcClient;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Dorsavia.Core.Auth.TokenStore;
using Dorsavia.Core.Config;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Auth
{
    /// <summary>
    /// A base class for logout services implementations invokable with a return URI.
    /// </summary>
    internal class LogoutWithCallbackUriService : ILogout
    {
        /// <summary>
        /// Holds the listening port only while a redirect is awaited, and null otherwise.
        /// </summary>
        internal int? Port { get; private set; }

        private readonly IOidcConfig _config;
        private readonly IBrowser _browser;
        private readonly IAccessTokenRepository _accessTokenRepository;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger _logger;

        private readonly string _redirectParameterName;

        /// <summary>
        /// Creates an instance of <see cref="LogoutWithCallbackUriService"/>. 
        /// </summary>
        /// <param name="config">The configuration to use.</param>
        /// <param name="browser">The browser to use for invoking logout.</param>
        /// <param name="accessTokenRepository">Repository for access tokens.</param>
        /// <param name="redirectParameterName">Name of the parameter, which contains the URI to redirect to. Defaults to OIDC default 'post_logout_redirect_uri'.</param>
        /// <param name="loggerFactory">Optional logger factory.</param>
        internal LogoutWithCallbackUriService(
            IOidcConfig config,
            IBrowser browser,
            IAccessTokenRepository accessTokenRepository,
            string redirectParameterName = null,
            ILoggerFactory loggerFactory = null) 
        {
            _config = ThrowHelper.ThrowIfNull(config, nameof(config));
            // Configuration is checked at construction, so a bad redirect path or missing
            // end-session endpoint fails early, not at logout.
            new RelyingPartyInitiatedLogoutConfigurationValidator().Validate(_config);
            _browser = ThrowHelper.ThrowIfNull(browser, nameof(browser));
            _accessTokenRepository = ThrowHelper.ThrowIfNull(accessTokenRepository, nameof(accessTokenRepository));
            // Subclasses may override the parameter name, e.g. "logout_uri" for Cognito.
            _redirectParameterName = redirectParameterName ?? "post_logout_redirect_uri";
            _loggerFactory = loggerFactory;
            _logger = loggerFactory?.CreateLogger<LogoutWithCallbackUriService>();
        }

        /// <inheritdoc />
        public Task LogoutAsync()
        {
            return LogoutAsync(CancellationToken.None);
        }

        /// <inheritdoc />
        public async Task LogoutAsync(CancellationToken cancellationToken)
        {
            // Stays true when no redirect is configured, so the token is then cleared straight
            // after opening the browser.
            var performNormalLogoutProcess = true;
            var logoutUriQueryString =
                 $"?client_id={_config.IdpOAuthClientId}";

            if (_config.IsLogoutRedirectConfigured)
            {
                using (var listener = new LogoutLocalHostCallbackListener(_config.EffectiveLogoutRedirectPort, _browser, _config.LogoutSuccessMessage, _config.LogoutRedirectTimeoutSeconds, _loggerFactory))
                {
                    _logger?.LogDebug("Listening for logout redirect on http://localhost:{Port}{Path}", listener.Port, _config.EffectiveLogoutRedirectPath);
                    // Port is set only while the redirect is awaited, and cleared however the
                    // wait ends.
                    Port = listener.Port;

                    // The redirect URI is URL-encoded because it travels as a query value; its
                    // port is the listener's actual port, which may be random.
                    var uriString = HttpUtility.UrlEncode(_config.GetEffectiveLogoutRedirectUri(listener.Port).AbsoluteUri);
                    logoutUriQueryString += $"&{_redirectParameterName}={uriString}";

                    // Builds the Logout URL and navigates to it using the system default browser
                    Uri fullLogoutUri = new Uri(_config.IdpEndSessionEndpoint, logoutUriQueryString);

                    _logger?.LogDebug("Invoking logout URI: {FullUri}", fullLogoutUri);
                    Duende.IdentityModel.OidcClient.Browser.BrowserResult result;
                    try
                    {
                        result = await listener.InvokeAsync(fullLogoutUri, cancellationToken).ConfigureAwait(false);
                    }
                    finally
                    {
                        Port = null;
                    }
                    _logger?.LogDebug("Logout completed with result: {Result}", result.ResultType);

                    // On timeout or cancel the token is kept, since logout at the provider was not
                    // confirmed.
                    performNormalLogoutProcess = result.ResultType == Duende.IdentityModel.OidcClient.Browser.BrowserResultType.Success;
                }
            }
            else
            {
                // Just open the system default browser without redirect handling:
                // Builds the Logout URL and navigates to it using the system default browser
                _browser.OpenUrl(new Uri(_config.IdpEndSessionEndpoint, logoutUriQueryString));
            }

            if (performNormalLogoutProcess)
            {
                await _accessTokenRepository.SetNewTokenAsync(null, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
