/*
 * Starts the licensing service as a child dotnet process and stops it again. The constructor fixes
 * the port, probing a free one when given 0. InitializeAsync locates the built server DLL,
 * prepends the browser folder to PATH, and starts the process with its output collected into a
 * log. It then polls the OpenID discovery document until the service answers. DisposeAsync kills
 * the process tree, so a failed start leaves nothing running.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Dorsavia.Tests.Shared;

/// <summary>
/// Runs the stand-in Dorsavia Enterprise service (stubs/DorsaviaServer, built with the tests) on a
/// localhost port, and puts the stand-in browser (stubs/browser/xdg-open) first on PATH so that a
/// browser opened by the SDK follows the sign-in redirects back to its local listener.
/// </summary>
public sealed class DorsaviaServerFixture : IAsyncLifetime
{
    private readonly string[] _args;
    private readonly StringBuilder _log = new();
    private Process? _server;

    public DorsaviaServerFixture() : this(0) { }

    /// <param name="port">0 picks a free port.</param>
    /// <param name="args">More server arguments, e.g. "--TokenLifetimeSeconds=5".</param>
    internal DorsaviaServerFixture(int port, params string[] args)
    {
        var probe = new TcpListener(IPAddress.Loopback, port);
        // Binding to port 0 lets the operating system choose a free port, which is read and
        // released at once for the server to take.
        if (port == 0) { probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop(); }
        Port = port;
        _args = args;
    }

    public int Port { get; }
    public string BaseUrl => $"http://localhost:{Port}";

    public static string RepoRoot { get; } = FindRepoRoot();

    public async Task InitializeAsync()
    {
        var testDir = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
        // For a test directory ending bin/Debug/net8.0, the parent folder's name is Debug, so the
        // server DLL is taken from the same build configuration.
        var configuration = Path.GetFileName(Path.GetDirectoryName(testDir))!;
        var dll = Path.Combine(RepoRoot, "stubs", "DorsaviaServer", "bin", configuration, "net8.0", "DorsaviaServer.dll");
        if (!File.Exists(dll)) throw new FileNotFoundException("Build stubs/DorsaviaServer first", dll);

        var browser = Path.Combine(RepoRoot, "stubs", "browser");
        var path = Environment.GetEnvironmentVariable("PATH") ?? "";
        // Prepending only when the browser folder is not already first keeps PATH from growing
        // when several fixtures start in one process.
        if (!path.StartsWith(browser + Path.PathSeparator)) Environment.SetEnvironmentVariable("PATH", browser + Path.PathSeparator + path);

        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in new[] { dll, "--urls", BaseUrl }.Concat(_args)) start.ArgumentList.Add(a);
        _server = Process.Start(start)!;
        // Both output streams append to one buffer under a lock, because the handlers run on other
        // threads while the failure message reads it.
        DataReceivedEventHandler keep = (_, e) => { lock (_log) _log.AppendLine(e.Data); };
        _server.OutputDataReceived += keep;
        _server.ErrorDataReceived += keep;
        _server.BeginOutputReadLine();
        _server.BeginErrorReadLine();

        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
        // Polls every 200 ms for up to 30 seconds and stops early if the process exits. Connection
        // errors and the 2-second client timeout just mean try again.
        for (var until = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < until && !_server.HasExited; await Task.Delay(200))
        {
            try { if ((await http.GetAsync($"{BaseUrl}/.well-known/openid-configuration")).IsSuccessStatusCode) return; }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException) { }
        }
        await DisposeAsync();
        // The exception carries everything the server printed, to show why it never answered.
        lock (_log) throw new InvalidOperationException($"Dorsavia stand-in did not answer on {BaseUrl}:\n{_log}");
    }

    public Task DisposeAsync()
    {
        if (_server is { HasExited: false }) { _server.Kill(entireProcessTree: true); _server.WaitForExit(5000); }
        _server?.Dispose();
        _server = null;
        return Task.CompletedTask;
    }

    private static string FindRepoRoot()
    {
        // Walks up from the test output directory until a folder holding the solution file is
        // found.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "RenneMex.slnx"))) return dir.FullName;
        throw new DirectoryNotFoundException("RenneMex.slnx not found above " + AppContext.BaseDirectory);
    }
}
