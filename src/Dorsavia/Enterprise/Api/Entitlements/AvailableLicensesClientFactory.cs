/*
 * Builds AvailableLicensesClient instances backed by an IAvailableLicensesApi created from
 * configuration. That configuration supplies the named HTTP client, the licensing base URL joined
 * with the entitlement path, the timeout, shared JSON options, and ExceptionFactory.CreateAsync
 * for turning error responses into exceptions. Every Create method calls GetClient, so each call
 * makes a new API object and a new client. The four methods differ only in which interface of that
 * class they hand back.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dorsavia.Core.Config;
using Dorsavia.Core.Refit;
using Dorsavia.Core.Validation;
using Dorsavia.Enterprise.Api.Exceptions;

namespace Dorsavia.Enterprise.Api.Entitlements
{
    /// <summary>
    /// A factory to create 
    /// <see cref="ICurrentClientAvailableLicensesClient"/>, <see cref="IClientAvailableLicensesClient"/>, 
    /// <see cref="ICurrentUserAvailableLicensesClient"/> and <see cref="IUserAvailableLicensesClient"/>.
    /// </summary>
    public class AvailableLicensesClientFactory : IAvailableLicensesClientFactory
    {
        private readonly DorsaviaConfig _config;
        private readonly IHttpClientFactory _licensingHttpClientFactory;

        /// <summary>
        /// The options are shared by all instances: property names are camelCase and enums are read
        /// and written as strings.
        /// </summary>
        private static JsonSerializerOptions _jsonSerializerOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };

        public AvailableLicensesClientFactory(
            DorsaviaConfig config,
            IHttpClientFactory licensingHttpClientFactory)
        {
            _config = ThrowHelper.ThrowIfNull(config, nameof(config));
            _licensingHttpClientFactory = ThrowHelper.ThrowIfNull(licensingHttpClientFactory, nameof(licensingHttpClientFactory));
        }

        private AvailableLicensesClient GetClient()
        {
            var apiFactory = new ApiFactory<IAvailableLicensesApi>(_licensingHttpClientFactory);
            // Because the relative path starts with a slash, it replaces any path already in
            // LicensingApiUrl. A base whose path is /licensing/ still yields /api/entitlement/v1.
            var api = apiFactory.GetApi(
                _config.LicenseCheckoutHttpClientName,
                new Uri(_config.LicensingApiUrl, "/api/entitlement/v1"),
                _config.HttpTimeoutSecondsTimeSpan,
                _jsonSerializerOptions,
                ExceptionFactory.CreateAsync);

            return new AvailableLicensesClient(api);
        }

        public IClientAvailableLicensesClient CreateClientAvailableLicensesClient()
        {
            return GetClient();
        }

        public ICurrentClientAvailableLicensesClient CreateCurrentClientAvailableLicensesClient()
        {
            return GetClient();
        }

        public ICurrentUserAvailableLicensesClient CreateCurrentUserAvailableLicensesClient()
        {
            return GetClient();
        }

        public IUserAvailableLicensesClient CreateUserAvailableLicensesClient()
        {
            return GetClient();
        }
    }
}
