using System.Security.Cryptography;

namespace Dorsavia.Client.Config {
    /// <summary>
    /// Configuration interface for "Authorization Code" grant OAuth flow.
    /// </summary>
    public interface IAuthorizationCodeGrantConfig : IBrowserBasedAuthorizationConfig {
        /// <summary>
        /// Client secret of the OAuth client.
        /// </summary>
        string ClientSecret { get; }
        /// <summary>
        /// Token endpoint URI of the authorization server.
        /// </summary>
        string TokenUri { get; }
        /// <summary>
        /// Does the flow use `PKCE` https://tools.ietf.org/html/rfc7636
        /// </summary>
        bool UsePkce { get; }
    }
}
