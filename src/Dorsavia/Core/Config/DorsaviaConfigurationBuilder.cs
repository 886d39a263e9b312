using Microsoft.Extensions.Configuration;
using MsConfig = Microsoft.Extensions.Configuration;

namespace Dorsavia.Core.Config;

/// <summary>
/// Builds a <see cref="DorsaviaConfig"/> from configuration sources, applied in the order they
/// are added; a later source overrides an earlier one.
/// </summary>
public class DorsaviaConfigurationBuilder
{
    private readonly List<IConfigurationSource> _sources = [];

    public DorsaviaConfigurationBuilder()
    {
    }

    /// <param name="httpClientFactory">Factory of the HTTP clients that build hooks, such as OIDC
    /// discovery, use.</param>
    public DorsaviaConfigurationBuilder(IHttpClientFactory httpClientFactory)
    {
        HttpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Factory of the HTTP clients that build hooks use.
    /// </summary>
    public IHttpClientFactory? HttpClientFactory { get; set; }

    /// <summary>
    /// Folder that relative file paths of file sources are resolved against.
    /// </summary>
    public string? BasePath { get; set; }

    /// <summary>
    /// The most recently built configuration.
    /// </summary>
    public DorsaviaConfig? Config { get; internal set; }

    /// <summary>
    /// Adds a configuration source.
    /// </summary>
    /// <returns>The same builder.</returns>
    public DorsaviaConfigurationBuilder Add(IConfigurationSource source)
    {
        _sources.Add(Validation.ThrowHelper.ThrowIfNull(source));
        return this;
    }

    /// <summary>
    /// Builds and validates the configuration.
    /// </summary>
    /// <exception cref="InvalidOperationException">No sources are included, or the configuration
    /// has no LicensingApiUrl.</exception>
    public DorsaviaConfig Build()
    {
        var config = BuildImpl();
        if (config.LicensingApiUrl == null)
            throw new InvalidOperationException("A valid configuration must include LicensingApiUrl");

        Config = config;
        return config;
    }

    internal DorsaviaConfig BuildImpl()
    {
        if (_sources.Count == 0)
            throw new InvalidOperationException("At least one configuration source is required.");

        var builder = new MsConfig.ConfigurationBuilder();
        if (BasePath != null)
            builder.SetBasePath(BasePath);
        foreach (var source in _sources)
            builder.Add(source);

        var config = new DorsaviaConfig();
        builder.Build().Bind(config);
        return config;
    }
}
