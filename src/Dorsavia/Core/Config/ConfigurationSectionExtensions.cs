using Dorsavia.Core.Config.ConfigurationSection;
using Dorsavia.Core.Validation;
using MsConfig = Microsoft.Extensions.Configuration;

namespace Dorsavia.Core.Config;

/// <summary>
/// Provides extension methods to register Microsoft standard configuration section-based configuration
/// into an Dorsavia configuration builder.
/// </summary>
public static class ConfigurationSectionExtensions
{
    /// <summary>
    /// Adds a Microsoft standard configuration section-based configuration using the specfied
    /// <see cref="MsConfig.IConfiguration"/>.
    /// <para>
    /// Configuration section name defaults to "Dorsavia" and must be the applications main configuration.
    /// </para>
    /// </summary>
    /// <param name="builder">The builder used to create the configuration.</param>
    /// <param name="configuration"><see cref="MsConfig.IConfiguration"/> to use as the configuration.</param>
    /// <returns>The same builder instance as was given as input.</returns>
    public static DorsaviaConfigurationBuilder AddConfigurationSection(
            this DorsaviaConfigurationBuilder builder,
            MsConfig.IConfiguration configuration)
    {
        // With no section name, the source uses its default section.
        ThrowHelper.ThrowIfNull(builder);
        ThrowHelper.ThrowIfNull(configuration);
        builder
                .Add(
                        new ConfigurationSectionSource
                        {
                            Configuration = configuration
                        });

        return builder;
    }

    /// <summary>
    /// Adds a Microsoft standard configuration section-based configuration using the specfied
    /// <see cref="MsConfig.IConfiguration"/>.
    /// <para>
    /// Configuration section is treated to be the main section in the provided <see cref="MsConfig.IConfiguration"/>.
    /// </para>
    /// </summary>
    /// <param name="builder">The builder used to create the configuration.</param>
    /// <param name="configuration"><see cref="MsConfig.IConfiguration"/> to use as the configuration.</param>
    /// <param name="sectionName">The name of the configuration section to map.</param>
    /// <returns>The same builder instance as was given as input.</returns>
    public static DorsaviaConfigurationBuilder AddConfigurationSection(
            this DorsaviaConfigurationBuilder builder,
            MsConfig.IConfiguration configuration,
            string sectionName)
    {
        ThrowHelper.ThrowIfNull(builder);
        ThrowHelper.ThrowIfNull(configuration);
        ThrowHelper.ThrowIfNullOrWhitespace(sectionName);
        builder
                .Add(
                        new ConfigurationSectionSource
                        {
                            Configuration = configuration,
                            SectionName = sectionName
                        });

        return builder;
    }

    /// <summary>
    /// Adds a Microsoft standard configuration section-based configuration using the specfied
    /// <see cref="MsConfig.IConfiguration"/>.
    /// <para>
    /// Configuration section name defaults to "Dorsavia" and must be the applications main configuration.
    /// </para>
    /// </summary>
    /// <param name="builder">The builder used to create the configuration.</param>
    /// <param name="configuration"><see cref="MsConfig.IConfiguration"/> to use as the configuration.</param>
    /// <returns>The same builder instance as was given as input.</returns>
    public static AsyncDorsaviaConfigurationBuilder AddConfigurationSection(
            this AsyncDorsaviaConfigurationBuilder builder,
            MsConfig.IConfiguration configuration)
    {
        ThrowHelper.ThrowIfNull(builder);
        // Argument checks other than builder are done by the synchronous overload.
        builder.SynchronousBuilder.AddConfigurationSection(configuration);
        return builder;
    }

    /// <summary>
    /// Adds a Microsoft standard configuration section-based configuration using the specfied
    /// <see cref="MsConfig.IConfiguration"/>.
    /// <para>
    /// Configuration section is treated to be the main section in the provided <see cref="MsConfig.IConfiguration"/>.
    /// </para>
    /// </summary>
    /// <param name="builder">The builder used to create the configuration.</param>
    /// <param name="configuration"><see cref="MsConfig.IConfiguration"/> to use as the configuration.</param>
    /// <param name="sectionName">The name of the configuration section to map.</param>
    /// <returns>The same builder instance as was given as input.</returns>
    public static AsyncDorsaviaConfigurationBuilder AddConfigurationSection(
            this AsyncDorsaviaConfigurationBuilder builder,
            MsConfig.IConfiguration configuration,
            string sectionName)
    {
        ThrowHelper.ThrowIfNull(builder);
        // Argument checks other than builder are done by the synchronous overload.
        builder.SynchronousBuilder.AddConfigurationSection(configuration, sectionName);
        return builder;
    }
}
