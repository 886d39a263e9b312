using Microsoft.Extensions.DependencyInjection;
using Dorsavia.Core.Config;

namespace Dorsavia.Core.Extensions.DependencyInjection;

/// <summary>
/// Extension methods for Dorsavia configuration registration.
/// </summary>
public static class DorsaviaConfigurationBuilderServiceCollectionExtensions
{
    /// <summary>
    /// Registers <see cref="DorsaviaConfigurationBuilder"/> in the service collection as a singleton.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The modified service collection.</returns>
    public static IServiceCollection AddDorsaviaConfigurationBuilder(this IServiceCollection services)
    {
        // The builder is a singleton so that the config factories below and any later reader share
        // one instance; BuildAsync stores its result in that shared builder.
        return services.AddSingleton<DorsaviaConfigurationBuilder>();
    }

    /// <summary>
    /// Registers the Dorsavia SDK configuration in the service collection.
    /// <para>
    /// Dorsavia SDK library classes are configured with the registered configuration.
    /// </para>
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="buildConfig">A function that configures <see cref="DorsaviaConfigurationBuilder"/>
    /// and builds the final <see cref="DorsaviaConfig"/> instance.</param>
    /// <returns>The modified service collection.</returns>
    public static IServiceCollection AddDorsaviaConfig(this IServiceCollection services, Func<DorsaviaConfigurationBuilder, DorsaviaConfigurationBuilder> buildConfig)
    {
        // Builds the config lazily on first resolution, so buildConfig runs once per container,
        // not at registration time.
        services.AddSingleton(s =>
        {
            var builder = s.GetRequiredService<DorsaviaConfigurationBuilder>();
            return buildConfig(builder).Build();
        });

        // The three interfaces resolve to the same DorsaviaConfig singleton, so every consumer sees
        // one object rather than separate builds.
        services.AddSingleton<IConfig>(p => p.GetService<DorsaviaConfig>()!);
        services.AddSingleton<IOidcConfig>(p => p.GetService<DorsaviaConfig>()!);
        services.AddSingleton<ILicensingApiConfig>(p => p.GetService<DorsaviaConfig>()!);

        return services;
    }

    /// <summary>
    /// Registers the Dorsavia SDK configuration in the service collection.
    /// <para>
    /// Dorsavia SDK library classes are configured with the registered configuration.
    /// </para>
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="buildConfig">A function that configures async <see cref="DorsaviaConfigurationBuilder"/>
    /// and builds the final <see cref="DorsaviaConfig"/> instance.</param>
    /// <returns>The modified service collection.</returns>
    public static IServiceCollection AddDorsaviaConfig(this IServiceCollection services, Func<DorsaviaConfigurationBuilder, AsyncDorsaviaConfigurationBuilder> buildConfig)
    {
        services.AddSingleton(s =>
        {
            var builder = s.GetRequiredService<DorsaviaConfigurationBuilder>();
            // Blocks on BuildAsync because the DI factory is synchronous; the OIDC discovery hooks
            // therefore run inside the first resolution of DorsaviaConfig.
            return buildConfig(builder).BuildAsync().Result;
        });

        // Same aliasing as the synchronous overload: one DorsaviaConfig behind all three
        // interfaces.
        services.AddSingleton<IConfig>(p => p.GetService<DorsaviaConfig>()!);
        services.AddSingleton<IOidcConfig>(p => p.GetService<DorsaviaConfig>()!);
        services.AddSingleton<ILicensingApiConfig>(p => p.GetService<DorsaviaConfig>()!);

        return services;
    }
}
