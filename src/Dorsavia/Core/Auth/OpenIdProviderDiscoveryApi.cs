/*
 * Describes the call that fetches an OpenID provider's discovery document through Refit. A factory
 * then builds that API from a named HTTP client, the discovery URI and an optional timeout that it
 * stores at construction.
 */
using Refit;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Dorsavia.Core.Refit;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Auth
{
    internal partial interface IOpenIdProviderDiscoveryApi
    {
        /// <summary>
        /// The empty route sends the GET to the client's base address itself. This means the
        /// discovery URI given to the factory must be the full URL of the document.
        /// </summary>
        [Get("")]
        Task<OpenIdProviderConfiguration> DiscoverAsync();
    }

    internal interface IOpenIdDiscoveryApiClient
    {
        Task<OpenIdProviderConfiguration> DiscoverAsync();
    }

    internal class OpenIdProviderDiscoveryApiFactory : ApiFactory<IOpenIdProviderDiscoveryApi>
    {
        private readonly TimeSpan? _httpTimeout;
        private readonly string _clientName;
        private readonly Uri _discoveryUri;

        internal OpenIdProviderDiscoveryApiFactory(IHttpClientFactory httpClientFactory, string clientName, TimeSpan? timeout, Uri discoveryUri)
            : base(httpClientFactory)
        {
            _clientName = clientName;
            _httpTimeout = timeout;
            _discoveryUri = discoveryUri;
        }

        /// <summary>
        /// Each call builds the API from the values fixed in the constructor, so every instance
        /// returned targets the same client name, URI and timeout.
        /// </summary>
        internal IOpenIdProviderDiscoveryApi GetApi()
        {
            return GetApi(
                _clientName,
                _discoveryUri,
                _httpTimeout);
        }
    }
}
