using System;

namespace Dorsavia.Client.Authorization {
    /// <summary>
    /// Arguments of an "Authorization Code" grant request.
    /// </summary>
    public class AuthorizationCodeGrantArgs {
        /// <summary>
        /// The `state` sent with the authorization request.
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// The `redirect_uri` sent with the authorization request.
        /// </summary>
        public Uri RedirectUri { get; set; }
    }
}
