using Dorsavia.Client.Config;

namespace Dorsavia.Client.DefaultBrowser.Config {
    /// <summary>
    /// Configuration interface for "Authorization Code" grant flow using the default browser.
    /// </summary>
    public interface IDefaultBrowserAuthorizationCodeGrantConfig : IAuthorizationCodeGrantConfig {
        /// <summary>
        /// Timeout for waiting the response from the OAuth server.
        /// </summary>
        int? ResponseTimeout { get; }
    }
}
