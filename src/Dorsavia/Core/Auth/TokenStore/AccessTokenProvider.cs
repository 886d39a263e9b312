/*
 * Gives callers the access token after the shared refresh check in OidcTokenProvider, and judges
 * staleness by the stored access token's expiry.
 */
using Microsoft.Extensions.Logging;
using Dorsavia.Core.Config;
using Dorsavia.Core.System;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Auth.TokenStore;

internal class AccessTokenProvider : OidcTokenProvider, IAccessTokenProvider
{
    internal AccessTokenProvider(IAccessTokenRepository accessTokenRepository, IAccessTokenRefreshService accessTokenRefreshService, IClock clock, IOidcConfig config)
        : base(accessTokenRepository, accessTokenRefreshService, clock, config)
    {
    }

    public async Task<string> GetAccessTokenAsync()
    {
        return await GetTokenAsync().ConfigureAwait(false);
    }

    protected override DateTimeOffset? GetTokenExpiration(IAccessTokenRepository accessTokenRepository) => accessTokenRepository.CurrentAccessToken?.AccessTokenExpiration;

    /// <summary>
    /// With no current token, the base passes null here, and the caller gets an empty string
    /// instead of an exception.
    /// </summary>
    protected override string GetTokenValue(TokenResponse accessToken) => accessToken?.AccessToken ?? string.Empty;
}
