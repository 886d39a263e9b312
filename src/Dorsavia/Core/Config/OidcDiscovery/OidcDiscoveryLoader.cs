using Dorsavia.Core.Auth;

namespace Dorsavia.Core.Config.OidcDiscovery;

/// <summary>
/// Fills the identity provider endpoints of a configuration from the provider's OIDC discovery
/// document.
/// </summary>
internal static class OidcDiscoveryLoader
{
    /// <summary>
    /// Fetches the document at <see cref="IOidcConfig.IdpOpenIdConfigurationUrl"/> and sets each
    /// endpoint that the document gives and the configuration lacks. Does nothing when no
    /// discovery URL is configured.
    /// </summary>
    internal static async Task LoadOidcDiscoveryInformationAsync(DorsaviaConfig config, IHttpClientFactory httpClientFactory, string? clientName)
    {
        if (config.IdpOpenIdConfigurationUrl == null)
            return;

        var api = new OpenIdProviderDiscoveryApiFactory(httpClientFactory, clientName ?? string.Empty, config.HttpTimeoutSecondsTimeSpan, config.IdpOpenIdConfigurationUrl).GetApi();
        var discovered = await api.DiscoverAsync().ConfigureAwait(false);

        config.IdpOAuthAuthorizationUrl ??= discovered.AuthorizationEndpoint;
        config.IdpOAuthTokenUrl ??= discovered.TokenEndpoint;
        config.IdpUserinfoUrl ??= discovered.UserinfoEndpoint;
        config.IdpJwksUri ??= discovered.JwksUri;
        config.IdpEndSessionEndpoint ??= discovered.EndSessionEndpoint;
    }
}
