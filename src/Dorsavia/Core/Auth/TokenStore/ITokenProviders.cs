namespace Dorsavia.Core.Auth.TokenStore;

/// <summary>
/// Gives the current access token, refreshed when it is about to expire.
/// </summary>
public interface IAccessTokenProvider
{
    Task<string> GetAccessTokenAsync();
}

/// <summary>
/// Gives the current id token, refreshed when it is about to expire.
/// </summary>
public interface IIdTokenProvider
{
    Task<string> GetIdTokenAsync();
}
