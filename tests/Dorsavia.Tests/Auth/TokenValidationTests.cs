/*
 * Signs id_tokens with a known RSA key or a stranger's key and runs them through
 * IdentityTokenValidator with options that trust only the known key under kid "provider" and allow
 * only RS256. This shows that a valid token yields its sub claim, an unknown key gives
 * invalid_signature, and a token without sub is refused.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using Dorsavia.Core.Auth;
using Duende.IdentityModel.OidcClient;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using JsonWebKey = Duende.IdentityModel.Jwk.JsonWebKey;
using JsonWebKeySet = Duende.IdentityModel.Jwk.JsonWebKeySet;

namespace Dorsavia.Tests.Auth;

public class TokenValidationTests
{
    private const string Issuer = "https://idp.example.com";
    private static readonly RSA ProviderKey = RSA.Create(2048);

    private static OidcClientOptions Options()
    {
        var parameters = ProviderKey.ExportParameters(false);
        var key = new JsonWebKey { Kty = "RSA", Kid = "provider", N = Base64UrlEncoder.Encode(parameters.Modulus), E = Base64UrlEncoder.Encode(parameters.Exponent) };
        return new OidcClientOptions
        {
            ClientId = "client",
            ProviderInformation = new ProviderInformation { IssuerName = Issuer, KeySet = new JsonWebKeySet { Keys = [key] } },
            Policy = new Policy { ValidSignatureAlgorithms = ["RS256"] },
        };
    }

    /// <summary>
    /// Every requested claim type becomes a claim with the value "x", except sub, which gets
    /// "user-1"; passing no types yields a token with no sub at all.
    /// </summary>
    private static string Token(RSA key, string kid, params string[] claimTypes)
    {
        var claims = claimTypes.ToDictionary(type => type, object (type) => type == "sub" ? "user-1" : "x");
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = Issuer,
            Audience = "client",
            Claims = claims,
            SigningCredentials = new SigningCredentials(new RsaSecurityKey(key) { KeyId = kid }, SecurityAlgorithms.RsaSha256),
        });
    }

    [Fact]
    public async Task IdentityTokenIsValidatedAgainstTheProviderKeys()
    {
        var valid = await new IdentityTokenValidator().ValidateAsync(Token(ProviderKey, "provider", "sub"), Options());
        // A freshly generated key under kid "other" is absent from the options' key set, so the
        // signature cannot be verified.
        var unknownKey = await new IdentityTokenValidator().ValidateAsync(Token(RSA.Create(2048), "other", "sub"), Options());
        // Signed with the trusted key but with no claims, so only the missing sub can fail it.
        var noSubject = await new IdentityTokenValidator().ValidateAsync(Token(ProviderKey, "provider"), Options());

        Assert.Equal("user-1", valid.User.FindFirst("sub")?.Value);
        Assert.Equal("invalid_signature", unknownKey.Error);
        Assert.Equal("sub claim is missing", noSubject.Error);
    }
}
