/*
 * Public logout contract with two asynchronous overloads, the second taking a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dorsavia.Core.Auth {

    /// <summary>
    /// Performs a logout.
    /// </summary>
    public interface ILogout {
        Task LogoutAsync();
        Task LogoutAsync(CancellationToken cancellationToken);
    }
}
