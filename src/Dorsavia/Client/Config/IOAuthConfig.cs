namespace Dorsavia.Client.Config {
    /// <summary>
    /// Common configuration interface for OAuth flows.
    /// </summary>
    public interface IOAuthConfig {
        /// <summary>
        /// The `client_id` of the OAuth client.
        /// </summary>
        string ClientID { get; }
        /// <summary>
        /// The list of requested scopes
        /// </summary>
        string Scope { get; }

        /// <summary>
        /// User information URI (needed only with type 'Authorization_code')
        /// </summary>
        string UserInfoUri { get; }

        /// <summary>
        /// Whether to show 'Remember me after logout' checkbox on the login page.
        /// </summary>
        bool ShowRememberMe { get; }

        /// <summary>
        /// Allow insecure SSL connections in the OAuth. Usually only
        /// siutable for development environments.
        /// </summary>
        bool AllowInsecureCerts { get; }
    }
}
