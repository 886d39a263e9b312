/*
 * Base class for the token providers. GetTokenAsync first refreshes the repository's token if it
 * is close to expiry, then lets the subclass choose which token value to return and where its
 * expiry comes from.
 */
using Microsoft.Extensions.Logging;
using Dorsavia.Core.Config;
using Dorsavia.Core.System;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Auth.TokenStore;

internal abstract class OidcTokenProvider
{
    private readonly IAccessTokenRefreshService _accessTokenRefreshService;
    private readonly IClock _clock;
    private readonly IAccessTokenRepository _accessTokenRepository;
    private readonly float _tokenLeewaySeconds;

    protected OidcTokenProvider(IAccessTokenRepository accessTokenRepository, IAccessTokenRefreshService accessTokenRefreshService, IClock clock, IOidcConfig config)
    {
        _accessTokenRepository = ThrowHelper.ThrowIfNull(accessTokenRepository, nameof(accessTokenRepository));
        _accessTokenRefreshService = ThrowHelper.ThrowIfNull(accessTokenRefreshService, nameof(accessTokenRefreshService));
        _clock = ThrowHelper.ThrowIfNull(clock, nameof(clock));
        ThrowHelper.ThrowIfNull(config, nameof(config));
        _tokenLeewaySeconds = config.TokenRefreshLeewaySeconds;
    }

    internal async Task<string> GetTokenAsync()
    {
        await RefreshTokenAsync().ConfigureAwait(false);
        return GetTokenValue(_accessTokenRepository.CurrentAccessToken!);
    }

    protected abstract string GetTokenValue(TokenResponse accessToken);

    protected abstract DateTimeOffset? GetTokenExpiration(IAccessTokenRepository accessTokenRepository);

    private async Task RefreshTokenAsync()
    {
        var currentToken = _accessTokenRepository.CurrentAccessToken;
        if (currentToken == null)
        {
            return;
        }

        // Without a refresh token, no refresh is attempted and the current token is returned even
        // if it has expired.
        if (currentToken.CanRefresh)
        {
            var tokenExpiry = GetTokenExpiration(_accessTokenRepository);
            // Returns early only when the expiry lies beyond now plus the leeway. With a 60 second
            // leeway, a token expiring in 30 seconds is refreshed, and a null expiry also falls
            // through to a refresh.
            if (tokenExpiry > _clock.UtcNow().AddSeconds(_tokenLeewaySeconds))
            {
                return;
            }

            var newToken = await _accessTokenRefreshService.RefreshAsync(currentToken).ConfigureAwait(false);
            // A failed refresh leaves the old token in the repository.
            if (newToken != null)
            {
                await _accessTokenRepository.SetNewTokenAsync(newToken).ConfigureAwait(false);
            }            
        }
    }
}
