using System.Threading;
using System.Threading.Tasks;
using Dorsavia.Core.Auth.TokenStore;

namespace Dorsavia.Core.Auth {

    /// <summary>
    /// Login and logout service.
    /// </summary>
    public interface ILoginService {
        /// <summary>
        /// Login and logout each have an overload taking a CancellationToken to cancel a pending
        /// operation.
        /// </summary>
        Task<TokenResponse> LoginAsync();
        Task<TokenResponse> LoginAsync(CancellationToken cancellationToken);
        /// <summary>
        /// Repository holding the access token.
        /// </summary>
        IAccessTokenRepository AccessTokenRepository { get; }
        Task LogoutAsync();
        Task LogoutAsync(CancellationToken cancellationToken);
    }
}
