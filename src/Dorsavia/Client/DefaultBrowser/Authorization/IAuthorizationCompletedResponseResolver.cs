using System;
using System.Collections.Specialized;
using System.IO;
using Dorsavia.Client.Authorization;

namespace Dorsavia.Client.DefaultBrowser.Authorization {

    /// <summary>
    /// Resolves the HTML shown in the browser when the authorization has completed.
    /// </summary>
    public interface IAuthorizationCompletedResponseResolver {
        /// <summary>
        /// Gets a reader for the HTML response of a completed authorization.
        /// </summary>
        TextReader GetAuthorizationCompletedHtml(AuthorizationCodeGrantArgs args, Uri authzUri, NameValueCollection responseParameters);
    }
}
