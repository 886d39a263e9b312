using Duende.IdentityModel.OidcClient.Browser;
using System;
using System.Diagnostics;
using System.Linq;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Auth
{
    /// <summary>
    /// Opens URLs in the system default browser.
    /// </summary>
    public class SystemDefaultBrowser : IBrowser
    {
        /// <summary>OS meta-characters that must not appear in URLs (CWE-78).</summary>
        private static readonly char[] OsMetaCharacters = new[]
        {
            '|', ';', '>', '<', '\\', '^', '$', '!', '"', '`', '\'', '(', ')', '[', ']', '{', '}', '#', '~', '*', '~'
        };

        /// <inheritdoc />
        public void OpenUrl(Uri url)
        {
            // Validation runs before Process.Start because shell execution passes the string to
            // the OS handler.
            ThrowHelper.ThrowIfNull(url, nameof(url));
            Validate(url);
            // The returned process may be null when an existing browser handles the URL; the using
            // block accepts null.
            using (Process.Start(new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = url.AbsoluteUri
            })) { };
        }

        /// <summary>
        /// Validates the URL before passing it to the OS shell (CWE-78, CWE-20).
        /// </summary>
        /// <param name="url">URL to validate.</param>
        /// <exception cref="ArgumentException">If the URL is invalid or contains OS meta-characters.</exception>
        internal static void Validate(Uri url)
        {
            // Relative URIs have no scheme, so they are rejected before the scheme check.
            if (!url.IsAbsoluteUri)
            {
                throw new ArgumentException("URL must be an absolute URL.", nameof(url));
            }
            // Only http and https are allowed, so other schemes cannot start arbitrary handlers.
            if (!string.Equals(url.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(url.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("URL must use HTTP or HTTPS scheme.", nameof(url));
            }
            // Checked on the escaped AbsoluteUri, so characters that Uri percent-encodes do not
            // trigger; any fragment with '#' is rejected.
            var found = url.AbsoluteUri.Where(c => OsMetaCharacters.Contains(c)).ToArray();
            if (found.Length > 0)
            {
                var description = string.Join(", ", found.Distinct().Select(c => $"'{c}'"));
                throw new ArgumentException(
                    $"URL contains OS meta-characters that could be used for command injection: {description}", nameof(url));
            }
        }
    }
}
