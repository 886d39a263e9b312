using Microsoft.Extensions.Configuration.Memory;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Config;

/// <summary>
/// Extension methods for <see cref="DorsaviaConfigurationBuilder"/>.
/// </summary>
/// <remarks>Mostly intended for test purposes.</remarks>
public static class MemoryConfigurationBuilderExtensions
{
    /// <summary>
    /// Adds a collection of key-value pairs and configuration values.
    /// </summary>
    /// <param name="configurationBuilder"><see cref="DorsaviaConfigurationBuilder" /> to add to.</param>
    /// <param name="initialData">Key-value pairs used to initialize the configuration.</param>
    /// <returns>The DorsaviaConfigurationBuilder.</returns>
    public static DorsaviaConfigurationBuilder AddInMemoryCollection(
        this DorsaviaConfigurationBuilder configurationBuilder,
        IEnumerable<KeyValuePair<string, string?>> initialData)
    {
        ThrowHelper.ThrowIfNull(configurationBuilder);
        ThrowHelper.ThrowIfNull(initialData);
        // Later sources can override these values, depending on the order in which they are added.
        configurationBuilder.Add(new MemoryConfigurationSource { InitialData = initialData });
        return configurationBuilder;
    }

    /// <summary>
    /// Adds a collection of key-value pairs to the <see cref="AsyncDorsaviaConfigurationBuilder.SynchronousBuilder" />.
    /// </summary>
    /// <param name="configurationBuilder"><see cref="AsyncDorsaviaConfigurationBuilder" /> to add to.</param>
    /// <param name="initialData">Key-value pairs used to initialize the configuration.</param>
    /// <returns>The AsyncDorsaviaConfigurationBuilder.</returns>
    public static AsyncDorsaviaConfigurationBuilder AddInMemoryCollection(
        this AsyncDorsaviaConfigurationBuilder configurationBuilder,
        IEnumerable<KeyValuePair<string, string?>> initialData)
    {
        ThrowHelper.ThrowIfNull(configurationBuilder);

        configurationBuilder.SynchronousBuilder.AddInMemoryCollection(initialData);
        return configurationBuilder;
    }
}
