using Duende.IdentityModel.OidcClient.Browser;
using System;
using System.Threading;
using System.Threading.Tasks;
using Dorsavia.Core.Auth.TokenStore;
using Dorsavia.Core.Config;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Auth
{
    /// <summary>
    /// Invokes the Dorsavia Enterprise user logout.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The logout URL of Dorsavia Enterprise has the following hack: if the current URL
    /// does not have a hash portion in the path, the logout URL sees if there is an existing session.
    /// If a session exists, it invalidates the session, and redirects back to the requesting URL.
    /// </para>
    /// <para>This implementation simply opens the logout URL in the browser without implementing any check on the
    /// status of an existing session.</para>
    /// </remarks>
    /// <seealso cref="LoginToIdpInitiatedService"/>
    class DorsaviaEnterpriseUserLogoutService : ILogout
    {
        private readonly IOidcConfig _config;
        private readonly IAccessTokenRepository _accessTokenRepository;
        private readonly IBrowser _browser;

        /// <summary>
        /// Creates an instance of <see cref="DorsaviaEnterpriseUserLogoutService"/>
        /// </summary>
        /// <param name="config">The configuration.</param>
        /// <param name="accessTokenRepository">Access Token repository for the user.</param>
        /// <param name="browser">The browser to use.</param>
        public DorsaviaEnterpriseUserLogoutService(IOidcConfig config, IAccessTokenRepository accessTokenRepository, IBrowser browser)
        {
            _config = ThrowHelper.ThrowIfNull(config, nameof(config));
            _accessTokenRepository = ThrowHelper.ThrowIfNull(accessTokenRepository, nameof(accessTokenRepository));
            _browser = ThrowHelper.ThrowIfNull(browser, nameof(browser));
        }

        /// <inheritdoc />
        public Task LogoutAsync() 
        {
            return LogoutAsync(CancellationToken.None);
        }

        /// <inheritdoc />
        public async Task LogoutAsync(CancellationToken cancellationToken) 
        {
            // Only scheme and authority of the authorization URL are kept; its path and query are
            // dropped.
            var authority = _config.IdpOAuthAuthorizationUrl;
            Uri logoutUri = new Uri(authority.Scheme + "://" + authority.Authority + "/user/logout");
            // No redirect is awaited, so the token is cleared regardless of whether browser logout
            // succeeds.
            _browser.OpenUrl(logoutUri);
            await _accessTokenRepository.SetNewTokenAsync(null, cancellationToken).ConfigureAwait(false);
        }
    }
}
