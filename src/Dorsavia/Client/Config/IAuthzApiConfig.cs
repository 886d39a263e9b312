using System.Security.Cryptography;

namespace Dorsavia.Client.Config {
    /// <summary>
    /// The configuration for the Dorsavia authorization API.
    /// </summary>
    public interface IAuthzApiConfig {
        /// <summary>
        /// The URI of the authorization API.
        /// </summary>
        string EndpointUri { get; }
        /// <summary>
        /// The signer key for the authorization API.
        /// </summary>
        RSA SignerKey { get; }
        /// <summary>
        /// Allow insecure SSL connections.
        /// </summary>
        bool AllowInsecureCerts { get; }
    }
}
