using System;

namespace Dorsavia.Core.Auth {

    /// <summary>
    /// Opens URLs in a browser.
    /// </summary>
    public interface IBrowser {
        /// <summary>
        /// Opens the given URL.
        /// </summary>
        void OpenUrl(Uri url);
    }
}
