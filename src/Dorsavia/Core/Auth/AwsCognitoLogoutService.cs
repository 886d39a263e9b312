using Duende.IdentityModel.OidcClient.Browser;
using Microsoft.Extensions.Logging;
using Dorsavia.Core.Auth.TokenStore;
using Dorsavia.Core.Config;

namespace Dorsavia.Core.Auth
{
    /// <summary>
    /// AWS Cognito logout service.
    /// </summary>
    internal class AwsCognitoLogoutService : LogoutWithCallbackUriService
    {
        /// <summary>
        /// Creates an instance of <see cref="AwsCognitoLogoutService"/>.
        /// </summary>
        /// <param name="config">The configuration to use.</param>
        /// <param name="browser">The browser to use for invoking logout.</param>
        /// <param name="accessTokenRepository">Repository for access tokens.</param>
        /// <param name="loggerFactory">Optional logger factory.</param>
        public AwsCognitoLogoutService(
            IOidcConfig config,
            IBrowser browser,
            IAccessTokenRepository accessTokenRepository,
            ILoggerFactory loggerFactory = null)
            : base(config, browser, accessTokenRepository, "logout_uri", loggerFactory)
        {
        }
    }
}
