using System;
using System.Net.Http;
using System.Threading.Tasks;
using Dorsavia.Core.Validation;
using Dorsavia.Core.Auth.TokenStore;

namespace Dorsavia.Core.Auth
{
    /// <summary>
    /// HTTP message handler, that adds a <c>Authorization: IdToken {id_token}</c> header to the HTTP request.
    /// </summary>
    public class IdTokenAuthorizationHttpMessageHandler : AuthorizedHttpMessageHandler
    {
        /// <summary>
        /// Scheme sent in the Authorization header, giving "IdToken {id_token}".
        /// </summary>
        private const string AuthorizationScheme = "IdToken";

        private readonly IIdTokenProvider _tokenProvider;

        /// <summary>
        /// Creates an instance of <see cref="IdTokenAuthorizationHttpMessageHandler"/>.
        /// </summary>
        /// <param name="idTokenProvider">Provider for the id_token.</param>
        public IdTokenAuthorizationHttpMessageHandler(IIdTokenProvider idTokenProvider) : base(AuthorizationScheme)
        {
            _tokenProvider = ThrowHelper.ThrowIfNull(idTokenProvider, nameof(idTokenProvider));
        }


        /// <inheritdoc />
        protected internal override async Task<string> GetAuthorizationValueAsync()
        {
            // The token is fetched on every request, so a refreshed token is picked up without
            // rebuilding the handler.
            return await _tokenProvider.GetIdTokenAsync().ConfigureAwait(false);
        }
    }
}
