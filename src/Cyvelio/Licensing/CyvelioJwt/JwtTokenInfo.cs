namespace Cyvelio.Licensing.CyvelioJwt;

/// <summary>
/// Claims decoded from a licence token's payload; Extra holds the claims beyond the known set.
/// </summary>
public sealed record JwtTokenInfo(
    string? Sub,
    string? ClientName,
    string? Aud,
    string? Iss,
    string? MachineId,
    string? Jti,
    DateTimeOffset? IssuedAt,
    DateTimeOffset? Expiry,
    DateTimeOffset? NotBefore,
    IReadOnlyDictionary<string, string> Extra);
