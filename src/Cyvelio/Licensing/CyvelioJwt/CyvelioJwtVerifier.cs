using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Cyvelio.Licensing.CyvelioJwt;

/// <summary>
/// Verifies a Cyvelio license JWT entirely offline:
/// signature against the embedded RSA public key, issuer/audience pinning, lifetime
/// (exp/nbf with 5 minutes clock skew), and machine binding (machine_id vs the live
/// fingerprint; token "*" is unbound).
/// </summary>
public sealed class CyvelioJwtVerifier
{
    public const string ExpectedIssuer = "cyvelio-license-generator";
    public const string ExpectedAudience = "mlb";

    private readonly string _publicKeyPem;
    private readonly IMachineIdProvider _machineIdProvider;

    public CyvelioJwtVerifier(string publicKeyPem, IMachineIdProvider machineIdProvider)
    {
        _publicKeyPem = publicKeyPem;
        _machineIdProvider = machineIdProvider;
    }

    /// <summary>
    /// Verifies a compact-serialised JWT.
    /// Decoding the claims never throws; malformed input is simply reported as invalid.
    /// </summary>
    public async Task<VerificationResult> VerifyAsync(string token)
    {
        // Claims are decoded before validation so failure results can still carry them. They are
        // unverified until ValidateTokenAsync succeeds.
        var claims = TryDecodeClaims(token);

        RsaSecurityKey key;
        try
        {
            // Only the public parameters are copied out, so the key stays usable after the RSA
            // instance is disposed.
            using var rsa = RSA.Create();
            rsa.ImportFromPem(_publicKeyPem);
            key = new RsaSecurityKey(rsa.ExportParameters(includePrivateParameters: false));
        }
        catch (Exception ex)
        {
            return new VerificationResult(false, $"Public key could not be loaded: {ex.Message}", claims);
        }

        // ValidateLifetime checks exp and nbf with a 5-minute clock-skew allowance.
        var parameters = new TokenValidationParameters
        {
            ValidateIssuer = true,
            ValidIssuer = ExpectedIssuer,
            ValidateAudience = true,
            ValidAudience = ExpectedAudience,
            ValidateLifetime = true,
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = key,
            ClockSkew = TimeSpan.FromMinutes(5),
        };

        var result = await new JsonWebTokenHandler().ValidateTokenAsync(token, parameters).ConfigureAwait(false);
        if (!result.IsValid)
            return new VerificationResult(false, MapFailure(result.Exception), claims);

        // Signature and claims are fine — now bind the licence to this machine.
        var boundMachineId = claims?.MachineId;
        // An absent, empty or "*" machine_id leaves the token unbound, and it is accepted on any
        // machine.
        if (!string.IsNullOrEmpty(boundMachineId) && boundMachineId != "*")
        {
            var current = _machineIdProvider.GetMachineId();
            // Ordinal, case-sensitive match. A null current id never equals a non-empty bound id.
            if (!string.Equals(boundMachineId, current, StringComparison.Ordinal))
            {
                return new VerificationResult(false,
                    $"Token is bound to a different machine (token: {boundMachineId}, current: {current ?? "<unknown>"})",
                    claims);
            }
        }

        return new VerificationResult(true, null, claims);
    }

    /// <summary>
    /// Only these four failure types get fixed wording. Any other exception passes its own message
    /// through.
    /// </summary>
    private static string MapFailure(Exception? ex) => ex switch
    {
        SecurityTokenExpiredException expired => $"Token expired on {expired.Expires:yyyy-MM-dd HH:mm:ss} UTC",
        SecurityTokenInvalidSignatureException => "Invalid signature — token may have been tampered with",
        SecurityTokenInvalidIssuerException => "Token was not issued by Cyvelio",
        SecurityTokenInvalidAudienceException => "Token is not valid for MLB",
        _ => ex?.Message ?? "Validation failed (no exception detail)",
    };

    /// <summary>
    /// Decodes the JWT payload (base64url) into the known claims plus any extras.
    /// Returns null on any malformation — this never throws, so it is safe to call
    /// before signature verification.
    /// </summary>
    private static JwtTokenInfo? TryDecodeClaims(string token)
    {
        if (string.IsNullOrEmpty(token))
            return null;

        var segments = token.Split('.');
        // Exactly three segments are required. Anything else, such as a five-part encrypted token,
        // yields null claims.
        if (segments.Length != 3)
            return null;

        try
        {
            using var doc = JsonDocument.Parse(Encoding.UTF8.GetString(Base64UrlDecode(segments[1])));
            var root = doc.RootElement;

            // A non-string value is treated as absent rather than converted.
            static string? Str(string key, ref JsonElement e) =>
                e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
            // Dates must be whole Unix seconds, and a fractional value reads as null. A value
            // outside DateTimeOffset's range throws, and the whole decode returns null.
            static DateTimeOffset? Num(string key, ref JsonElement e) =>
                e.TryGetProperty(key, out var v) && v.TryGetInt64(out var n)
                    ? DateTimeOffset.FromUnixTimeSeconds(n)
                    : null;

            // Carry through any claims beyond the known set.
            var known = new HashSet<string> { "sub", "client_name", "aud", "iss", "machine_id", "jti", "iat", "exp", "nbf" };
            var extras = new Dictionary<string, string>();
            foreach (var prop in root.EnumerateObject())
            {
                if (!known.Contains(prop.Name))
                    extras[prop.Name] = prop.Value.ToString();
            }

            return new JwtTokenInfo(
                Sub: Str("sub", ref root),
                ClientName: Str("client_name", ref root),
                Aud: Str("aud", ref root),
                Iss: Str("iss", ref root),
                MachineId: Str("machine_id", ref root),
                Jti: Str("jti", ref root),
                IssuedAt: Num("iat", ref root),
                Expiry: Num("exp", ref root),
                NotBefore: Num("nbf", ref root),
                Extra: extras);
        }
        catch
        {
            return null;
        }
    }

    private static byte[] Base64UrlDecode(string input)
    {
        var b64 = input.Replace('-', '+').Replace('_', '/');
        // A 10-character input gets "==", 11 gets "=", 12 gets none. A length of 4n+1 gets nothing
        // and makes FromBase64String throw, which TryDecodeClaims catches.
        switch (b64.Length % 4)
        {
            case 2: b64 += "=="; break;
            case 3: b64 += "="; break;
        }
        return Convert.FromBase64String(b64);
    }
}
