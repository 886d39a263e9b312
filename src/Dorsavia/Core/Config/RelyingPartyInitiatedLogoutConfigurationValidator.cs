/*
 * Checks the logout settings of an OIDC configuration and throws an ArgumentException with a
 * formatted message at the first problem. LogoutWithCallbackUriService runs it in its constructor,
 * so a bad configuration fails when the service is created, before any logout is attempted.
 */
using System;
using Dorsavia.Core.Auth;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Config
{
    internal class RelyingPartyInitiatedLogoutConfigurationValidator : ConfigurationValidator<IOidcConfig>
    {
        public RelyingPartyInitiatedLogoutConfigurationValidator() 
            : base("The configuration is invalid for logout")
        {

        }

        /// <inheritdoc />
        internal override void Validate(IOidcConfig configuration)
        {
            if (configuration.LogoutRedirectPath != null && !Uri.IsWellFormedUriString(configuration.LogoutRedirectPath, UriKind.Relative))
            {
                throw new ArgumentException(FormatMessage("LogoutRedirectPath should be a valid relative path"), nameof(configuration));
            }

            // A null URI is allowed, but a relative one is rejected.
            if (configuration.LogoutRedirectUri != null && !configuration.LogoutRedirectUri.IsAbsoluteUri)
            {
                throw new ArgumentException(FormatMessage("LogoutRedirectUri should be a valid absolute URI"), nameof(configuration));
            }

            // The end-session endpoint is required because every logout URL is built on it.
            NotNull(configuration.IdpEndSessionEndpoint, nameof(configuration.IdpEndSessionEndpoint));
        }
    }
}
