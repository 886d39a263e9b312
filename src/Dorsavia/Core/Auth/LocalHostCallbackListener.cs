using Duende.IdentityModel;
using Duende.IdentityModel.OidcClient.Browser;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dorsavia.Core.Auth
{
    /// <summary>
    /// Base class for a local host invoked URI listener.
    /// </summary>
    internal abstract class LocalHostCallbackListener : IDisposable
    {
        private readonly float _redirectTimeout;
        private readonly string _responseFile;
        private readonly IBrowser _browser;
        private readonly ILogger<LocalHostCallbackListener> _logger;

        internal int Port { get; }

        private bool _disposed;
        private HttpListener _listener;

        /// <summary>
        /// Initializes a new instance of <see cref="LocalHostCallbackListener"/>.
        /// </summary>
        /// <param name="port">The port on which the local host callback URI listens. If not given or 0, a random unused port is used.</param>
        /// <param name="browser">The browser to use for opening the URLs in the system default browser.</param>
        /// <param name="responseFile">Path to the response file, which is given a success response after a request has been received on the <paramref name="port"/>.</param>
        /// <param name="redirectTimeout">Time after which time out occurs if no response has been received.</param>
        /// <param name="loggerFactory">Optional logger factory.</param>
        private protected LocalHostCallbackListener(int? port, IBrowser browser, string responseFile = null, float redirectTimeout = 30, ILoggerFactory loggerFactory = null)
        {
            _logger = loggerFactory?.CreateLogger<LocalHostCallbackListener>();
            // Null, zero or negative ports all fall back to a free loopback port chosen at
            // construction.
            Port = !(port > 0) ? GetRandomUnusedPort() : port.Value;
            _redirectTimeout = redirectTimeout;
            _responseFile = responseFile;
            _browser = browser;
        }

        private static int GetRandomUnusedPort()
        {
            // Binding to port 0 lets the OS choose a free port; it is released at once, so another
            // process could take it before the HTTP listener starts.
            using (var listener = new global::System.Net.Sockets.TcpListener(IPAddress.Loopback, 0))
            {
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return port;
            }
        }

        internal async Task<BrowserResult> InvokeAsync(Uri uri, CancellationToken cancellationToken)
        {
            // The listener is created per call and kept in a field so that Dispose can close it.
            _listener = CreateListener(Port);

            // Listening starts before the browser opens, so a fast redirect cannot arrive before
            // the port accepts it.
            _listener.Start();
            _logger?.LogDebug("Listening on port: {Port}.", Port);

            // Open the request in the browser.
            _browser.OpenUrl(uri);

            return await WaitForResponseAsync(_listener, cancellationToken).ConfigureAwait(false);
        }

        private async Task<BrowserResult> WaitForResponseAsync(HttpListener httpListener, CancellationToken? cancellationToken)
        {
            // A timeout of 30 gives 30 seconds; zero or negative gives an infinite wait that only
            // cancellation can end.
            var timeout = ResolveTimeout();
            var waitForResponseTask = httpListener.GetContextAsync();
            var timeoutTask = cancellationToken == null 
                ? Task.Delay(timeout) 
                : Task.Delay(timeout, cancellationToken.Value);

            // Whichever finishes first wins; a late request after a timeout is never served, and
            // the listener is closed on dispose.
            if (await Task.WhenAny(waitForResponseTask, timeoutTask).ConfigureAwait(false) == waitForResponseTask)
            {
                var context = await waitForResponseTask.ConfigureAwait(false);
                SendSuccessResponse(context);
                _logger?.LogDebug("Callback request received on port: {Port}", Port);
                return IsRequestSuccess(context.Request);
            }

            _logger?.LogInformation("Callback request not received on port: {Port}", Port);

            // Cancellation ends the delay task early, so a cancelled token is told apart from a
            // real timeout here.
            if (cancellationToken != null && cancellationToken.Value.IsCancellationRequested)
            {
                try
                {
                    _logger?.LogInformation("Waiting for timeout task");
                    // Awaiting the cancelled delay observes its OperationCanceledException so it
                    // is not left unobserved.
                    await timeoutTask.ConfigureAwait(false);
                } 
                catch (OperationCanceledException)
                {
                    _logger?.LogInformation("Login/Logout cancelled on port: {Port}", Port);
                }

                return new BrowserResult { ResultType = BrowserResultType.UserCancel, Error = "User cancel" };
            }

            _logger?.LogInformation("Login/Logout timed out");
            return new BrowserResult { ResultType = BrowserResultType.Timeout, Error = "Timeout" };
        }

        private TimeSpan ResolveTimeout()
        {
            // The small threshold treats values at or near zero as "no timeout" without an exact
            // float comparison.
            if (_redirectTimeout > 0.0001f)
            {
                return TimeSpan.FromSeconds(_redirectTimeout);
            }
            else
            {
                return Timeout.InfiniteTimeSpan;
            }
        }

        private void SendSuccessResponse(HttpListenerContext context)
        {
            var response = GetResponse();
            using (var httpResponse = context.Response)
            {
                // Content length is set before writing because HttpListener needs it fixed before
                // the body is sent.
                httpResponse.ContentLength64 = response.Length;
                httpResponse.ContentEncoding = Encoding.UTF8;
                var output = httpResponse.OutputStream;

                if (output.CanWrite)
                {
                    output.Write(response, 0, response.Length);
                    output.Close();
                }
            }
        }

        private byte[] GetResponse()
        {
            // A missing or null file path falls back to the subclass default page.
            if (File.Exists(_responseFile))
            {
                return File.ReadAllBytes(_responseFile);
            }
            return GetDefaultResponse();
        }

        private static HttpListener CreateListener(int port)
        {
            var httpListener = new HttpListener();
            // The prefix binds only the host name localhost on the chosen port, matching the
            // redirect URI built from that port.
            string host = $"http://localhost:{port}/";
            httpListener.Prefixes.Add(host);
            return httpListener;
        }

        /// <summary>
        /// Gets the default response, written to response output stream in case the <see cref="LocalHostCallbackListener"/> was not configured with a file to use as response.
        /// </summary>
        /// <returns>The default response.</returns>
        private protected abstract byte[] GetDefaultResponse();

        /// <summary>
        /// Evaluates if a given <see cref="HttpListenerRequest"/> is a successful request.
        /// </summary>
        /// <param name="request">The <see cref="HttpListenerRequest"/> to evaluate.</param>
        /// <returns>A <see cref="BrowserResult"/>. A success result indicates a success.</returns>
        private protected abstract BrowserResult IsRequestSuccess(HttpListenerRequest request);

        /// <summary>
        /// Dispose the HTTP listener.
        /// </summary>
        /// <param name="disposing">Is dispose in this method is called from <see cref="Dispose"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Close stops accepting requests before the listener is disposed; a listener
                    // never started is null and skipped.
                    _listener?.Close();
                    ((IDisposable)_listener)?.Dispose();
                }
                _disposed = true;
            }
        }

        /// <summary>Disposes the instance.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
