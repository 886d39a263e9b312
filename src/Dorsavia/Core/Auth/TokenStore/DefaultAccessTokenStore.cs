using System.Threading;

namespace Dorsavia.Core.Auth.TokenStore;

/// <summary>
/// Manages access token in-memory. Will probably not be used in production, but is useful for tests.
/// </summary>
internal class DefaultAccessTokenStore : IAccessTokenStore, IDisposable
{
    public TokenResponse? Token { get; private set; }

    private bool _disposed = false;

    public Task<TokenResponse?> LoadAsync() => LoadAsync(CancellationToken.None);

    public Task<TokenResponse?> LoadAsync(CancellationToken cancellationToken)
    {
        // Nothing is persisted, so loading returns the token saved in memory.
        return Task.FromResult(Token);
    }

    public Task SaveAsync(TokenResponse tokenResponse) => SaveAsync(tokenResponse, CancellationToken.None);

    public Task SaveAsync(TokenResponse tokenResponse, CancellationToken cancellationToken)
    {
        // A null token clears the store.
        Token = tokenResponse;
        return Task.CompletedTask;
    }

    #region IDisposable Support

    /// <summary>
    /// Holds nothing disposable; the flag only keeps the pattern in place.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            // Nothing to do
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
