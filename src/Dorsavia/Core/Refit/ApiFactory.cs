using System.Text.Json;
using Refit;

namespace Dorsavia.Core.Refit;

/// <summary>
/// Creates Refit clients of <typeparamref name="T"/> over named HTTP clients.
/// </summary>
internal class ApiFactory<T>
{
    private readonly IHttpClientFactory _httpClientFactory;

    internal ApiFactory(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = Validation.ThrowHelper.ThrowIfNull(httpClientFactory);
    }

    internal T GetApi(string clientName, Uri baseUri, TimeSpan? timeout)
        => GetApi(clientName, baseUri, timeout, null, null);

    /// <param name="clientName">Name of the HTTP client to create.</param>
    /// <param name="baseUri">Address that the API's routes are relative to.</param>
    /// <param name="timeout">Request timeout; null keeps the client's own.</param>
    /// <param name="jsonSerializerOptions">Options of the JSON bodies; null for Refit's defaults.</param>
    /// <param name="exceptionFactory">Turns an error response into the exception to throw; null
    /// for Refit's own.</param>
    internal T GetApi(string clientName, Uri baseUri, TimeSpan? timeout, JsonSerializerOptions? jsonSerializerOptions, Func<HttpResponseMessage, Task<Exception?>>? exceptionFactory)
    {
        var httpClient = _httpClientFactory.CreateClient(clientName);
        httpClient.BaseAddress = baseUri;
        if (timeout != null)
            httpClient.Timeout = timeout.Value;

        var settings = jsonSerializerOptions == null
            ? new RefitSettings()
            : new RefitSettings(new SystemTextJsonContentSerializer(jsonSerializerOptions));
        if (exceptionFactory != null)
            settings.ExceptionFactory = response => new ValueTask<Exception?>(exceptionFactory(response));

        return RestService.For<T>(httpClient, settings);
    }
}
