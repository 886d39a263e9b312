/*
 * Checks two things: SystemDefaultBrowser.Validate accepts an https authorize address but rejects
 * a file URI and a path with a semicolon, and the PKCE localhost listener reports a timeout when
 * no redirect arrives.
 */
using Dorsavia.Core.Auth;
using Dorsavia.Core.Auth.Pkce;
using Duende.IdentityModel.OidcClient.Browser;

namespace Dorsavia.Tests.Auth;

public class BrowserTests
{
    /// <summary>
    /// Opens nothing, so no redirect ever reaches the listener and only the short redirectTimeout
    /// can end InvokeAsync.
    /// </summary>
    private class SilentBrowser : Dorsavia.Core.Auth.IBrowser
    {
        public void OpenUrl(Uri url) { }
    }

    [Fact]
    public void OnlyPlainHttpAddressesReachTheShell()
    {
        SystemDefaultBrowser.Validate(new Uri("https://idp.example.com/authorize?client_id=a&state=b"));

        Assert.Throws<ArgumentException>(() => SystemDefaultBrowser.Validate(new Uri("file:///etc/passwd")));
        Assert.Throws<ArgumentException>(() => SystemDefaultBrowser.Validate(new Uri("https://idp.example.com/a;rm")));
    }

    [Fact]
    public async Task NoCallbackInTimeIsATimeout()
    {
        using var listener = new PkceLocalHostCallbackListener(null, new SilentBrowser(), redirectTimeout: 0.2f);

        var result = await listener.InvokeAsync(new BrowserOptions("https://idp.example.com/authorize", "http://localhost/"));

        Assert.Equal(BrowserResultType.Timeout, result.ResultType);
    }
}
