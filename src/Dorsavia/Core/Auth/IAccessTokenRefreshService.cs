using System.Threading.Tasks;

namespace Dorsavia.Core.Auth {

    /// <summary>
    /// Refreshes access tokens.
    /// </summary>
    public interface IAccessTokenRefreshService {
        /// <summary>
        /// Refreshes the given token.
        /// </summary>
        Task<TokenResponse> RefreshAsync(TokenResponse currentToken);
    }
}
