namespace Dorsavia.Core.Auth.TokenStore;

/// <summary>
/// Keeps the signed-in user's token.
/// </summary>
internal interface IAccessTokenStore : IDisposable
{
    TokenResponse? Token { get; }
    Task<TokenResponse?> LoadAsync();
    Task<TokenResponse?> LoadAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Saves the token; null removes the stored token.
    /// </summary>
    Task SaveAsync(TokenResponse tokenResponse);
    Task SaveAsync(TokenResponse tokenResponse, CancellationToken cancellationToken);
}
