namespace Dorsavia.Core.Config;

/// <summary>
/// Settings of sign-in and sign-out with the OpenID Connect identity provider.
/// </summary>
public interface IOidcConfig : IConfig
{
    Uri? IdpOpenIdConfigurationUrl { get; }
    string? IdpIssuer { get; }
    Uri? IdpOAuthAuthorizationUrl { get; }
    Uri? IdpOAuthTokenUrl { get; }
    string? IdpOAuthClientId { get; }
    string? IdpOAuthClientSecret { get; }
    string? IdpOAuthScope { get; }
    Uri? IdpUserinfoUrl { get; }
    Uri? IdpJwksUri { get; }
    Uri? IdpEndSessionEndpoint { get; }

    /// <summary>
    /// Signs out with the AWS Cognito logout request instead of the OIDC end-session request.
    /// </summary>
    bool UseAwsCognitoLogout { get; }

    string? AuthRedirectPath { get; }
    Uri? AuthRedirectUri { get; }
    string? EffectiveRedirectPath { get; }
    int? EffectiveRedirectPort { get; }

    /// <summary>
    /// Path of the HTML file shown in the browser after sign-in.
    /// </summary>
    string? AuthSuccessMessage { get; }
    float AuthRedirectTimeoutSeconds { get; }

    string? LogoutRedirectPath { get; }
    Uri? LogoutRedirectUri { get; }
    bool IsLogoutRedirectConfigured { get; }
    string? EffectiveLogoutRedirectPath { get; }
    int? EffectiveLogoutRedirectPort { get; }
    Uri GetEffectiveLogoutRedirectUri(int port);

    /// <summary>
    /// Path of the HTML file shown in the browser after sign-out.
    /// </summary>
    string? LogoutSuccessMessage { get; }
    float LogoutRedirectTimeoutSeconds { get; }

    string OidcHttpClientName { get; }
    float TokenRefreshLeewaySeconds { get; }
}
