/*
 * Gives callers the identity token after the shared refresh check, and judges staleness by the id
 * token expiry the repository parsed, not by the access token's expiry.
 */
using Microsoft.Extensions.Logging;
using Dorsavia.Core.Config;
using Dorsavia.Core.System;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Auth.TokenStore;

internal class IdTokenProvider : OidcTokenProvider, IIdTokenProvider
{
    internal IdTokenProvider(IAccessTokenRepository accessTokenRepository, IAccessTokenRefreshService accessTokenRefreshService, IClock clock, IOidcConfig config)
        : base(accessTokenRepository, accessTokenRefreshService, clock, config)
    {
    }

    public async Task<string> GetIdTokenAsync()
    {
        return await GetTokenAsync().ConfigureAwait(false);
    }

    protected override DateTimeOffset? GetTokenExpiration(IAccessTokenRepository accessTokenRepository) => accessTokenRepository.IdTokenExpiry;

    /// <summary>
    /// Returns an empty string when there is no current token.
    /// </summary>
    protected override string GetTokenValue(TokenResponse accessToken) => accessToken?.IdToken ?? string.Empty;
}
