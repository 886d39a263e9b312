/*
 * Wraps a login service, an optional logout service and one token repository behind a single entry
 * point. Login returns a stored token that has not expired; otherwise it runs the interactive
 * login and stores any non-null response. Logout runs the logout service if one is present, then
 * always clears the stored token. It clears it even when that service itself chose not to, for
 * example after a redirect that failed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dorsavia.Core.Auth.TokenStore;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Auth
{
    internal class LoginFacade : ILoginService
    {
        private readonly ILogin _login;
        private readonly ILogout _logout;
        private readonly IAccessTokenRepository _accessTokenRepository;

        public LoginFacade(
            ILogin login,
            ILogout logout,
            IAccessTokenRepository accessTokenRepository)
        {
            _login = ThrowHelper.ThrowIfNull(login, nameof(login));
            // Logout may be null. In that case LogoutAsync only clears the stored token.
            _logout = logout;
            _accessTokenRepository = ThrowHelper.ThrowIfNull(accessTokenRepository, nameof(accessTokenRepository));
        }

        public IAccessTokenRepository AccessTokenRepository => _accessTokenRepository;

        public Task<TokenResponse> LoginAsync()
        {
            return LoginAsync(CancellationToken.None);
        }

        public async Task<TokenResponse> LoginAsync(CancellationToken cancellationToken)
        {
            var token = await _accessTokenRepository.LoadAsync(cancellationToken).ConfigureAwait(false);
            // Both a missing token and an expired one fall through to the interactive login.
            if (token != null && !token.IsExpired())
            {
                // If we have a cached token, that has not expired, assume that it is valid.
                return token;
            }

            var response = await _login.LoginAsync(cancellationToken).ConfigureAwait(false);
            // A null login result is not stored and is returned to the caller as null.
            if (response != null)
            {
                await _accessTokenRepository.SetNewTokenAsync(response, cancellationToken).ConfigureAwait(false);
            }

            return response;
        }

        public Task LogoutAsync()
        {
            return LogoutAsync(CancellationToken.None);
        }

        public async Task LogoutAsync(CancellationToken cancellationToken)
        {
            if (_logout != null) {
                await _logout.LogoutAsync(cancellationToken).ConfigureAwait(false);
            }
            // This clear runs unless the logout call threw, so a facade logout leaves the
            // repository empty.
            await _accessTokenRepository.SetNewTokenAsync(null, cancellationToken).ConfigureAwait(false);
        }
    }
}
