/*
 * Adapts the localhost callback listener to OidcClient's browser interface. InvokeAsync hands the
 * start URL to the base listener, and IsRequestSuccess turns the callback request into a
 * BrowserResult. The success result carries the raw query string, including its leading "?", which
 * OidcClient then parses for the authorization response.
 */
using System.Net;
using System.Text;
using Duende.IdentityModel.OidcClient.Browser;
using Microsoft.Extensions.Logging;

namespace Dorsavia.Core.Auth.Pkce;

internal class PkceLocalHostCallbackListener : LocalHostCallbackListener, Duende.IdentityModel.OidcClient.Browser.IBrowser
{
    private readonly ILogger<PkceLocalHostCallbackListener>? _logger;

    internal PkceLocalHostCallbackListener(int? port, IBrowser? browser, string? responseFile = null, float redirectTimeout = 30.0f, ILoggerFactory? loggerFactory = null)
        : base(port, browser, responseFile, redirectTimeout, loggerFactory)
    {
        _logger = loggerFactory?.CreateLogger<PkceLocalHostCallbackListener>();
    }

    public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
    {
        var startUrl = new Uri(options.StartUrl);
        return base.InvokeAsync(startUrl, cancellationToken);
    }

    /// <summary>
    /// UTF-8 HTML page that is sent to the browser window after the redirect.
    /// </summary>
    private protected override byte[] GetDefaultResponse() => Encoding.UTF8.GetBytes("<html><body>Login success!<br/>This window can be closed.</body></html>");

    private protected override BrowserResult IsRequestSuccess(HttpListenerRequest request)
    {
        string query = request.Url!.Query;
        // A callback without a query has no code to read, so it is reported as a user cancel, not
        // a success.
        if (string.IsNullOrWhiteSpace(query))
        {
            _logger?.LogInformation("Query string does not contain authorization code.");
            return new BrowserResult
            {
                Error = "Missing query string",
                ErrorDescription = "Query string does not contain authorization code.",
                ResultType = BrowserResultType.UserCancel
            };
        }
        _logger?.LogInformation("Login succeeded");
        return new BrowserResult
        {
            Response = query,
            ResultType = BrowserResultType.Success
        };
    }
}
