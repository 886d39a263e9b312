using System.Security.Claims;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Dorsavia.Core.Jwt;

/// <summary>
/// Reads the claims of a JWT.
/// </summary>
internal interface IJwtReader
{
    /// <summary>
    /// Gives the claims of <paramref name="token"/>; when <paramref name="validate"/> is true the
    /// signature, issuer and lifetime are checked first.
    /// </summary>
    /// <exception cref="SecurityTokenException">Validation failed.</exception>
    Task<IEnumerable<Claim>> ParseAsync(string token, bool validate);
}

internal static class JwtReaderFactory
{
    /// <summary>
    /// With no JWKS URI the reader can only parse without validation; validating then throws.
    /// </summary>
    internal static IJwtReader CreateReader(IHttpClientFactory httpClientFactory, string httpClientName, TimeSpan timeout, Uri? jwksUri, IJwksStore jwksStore, ILoggerFactory? loggerFactory, IdpIssuerProvider issuerProvider)
    {
        var jwksService = jwksUri == null ? null : new JwksService(httpClientFactory, httpClientName, timeout, jwksUri, jwksStore);
        return new JwtReader(jwksService, issuerProvider, loggerFactory?.CreateLogger<JwtReader>());
    }
}

/// <summary>
/// Validates against the identity provider's signing keys and issuers.
/// </summary>
internal class JwtReader : IJwtReader
{
    private readonly IJwksService? _jwksService;
    private readonly IdpIssuerProvider _issuerProvider;
    private readonly ILogger? _logger;

    internal JwtReader(IJwksService? jwksService, IdpIssuerProvider issuerProvider, ILogger? logger)
    {
        _jwksService = jwksService;
        _issuerProvider = issuerProvider;
        _logger = logger;
    }

    public async Task<IEnumerable<Claim>> ParseAsync(string token, bool validate)
    {
        var handler = new JsonWebTokenHandler();
        // Without validation the signature, issuer and lifetime are not checked at all.
        if (!validate)
            return handler.ReadJsonWebToken(token).Claims;

        // Throws rather than returning claims whose signature was never checked.
        if (_jwksService == null)
            throw new SecurityTokenSignatureKeyNotFoundException("No JWKS URI is configured for validating the token.");

        // The audience is not checked. The issuer must be one of ValidIssuers, and the signature
        // must match one of the RSA keys from the key set.
        var result = await handler.ValidateTokenAsync(token, new TokenValidationParameters
        {
            ValidIssuers = _issuerProvider.ValidIssuers(),
            ValidateAudience = false,
            IssuerSigningKeys = JwksService.GetKeys(await _jwksService.GetJsonWebKeySetAsync().ConfigureAwait(false)),
        }).ConfigureAwait(false);
        // ValidateTokenAsync reports failure in the result instead of throwing. Rethrowing here
        // keeps the SecurityTokenException contract of IJwtReader.
        if (!result.IsValid)
        {
            _logger?.LogWarning(result.Exception, "Token validation failed");
            throw result.Exception;
        }
        // JsonWebTokenHandler yields a JsonWebToken on success, so this cast holds.
        return ((JsonWebToken)result.SecurityToken).Claims;
    }
}
