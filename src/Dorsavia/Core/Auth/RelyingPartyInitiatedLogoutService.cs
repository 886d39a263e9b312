using Microsoft.Extensions.Logging;
using Dorsavia.Core.Auth.TokenStore;
using Dorsavia.Core.Config;

namespace Dorsavia.Core.Auth
{
    /// <summary>
    /// Relying Party initiated logout service.
    /// </summary>
    internal class RelyingPartyInitiatedLogoutService : LogoutWithCallbackUriService
    {
        /// <summary>
        /// Creates an instance of <see cref="RelyingPartyInitiatedLogoutService"/>.
        /// </summary>
        /// <param name="config">The configuration to use.</param>
        /// <param name="browser">The browser to use for invoking logout.</param>
        /// <param name="accessTokenRepository">Repository for access tokens.</param>
        /// <param name="loggerFactory">Optional logger factory.</param>
        public RelyingPartyInitiatedLogoutService(
            IOidcConfig config, 
            IBrowser browser, 
            IAccessTokenRepository accessTokenRepository, 
            ILoggerFactory loggerFactory = null) 
            : base(config, browser, accessTokenRepository, loggerFactory: loggerFactory)
        {
        }
    }
}
