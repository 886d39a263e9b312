using System.Security.Claims;
using Dorsavia.Core.Jwt;

namespace Dorsavia.Core.Auth;

/// <summary>
/// Default OIDC user information, parsed from OIDC <c>id_token</c> from IdP.
/// </summary>
public class UserInformation
{
    /// <summary>
    /// Extracts the value for claim type <c>name</c> from the token.
    /// </summary>
    public string Name { get; internal set; }

    /// <summary>
    /// Extracts the value for claim type <c>given_name</c> from the token.
    /// </summary>
    public string GivenName { get; internal set; }

    /// <summary>
    /// Extracts the value for claim type <c>family_name</c> from the token.
    /// </summary>
    public string FamilyName { get; internal set; }

    /// <summary>
    /// Extracts the value for claim type <c>email</c> from the token.
    /// </summary>
    public string Email { get; internal set; }

    /// <summary>
    /// Extracts the value for claim type <c>sub</c> from the token.
    /// </summary>
    public string Subject { get; internal set; }

    /// <summary>
    /// A missing claim gives an empty string, never null. When a claim type repeats, the first one
    /// wins.
    /// </summary>
    private static string GetClaimValue(IEnumerable<Claim>? claims, string claimType) => claims?.FirstOrDefault(c => c.Type == claimType)?.Value ?? string.Empty;

    internal static async Task<UserInformation?> FromIdTokenAsync(string idToken, IJwtReader jwtReader)
    {
        // Validation is on here, unlike the repository's expiry and subject parse, which reads
        // without validating.
        return FromClaims(await jwtReader.ParseAsync(idToken, true).ConfigureAwait(false));
    }

    internal static UserInformation? FromClaims(IEnumerable<Claim>? claims)
    {
        // A null or empty claim set gives no user at all, rather than a user whose fields are all
        // empty.
        if (claims == null || !claims.Any())
        {
            return null;
        }

        return new UserInformation
        {
            Name = GetClaimValue(claims, "name"),
            Email = GetClaimValue(claims, "email"),
            GivenName = GetClaimValue(claims, "given_name"),
            FamilyName = GetClaimValue(claims, "family_name"),
            Subject = GetClaimValue(claims, "sub"),
        };
    }
}
