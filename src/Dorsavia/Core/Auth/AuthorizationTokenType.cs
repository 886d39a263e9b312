namespace Dorsavia.Core.Auth {

    /// <summary>
    /// Type of token used for authorization.
    /// </summary>
    public enum AuthorizationTokenType {
        /// <summary>
        /// AccessToken is 0, so an unset value defaults to AccessToken.
        /// </summary>
        AccessToken = 0,
        IdToken = 1,
    }
}
