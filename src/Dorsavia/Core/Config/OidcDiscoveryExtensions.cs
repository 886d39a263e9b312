using System.Net.Http;
using Dorsavia.Core.Config.OidcDiscovery;
using Dorsavia.Core.Validation;
using System.Threading.Tasks;

namespace Dorsavia.Core.Config; 

/// <summary>
/// Extension methods for async Dorsavia configuration builder, to obtain metadata from
/// OIDC discovery service.
/// </summary>
public static class OidcDiscoveryExtensions
{
    /// <summary>
    /// Adds an OIDC discovery loader to the Dorsavia configuration builder, that
    /// obtains metadata from OIDC discovery service.
    /// </summary>
    /// <param name="builder">Dorsavia configuration builder to add to.</param>
    /// <returns>An async builder that wraps the given builder.</returns>
    public static AsyncDorsaviaConfigurationBuilder AddOidcDiscoveryLoader(this DorsaviaConfigurationBuilder builder)
    {
        ThrowHelper.ThrowIfNull(builder);
        // A null clientName means the factory's default client is used.
        return AddOidcDiscoveryLoader(builder, clientName: null);
    }

    /// <summary>
    /// Adds an OIDC discovery loader to the Dorsavia configuration builder, that
    /// obtains metadata from OIDC discovery service.
    /// </summary>
    /// <param name="builder">Dorsavia configuration builder to add to.</param>
    /// <param name="clientName">The name of a <see cref="HttpClient"/> configured within applications code
    /// with additional configurations.</param>
    /// <returns>An async builder that wraps the given builder.</returns>
    public static AsyncDorsaviaConfigurationBuilder AddOidcDiscoveryLoader(this DorsaviaConfigurationBuilder builder, string? clientName)
    {
        ThrowHelper.ThrowIfNull(builder);

        // Checked now, so a missing factory fails when the builder is set up, not when BuildAsync
        // runs.
        if (builder.HttpClientFactory == null)
            throw new InvalidOperationException("An IHttpClientFactory is required.");

        var asyncBuilder = new AsyncDorsaviaConfigurationBuilder(builder);

        // Discovery runs as a post-build hook inside BuildAsync, before LicensingApiUrl is
        // validated.
        asyncBuilder.AddPostHook(async (DorsaviaConfig config) =>
        {
            await OidcDiscoveryLoader
                .LoadOidcDiscoveryInformationAsync(config, builder.HttpClientFactory, clientName)
                .ConfigureAwait(false);
        });

        return asyncBuilder;
    }
}
