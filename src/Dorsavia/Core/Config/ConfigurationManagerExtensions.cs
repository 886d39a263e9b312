using Dorsavia.Core.Config.ConfigurationManager;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Config;

 /// <summary>
 /// Provides extension methods to register configuration manager based configuration
 /// into an Dorsavia configuration builder.
 /// </summary>
 public static class ConfigurationManagerExtensions
 {
    /// <summary>
    /// Adds a .NET Framework standard configuration manager-based configuration, using the specfied section.
    /// </summary>
    /// <param name="builder">The builder used to create the configuration.</param>
    /// <param name="sectionName">Name of the configuration section to use in configuration manager.</param>
    /// <remarks>If configuration.xml is modified while the app is running, you must restart the app
    /// for changes to be reflected in the configuration.
    /// </remarks>
    /// <returns>The Dorsavia builder.</returns>
    public static DorsaviaConfigurationBuilder AddConfigurationManager(this DorsaviaConfigurationBuilder builder, string sectionName)
    {
        ThrowHelper.ThrowIfNull(builder);
        ThrowHelper.ThrowIfNullOrWhitespace(sectionName);

        // Sources are applied in the order they are added to the builder.
        builder.Add(new ConfigurationManagerSource(sectionName));
        return builder;
    }

    /// <summary>
    /// Adds a .NET Framework standard configuration manager-based configuration, using the specfied section.
    /// </summary>
    /// <param name="builder">The builder used to create the configuration.</param>
    /// <param name="sectionName">Name of the configuration section to use in configuration manager.</param>
    /// <remarks>If configuration.xml is modified while the app is running, you must restart the app
    /// for changes to be reflected in the configuration.
    /// </remarks>
    /// <returns>The Dorsavia builder.</returns>
    public static AsyncDorsaviaConfigurationBuilder AddConfigurationManager(this AsyncDorsaviaConfigurationBuilder builder, string sectionName)
    {
        ThrowHelper.ThrowIfNull(builder);

        // sectionName is validated by the synchronous overload.
        builder.SynchronousBuilder.AddConfigurationManager(sectionName);
        return builder;
    }
 }
