using Duende.IdentityModel.Jwk;
using Base64UrlEncoder = Microsoft.IdentityModel.Tokens.Base64UrlEncoder;
using RsaSecurityKey = Microsoft.IdentityModel.Tokens.RsaSecurityKey;
using SecurityKey = Microsoft.IdentityModel.Tokens.SecurityKey;
using RSAParameters = global::System.Security.Cryptography.RSAParameters;

namespace Dorsavia.Core.Jwt;

/// <summary>
/// Keeps the identity provider's key set once it has been fetched.
/// </summary>
internal interface IJwksStore
{
    JsonWebKeySet? KeySet { get; set; }
}

internal class JwksStore : IJwksStore
{
    public JsonWebKeySet? KeySet { get; set; }
}

/// <summary>
/// Gives the identity provider's key set.
/// </summary>
internal interface IJwksService
{
    Task<JsonWebKeySet> GetJsonWebKeySetAsync();
}

/// <summary>
/// Fetches the key set from the JWKS URI once, and then serves it from the store.
/// </summary>
internal class JwksService : IJwksService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly string _httpClientName;
    private readonly TimeSpan _timeout;
    private readonly Uri _jwksUri;
    private readonly IJwksStore _jwksStore;

    internal JwksService(IHttpClientFactory httpClientFactory, string httpClientName, TimeSpan timeout, Uri jwksUri, IJwksStore jwksStore)
    {
        _httpClientFactory = Validation.ThrowHelper.ThrowIfNull(httpClientFactory);
        _httpClientName = httpClientName;
        _timeout = timeout;
        _jwksUri = Validation.ThrowHelper.ThrowIfNull(jwksUri);
        _jwksStore = Validation.ThrowHelper.ThrowIfNull(jwksStore);
    }

    public async Task<JsonWebKeySet> GetJsonWebKeySetAsync()
    {
        if (_jwksStore.KeySet != null)
            return _jwksStore.KeySet;

        using var httpClient = _httpClientFactory.CreateClient(_httpClientName);
        httpClient.Timeout = _timeout;
        var json = await httpClient.GetStringAsync(_jwksUri).ConfigureAwait(false);
        return _jwksStore.KeySet = new JsonWebKeySet(json);
    }

    /// <summary>
    /// The RSA signing keys of the key set.
    /// </summary>
    internal static IEnumerable<SecurityKey> GetKeys(JsonWebKeySet keySet)
    {
        return keySet.Keys
            .Where(key => key.Kty == "RSA" && key.Use != "enc")
            .Select(key => new RsaSecurityKey(new RSAParameters
            {
                Modulus = Base64UrlEncoder.DecodeBytes(key.N),
                Exponent = Base64UrlEncoder.DecodeBytes(key.E),
            }) { KeyId = key.Kid })
            .ToList();
    }
}
