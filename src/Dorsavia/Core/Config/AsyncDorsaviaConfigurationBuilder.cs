namespace Dorsavia.Core.Config;

/// <summary>
/// Async configuration builder.
/// <para>
/// Essentially wraps an instance of a <see cref="DorsaviaConfigurationBuilder"/>.
/// </para>
/// </summary>
public class AsyncDorsaviaConfigurationBuilder
{
    private readonly List<Func<DorsaviaConfig, Task>> _hooks;

    /// <summary>
    /// The synchronous builder.
    /// </summary>
    public DorsaviaConfigurationBuilder SynchronousBuilder { get; private set; }

    internal AsyncDorsaviaConfigurationBuilder(DorsaviaConfigurationBuilder synchronousBuilder)
    {
        SynchronousBuilder = synchronousBuilder;
        _hooks = [];
    }

    /// <summary>
    /// Builds the configuration.
    /// </summary>
    /// <returns>A single <see cref="DorsaviaConfig"/> instance that represents the configuration
    /// in the specified order built from the included <see cref="IConfigurationSource"/> instances.
    /// </returns>
    /// <exception cref="InvalidOperationException">No <c>IConfigurationSource</c> instances are included in the builder.</exception>
    public async Task<DorsaviaConfig> BuildAsync()
    {
        // Hooks run on the already-built config and may fill in fields, for example from OIDC
        // discovery, before validation.
        var config = SynchronousBuilder.BuildImpl();

        foreach (var hook in _hooks)
            await hook(config).ConfigureAwait(false);

        // Validation runs after the hooks, so LicensingApiUrl may come from a hook rather than
        // from the sources.
        if (config.LicensingApiUrl == null)
            throw new InvalidOperationException("A valid configuration must include LicensingApiUrl");

        // Stored on the synchronous builder so that code holding that builder sees the final
        // config.
        SynchronousBuilder.Config = config;
        return config;
    }

    internal void AddPostHook(Func<DorsaviaConfig, Task> postHook)
    {
        _hooks.Add(postHook);
    }
}
