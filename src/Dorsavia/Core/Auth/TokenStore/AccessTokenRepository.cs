/*
 * Sits over an IAccessTokenStore: it reads and saves tokens through the store, refreshes an
 * expired token on load, and keeps the expiry and subject of the latest identity token in memory.
 * Those two values are set only by SetNewTokenAsync, so after a LoadAsync that does not refresh
 * they stay null. The repository owns the store and disposes it.
 */
using System.Threading;
using Microsoft.Extensions.Logging;
using Dorsavia.Core.Jwt;
using Dorsavia.Core.System;

namespace Dorsavia.Core.Auth.TokenStore;

/// <summary>
/// Default access token repository. Loads access token from the designated <see cref="IAccessTokenStore"/>.
/// </summary>
internal class AccessTokenRepository : IAccessTokenRepository, IDisposable
{
    private readonly IAccessTokenRefreshService _accessTokenRefreshService;
    private readonly IAccessTokenStore _accessTokenStore;
    private readonly IClock _clock;
    private readonly IJwtReader? _jwtReader;

    /// <summary>
    /// Cleared and refilled on each SetNewTokenAsync; both are null when there is no id token or no
    /// JWT reader.
    /// </summary>
    private DateTimeOffset? _idTokenExpiry;
    private string? _idTokenSubject;

    private bool _disposed = false;

    internal AccessTokenRepository(IAccessTokenStore accessTokenStore, IJwtReader? jwtReader, IAccessTokenRefreshService accessTokenRefreshService, IClock? clock = null)
    {
        _accessTokenStore = accessTokenStore;
        _jwtReader = jwtReader;
        _accessTokenRefreshService = accessTokenRefreshService;
        _clock = clock ?? new Clock();
    }

    /// <inheritdoc/>
    public TokenResponse? CurrentAccessToken => _accessTokenStore.Token;

    /// <inheritdoc/>
    public async Task SetNewTokenAsync(TokenResponse tokenResponse) => await SetNewTokenAsync(tokenResponse, CancellationToken.None).ConfigureAwait(false);

    /// <inheritdoc/>
    public async Task SetNewTokenAsync(TokenResponse tokenResponse, CancellationToken cancellationToken)
    {
        // Claims are parsed before saving, so a malformed exp claim throws and the token is not
        // stored.
        await ParseIdTokenValuesAsync(tokenResponse).ConfigureAwait(false);
        await _accessTokenStore.SaveAsync(tokenResponse, cancellationToken).ConfigureAwait(false);
    }

    private async Task ParseIdTokenValuesAsync(TokenResponse tokenResponse)
    {
        // A token without an id token (or none, at logout) leaves no expiry or subject behind.
        _idTokenExpiry = null;
        _idTokenSubject = null;
        if (tokenResponse == null)
        {
            return;
        }
        var idToken = tokenResponse.IdToken;
        if (string.IsNullOrEmpty(idToken))
        {
            return;
        }

        // Without a reader both values stay null, so an id token lookup in OidcTokenProvider
        // refreshes whenever a refresh token exists.
        if (_jwtReader != null)
        {
            var claims = await _jwtReader.ParseAsync(idToken, false).ConfigureAwait(false);
            ParseIdTokenExpiry(claims);
            ParseIdTokenSubject(claims);
        }
        
    }

    private void ParseIdTokenExpiry(IEnumerable<global::System.Security.Claims.Claim> jwt)
    {
        // SingleOrDefault throws if the token carries more than one exp claim.
        var exp = jwt.SingleOrDefault(x => x.Type == "exp");
        if (exp != null)
        {
            if (long.TryParse(exp.Value, global::System.Globalization.NumberStyles.Integer, global::System.Globalization.CultureInfo.InvariantCulture, out var expiry))
            {
                // exp is seconds since the Unix epoch, so a value of 3600 means one hour after the
                // epoch.
                _idTokenExpiry = DateTimeOffset.FromUnixTimeSeconds(expiry);
            }
            else
            {
                throw new FormatException("Could not parse IdToken expiry as long");
            }
        }
    }

    private void ParseIdTokenSubject(IEnumerable<global::System.Security.Claims.Claim> jwt)
    {
        var sub = jwt.SingleOrDefault(x => x.Type == "sub");
        _idTokenSubject = sub?.Value;
    }

    public DateTimeOffset? IdTokenExpiry => _idTokenExpiry;

    public string? IdTokenSubject => _idTokenSubject;

    public Task<TokenResponse?> LoadAsync() => LoadAsync(CancellationToken.None);

    public async Task<TokenResponse?> LoadAsync(CancellationToken cancellationToken)
    {
        var response = await _accessTokenStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        // IsExpired compares a nullable expiry, so a token loaded with no expiry compares as false
        // and is returned without a refresh.
        if (response != null && response.IsExpired(_clock))
        {
            var newToken = await _accessTokenRefreshService.RefreshAsync(response).ConfigureAwait(false);
            // If the refresh yields nothing, the expired token loaded from the store is still
            // returned.
            if (newToken != null)
            {
                await SetNewTokenAsync(newToken, cancellationToken).ConfigureAwait(false);
                response = newToken;
            }
        }
        return response;
    }

    #region IDisposable Support

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // The owned store is disposed only on an explicit Dispose, and only once.
                _accessTokenStore?.Dispose();
            }
            _disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
