using Dorsavia.Core.Validation;
using System.Net.Http;

namespace Dorsavia.Core.Config;

/// <summary>
/// Provides extension methods for <see cref="IConfig"/>.
/// </summary>
public static class IConfigExtensions
{
    /// <summary>
    /// Configures the given <see cref="HttpClient"/> with configuration from the provided config.
    /// </summary>
    /// <param name="config">The config to use for the configuration.</param>
    /// <param name="httpClient">The <see cref="HttpClient"/> to configure.</param>
    /// <param name="userAgent">The user agent (eg. application name and version) to use in request.
    /// </param>
    public static void Configure(this IConfig config, HttpClient httpClient, string userAgent)
    {
        ThrowHelper.ThrowIfNull(config);
        ThrowHelper.ThrowIfNull(httpClient);
        ThrowHelper.ThrowIfNullOrWhitespace(userAgent);

        // ParseAdd throws if userAgent is not a valid product token.
        httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);

        // The timeout comes from the config's seconds setting; it must be set before the client
        // sends its first request.
        httpClient.Timeout = config.HttpTimeoutSecondsTimeSpan;
    }
}
