using System;
using System.Security.Cryptography;

namespace Dorsavia.Client.Config {

    /// <summary>
    /// Common configuration interface for OAuth flows that hand a local 
    /// <see cref="System.Uri"/> as `redirect_uri` to the OAuth server and register 
    /// a listener at that <see cref="System.Uri"/> in order to get the response 
    /// from the OAuth server. For example `Authorization Code` and `Implicit` grant flows.
    /// </summary>
    public interface IBrowserBasedAuthorizationConfig : IOAuthConfig {
        /// <summary>
        /// The `redirect_uri` that will be handed to the OAuth server.
        /// </summary>
        string RedirectUri { get; }
        /// <summary>
        /// The authorization endpoint of the OAuth server.
        /// </summary>
        string AuthzUri { get; }
        /// <summary>
        /// The 'issuer' (= identifier of the OAuth server).
        /// </summary>
        string Issuer { get; }
        /// <summary>
        /// The signer key of the OAuth server.
        /// </summary>
        RSA SignerKey { get; }
    }
}
