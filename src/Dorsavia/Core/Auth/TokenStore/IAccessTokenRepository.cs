namespace Dorsavia.Core.Auth.TokenStore;

/// <summary>
/// The signed-in user's token, loaded from its store and refreshed when expired.
/// </summary>
public interface IAccessTokenRepository
{
    TokenResponse? CurrentAccessToken { get; }

    /// <summary>
    /// Expiry of the current id token, once one has been read in this process.
    /// </summary>
    DateTimeOffset? IdTokenExpiry { get; }

    /// <summary>
    /// Subject of the current id token, once one has been read in this process.
    /// </summary>
    string? IdTokenSubject { get; }

    /// <summary>
    /// Stores a new token; null signs the user out locally.
    /// </summary>
    Task SetNewTokenAsync(TokenResponse tokenResponse);
    Task SetNewTokenAsync(TokenResponse tokenResponse, CancellationToken cancellationToken);
    Task<TokenResponse?> LoadAsync();
    Task<TokenResponse?> LoadAsync(CancellationToken cancellationToken);
}
