using Duende.IdentityModel.Client;
using Dorsavia.Core.Config;
using Dorsavia.Core.Jwt;
using Dorsavia.Core.System;

namespace Dorsavia.Core.Auth;

/// <summary>
/// Refreshes tokens with the refresh_token grant at the identity provider's token endpoint.
/// </summary>
internal class AccessTokenRefreshService : IAccessTokenRefreshService
{
    private readonly IOidcConfig _config;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IJwksStore _jwksStore;
    private readonly IClock _clock;

    internal AccessTokenRefreshService(IOidcConfig config, IHttpClientFactory httpClientFactory, IJwksStore jwksStore, IClock clock)
    {
        _config = Validation.ThrowHelper.ThrowIfNull(config);
        _httpClientFactory = Validation.ThrowHelper.ThrowIfNull(httpClientFactory);
        _jwksStore = jwksStore;
        _clock = clock;
    }

    /// <summary>
    /// Gives the refreshed token, or null when the token cannot be refreshed or the provider
    /// refuses.
    /// </summary>
    public async Task<TokenResponse> RefreshAsync(TokenResponse currentToken)
    {
        // Without a refresh-capable token no request is made, and the caller gets null.
        if (currentToken == null || !currentToken.CanRefresh)
            return null;

        // Disposing a factory-created HttpClient is expected, because the factory pools the
        // underlying handler.
        using var httpClient = _httpClientFactory.CreateClient(_config.OidcHttpClientName);
        // Without a client secret the client id goes in the request body. With a secret, the
        // credentials are sent in the Authorization header.
        var response = await httpClient.RequestRefreshTokenAsync(new RefreshTokenRequest
        {
            Address = _config.IdpOAuthTokenUrl!.AbsoluteUri,
            ClientId = _config.IdpOAuthClientId!,
            ClientSecret = _config.IdpOAuthClientSecret,
            ClientCredentialStyle = string.IsNullOrWhiteSpace(_config.IdpOAuthClientSecret) ? ClientCredentialStyle.PostBody : ClientCredentialStyle.AuthorizationHeader,
            RefreshToken = currentToken.RefreshToken,
        }).ConfigureAwait(false);

        // Error responses are passed on as well. Turning them into a result is left to
        // FromTokenResponseAsync.
        return await TokenResponse.FromTokenResponseAsync(response, _clock, _config, _httpClientFactory, _jwksStore).ConfigureAwait(false);
    }
}
