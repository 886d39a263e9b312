/*
 * Checks OIDC settings for the PKCE flow. It runs the general OIDC checks with the flag set to
 * true, then requires an authorization URL, a well-formed relative redirect path if one is given,
 * and an absolute redirect URI if one is given.
 */
using Microsoft.Extensions.Logging;
using Dorsavia.Core.Config;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Auth.Pkce;

internal class PkceClientConfigurationValidator : ConfigurationValidator<Config.IOidcConfig>
{
    public PkceClientConfigurationValidator()
        : base("Invalid configuration for PKCE flow.")
    {
    }

    internal override void Validate(Config.IOidcConfig configuration)
    {
        ValidateOidc(configuration, true);
        NotNull(configuration.IdpOAuthAuthorizationUrl, nameof(configuration.IdpOAuthAuthorizationUrl));
        if (configuration.AuthRedirectPath != null && !Uri.IsWellFormedUriString(configuration.AuthRedirectPath, UriKind.Relative))
        {
            throw new ArgumentException(FormatMessage("AuthRedirectPath must be a valid relative path"), nameof(configuration));
        }
        if (configuration.AuthRedirectUri != null && !configuration.AuthRedirectUri.IsAbsoluteUri)
        {
            throw new ArgumentException(FormatMessage("AuthRedirectUri must be a valid absolute URI"), nameof(configuration));
        }
        // Both redirect settings may be null, but the effective redirect path still has to be
        // non-blank, and the error names both settings.
        NotNullOrWhitespace(configuration.EffectiveRedirectPath, $"{nameof(configuration.AuthRedirectPath)} or {nameof(configuration.AuthRedirectUri)}");
    }
}
