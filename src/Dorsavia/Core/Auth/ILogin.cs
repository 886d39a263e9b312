/*
 * Internal login contract; both overloads yield a TokenResponse, the second also accepting
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dorsavia.Core.Auth {

    /// <summary>
    /// Performs a login.
    /// </summary>
    internal interface ILogin {
        Task<TokenResponse> LoginAsync();
        Task<TokenResponse> LoginAsync(CancellationToken cancellationToken);
    }
}
