using Duende.IdentityModel.Client;
using Duende.IdentityModel.OidcClient;
using System.Text.Json.Serialization;
using Dorsavia.Core.Config;
using Dorsavia.Core.Jwt;
using Dorsavia.Core.System;

namespace Dorsavia.Core.Auth;

/// <summary>
/// Authentication result for Windows Login.
/// This clas is used both for serializing tokens to storage, and for deserializing tokens from OIDC results.
/// </summary>
public class TokenResponse
{
    /// <summary>
    /// The requested access token. Null if access token is not needed.
    /// </summary>
    public string AccessToken { get; }

    /// <summary>
    /// The granted scopes.
    /// </summary>
    public string Scope { get; }

    /// <summary>
    /// The requested refresh token. Null if refresh token is not needed.
    /// </summary>
    public string RefreshToken { get; }

    /// <summary>
    /// The requested identity token. Null if identity token is not needed.
    /// </summary>
    public string IdToken { get; }

    /// <summary>
    /// Expiration time in UTC (i.e. <see cref="IClock.UtcNow"/>) of the <see cref="AccessToken"/>.
    /// Null if unknown (which is the case after deserialization from <see cref="TokenStore.IAccessTokenStore"/> persisting).
    /// </summary>
    public DateTimeOffset? AccessTokenExpiration { get; }

    /// <summary>
    /// Shortcut to determine if the token can be refreshed (i.e. <see cref="RefreshToken"/> is not blank).
    /// </summary>
    [JsonIgnore]
    public bool CanRefresh => !string.IsNullOrWhiteSpace(RefreshToken);

    /// <summary>
    /// User Information parsed from <see cref="IdToken"/>.
    /// Properties of <see cref="IdToken"/> are not stored separately for security reasons.
    /// </summary>
    public UserInformation? User { get; internal set; }

    /// <summary>
    /// Use either of static factory methods.
    /// </summary>
    /// <param name="accessToken"></param>
    /// <param name="scope"></param>
    /// <param name="refreshToken"></param>
    /// <param name="idToken"></param>
    /// <param name="accessTokenExpiration"></param>
    public TokenResponse(string? accessToken, string? idToken, string? scope, string? refreshToken, DateTimeOffset? accessTokenExpiration)
    {
        // Null inputs are stored as they come, so the non-nullable properties can still hold null
        // after this call.
        AccessToken = accessToken!;
        IdToken = idToken!;
        Scope = scope!;
        RefreshToken = refreshToken!;
        AccessTokenExpiration = accessTokenExpiration;
    }

    /// <summary>
    /// Create from IdpOAuth/PKCE login result.
    /// </summary>
    /// <param name="loginResult"></param>
    /// <returns></returns>
    internal static TokenResponse FromLoginResult(LoginResult loginResult)
    {
        // Assumes the login result carries a token response. User is built from the login result's
        // claims, so no extra signature check is done here.
        return new TokenResponse(loginResult.AccessToken, loginResult.IdentityToken, loginResult.TokenResponse.Scope, loginResult.RefreshToken, loginResult.AccessTokenExpiration)
        {
            User = UserInformation.FromClaims(loginResult.User?.Claims)
        };
    }

    /// <summary>
    /// Create from device login result, or from a refreshed token response.
    /// </summary>
    /// <param name="tokenResponse"></param>
    /// <param name="clock"></param>
    /// <param name="config"></param>
    /// <param name="httpClientFactory"></param>
    /// <param name="jwksStore"></param>
    /// <returns></returns>
    internal static async Task<TokenResponse?> FromTokenResponseAsync(Duende.IdentityModel.Client.TokenResponse tokenResponse, IClock clock, IOidcConfig config, IHttpClientFactory httpClientFactory, IJwksStore jwksStore)
    {
        // An error response gives null rather than throwing, so callers must treat null as a
        // failed login or a failed refresh.
        if (tokenResponse.IsError)
        {
            return null;
        }

        // The expiry is absolute, taken from the clock's now plus expires_in seconds. For example,
        // 10:00:00 UTC with ExpiresIn 3600 gives 11:00:00 UTC.
        var response = new TokenResponse(
            tokenResponse.AccessToken, 
            tokenResponse.IdentityToken, 
            tokenResponse.Scope, 
            tokenResponse.RefreshToken, 
            clock.UtcNow().Add(TimeSpan.FromSeconds(tokenResponse.ExpiresIn)));
        // A JWKS store is only required when there is an identity token to verify. Responses
        // without one skip the check entirely.
        if (tokenResponse.IdentityToken != null)
        {
            Validation.ThrowHelper.ThrowIfNull(jwksStore, nameof(jwksStore));

            var jwtReader = JwtReaderFactory.CreateReader(httpClientFactory, config.OidcHttpClientName, config.HttpTimeoutSecondsTimeSpan, config.IdpJwksUri, jwksStore, null, new IdpIssuerProvider(config));
            // The id token is parsed with validation on, so a bad signature or wrong issuer
            // surfaces here instead of yielding a user.
            response.User = await UserInformation.FromIdTokenAsync(tokenResponse.IdentityToken, jwtReader).ConfigureAwait(false);
        }

        return response;
    }

    /// <summary>
    /// See if token shoud be considered expired. Used during auth for avoiding unnecessary refresh round-trip.
    /// When token expires, this is properly handled during refresh, that is after a failed http call.
    /// </summary>
    /// <param name="clock"></param>
    /// <returns></returns>
    internal bool IsExpired(IClock? clock = null)
    {
        clock ??= new Clock();
        // A null expiry makes the lifted comparison false, so a token whose expiry is unknown (as
        // after loading from storage) never counts as expired.
        return AccessTokenExpiration < clock.UtcNow();
    }
}
