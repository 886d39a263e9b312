using Dorsavia.Core.Config;

namespace Dorsavia.Core.Jwt;

/// <summary>
/// Gives the issuers whose tokens are accepted: the configured issuer, else the scheme and
/// authority of the authorization URL.
/// </summary>
internal class IdpIssuerProvider
{
    private readonly IOidcConfig _config;

    internal IdpIssuerProvider(IOidcConfig config)
    {
        _config = Validation.ThrowHelper.ThrowIfNull(config);
    }

    internal IEnumerable<string> ValidIssuers()
    {
        var issuer = _config.IdpIssuer ?? _config.IdpOAuthAuthorizationUrl?.GetLeftPart(UriPartial.Authority);
        return issuer == null ? [] : [issuer];
    }
}
