/*
 * Refit discovery interface: a GET with an empty relative path, so the request targets the exposed
 * HttpClient's base address.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Refit;

namespace Dorsavia.Core.Auth {

    /// <summary>
    /// OpenID provider configuration discovery API.
    /// </summary>
    internal partial interface IOpenIdProviderDiscoveryApi {
        HttpClient Client { get; }

        [Get("")]
        Task<ApiResponse<OpenIdProviderConfiguration>> GetOpenIdProviderConfigurationAsync();
    }
}
