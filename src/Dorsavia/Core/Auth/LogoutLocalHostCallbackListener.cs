using Duende.IdentityModel;
using Duende.IdentityModel.OidcClient.Browser;
using Duende.IdentityModel.OidcClient.Results;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Net;
using System.Text;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Auth
{
    /// <summary>
    /// A local host invoked URI listener for OIDC logout redirects.
    /// </summary>
    internal class LogoutLocalHostCallbackListener : LocalHostCallbackListener
    {
        /// <summary>
        /// Initializes a new instance of <see cref="LogoutLocalHostCallbackListener"/>.
        /// </summary>
        /// <param name="port">The port on which the local host callback URI listens. If not given or 0, a random unused port is used.</param>
        /// <param name="browser">The browser to use for opening the URLs in the system default browser.</param>
        /// <param name="responseFile">Path to the response file, which is given a success response after a request has been received on the <paramref name="port"/>.</param>
        /// <param name="redirectTimeout">Time after which time out occurs if no response has been received.</param>
        /// <param name="loggerFactory">Optional logger factory.</param>
        public LogoutLocalHostCallbackListener(
            int? port,
            IBrowser browser,
            string responseFile = null,
            float redirectTimeout = 30,
            ILoggerFactory loggerFactory = null) : base(port, browser, responseFile, redirectTimeout, loggerFactory)
        {
        }

        /// <summary>
        /// Shown in the browser when no response file is configured.
        /// </summary>
        private protected override byte[] GetDefaultResponse()
        {
            return Encoding.UTF8.GetBytes("<html><body>Logout successful!<br/>This window can be closed.</body></html>");
        }

        /// <summary>
        /// The request content is not inspected; any request on the port counts as success, so an
        /// unrelated local request would also end the wait.
        /// </summary>
        private protected override BrowserResult IsRequestSuccess(HttpListenerRequest request)
        {
            // If we receive any request, assume that we got the logout redirect
            return new BrowserResult { ResultType = BrowserResultType.Success };
        }
    }
}
