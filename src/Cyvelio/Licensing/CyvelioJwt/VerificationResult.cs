namespace Cyvelio.Licensing.CyvelioJwt;

/// <summary>
/// Outcome of verifying a token. Claims are the decoded payload (unverified when IsValid is
/// false), or null when the token could not be decoded.
/// </summary>
public sealed record VerificationResult(bool IsValid, string? FailureReason, JwtTokenInfo? Claims);
