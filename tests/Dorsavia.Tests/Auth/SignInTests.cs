/*
 * Runs full sign-in flows against the shared DorsaviaServerFixture: tokens are stored encrypted on
 * disk, reused, refreshed and removed on sign-out; the in-memory store keeps its token until
 * sign-out; and a provider error in the callback fails the sign-in.
 */
using System.Net;
using System.Security.Authentication;
using System.Web;
using Dorsavia.Core.Auth;
using Dorsavia.Core.Auth.Pkce;
using Dorsavia.Core.Builder;
using Dorsavia.Core.Config;
using Dorsavia.Core.DataProtection;
using Dorsavia.Core.Jwt;
using Dorsavia.Core.System.IO;
using Dorsavia.Core.System.Runtime.InteropServices;
using Dorsavia.Tests.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace Dorsavia.Tests.Auth;

public class SignInTests(DorsaviaServerFixture server) : IClassFixture<DorsaviaServerFixture>
{
    /// <summary>
    /// Points every identity provider endpoint and the licensing API at the same base URL, so one
    /// server answers sign-in, token and licence calls; TokenPath is the root under which the file
    /// store writes App/authn/access_token.json.
    /// </summary>
    internal static Dictionary<string, string?> Settings(string baseUrl, string tokenPath) => new()
    {
        ["IdpOAuthAuthorizationUrl"] = $"{baseUrl}/oauth2/authorize",
        ["IdpOAuthTokenUrl"] = $"{baseUrl}/oauth2/token",
        ["IdpJwksUri"] = $"{baseUrl}/.well-known/jwks.json",
        ["IdpEndSessionEndpoint"] = $"{baseUrl}/oauth2/logout",
        ["IdpIssuer"] = baseUrl,
        ["IdpOAuthClientId"] = "tests",
        ["AuthRedirectPath"] = "/login/",
        ["LogoutRedirectPath"] = "/logout/",
        ["LicensingApiUrl"] = baseUrl,
        ["TokenPath"] = tokenPath,
    };

    private static DorsaviaConfig Config(string baseUrl, string tokenPath) => new DorsaviaConfigurationBuilder().AddInMemoryCollection(Settings(baseUrl, tokenPath)).Build();

    private static IHttpClientFactory HttpClientFactory() => new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();

    [Fact]
    public async Task SignInStoresEncryptedTokenReusesRefreshesAndSignsOut()
    {
        // A fresh temporary root means no token file from an earlier run can be picked up.
        var root = Directory.CreateTempSubdirectory().FullName;
        var config = Config(server.BaseUrl, root);
        var authentication = new AuthenticationBuilder().WithFileSystemTokenStore("App", useEncryption: true);
        var login = authentication.Build(config, HttpClientFactory())!;

        var token = await login.LoginAsync();

        Assert.False(string.IsNullOrEmpty(token.User?.GivenName));
        var file = Path.Combine(root, "App", "authn", "access_token.json");
        // The stored file must not hold the id_token in plain text, yet a DataProtectionFacade
        // built from the same config must decrypt it back out.
        Assert.DoesNotContain(token.IdToken, File.ReadAllText(file));
        using var protector = new DataProtectionFacade(new DefaultRuntimeInformation(), new FileSystem(), config, null);
        Assert.Contains(token.IdToken, protector.Unprotect(File.ReadAllText(file)));

        // A second builder with the same store name and config reads the file the first one wrote
        // and returns the same id_token.
        var again = await new AuthenticationBuilder().WithFileSystemTokenStore("App", true).Build(config, HttpClientFactory())!.LoginAsync();
        Assert.Equal(token.IdToken, again.IdToken);

        // The entitlement endpoint answers 200 only for a valid Authorization: IdToken header, so
        // OK shows the handler attached the id_token from the builder's provider.
        using var authorized = new HttpClient(new IdTokenAuthorizationHttpMessageHandler(authentication.IdTokenProvider!) { InnerHandler = new HttpClientHandler() });
        Assert.Equal(HttpStatusCode.OK, (await authorized.GetAsync($"{server.BaseUrl}/api/entitlement/v1/users/me/licenses")).StatusCode);

        // Storing the same tokens with an expiry one minute in the past makes the next LoginAsync
        // refresh; the server then issues a new random access token while the user's claims stay
        // the same.
        await login.AccessTokenRepository.SetNewTokenAsync(new TokenResponse(token.AccessToken, token.IdToken, token.Scope, token.RefreshToken, DateTimeOffset.UtcNow.AddMinutes(-1)));
        var refreshed = await login.LoginAsync();
        Assert.NotEqual(token.AccessToken, refreshed.AccessToken);
        Assert.Equal(token.User!.GivenName, refreshed.User?.GivenName);

        await login.LogoutAsync();
        Assert.False(File.Exists(file));
    }

    [Fact]
    public async Task InMemoryStoreKeepsTheTokenUntilSignOut()
    {
        // With no token store configured the builder keeps tokens in memory, so the second
        // LoginAsync must return the same id_token from that store.
        var login = new AuthenticationBuilder().Build(Config(server.BaseUrl, Directory.CreateTempSubdirectory().FullName), HttpClientFactory())!;

        var token = await login.LoginAsync();

        Assert.Equal(token.IdToken, (await login.LoginAsync()).IdToken);
        Assert.NotNull(login.AccessTokenRepository.IdTokenSubject);
        await login.LogoutAsync();
        // After sign-out both the subject and the expiry of the id_token are cleared.
        Assert.Null(login.AccessTokenRepository.IdTokenSubject);
        Assert.Null(login.AccessTokenRepository.IdTokenExpiry);
    }

    /// <summary>
    /// Instead of showing a page, it calls the redirect_uri itself with access_denied and the
    /// original state, the way a provider answers a refusal; the call is not awaited, so OpenUrl
    /// returns at once.
    /// </summary>
    private class RefusingBrowser : Dorsavia.Core.Auth.IBrowser
    {
        public void OpenUrl(Uri url)
        {
            var query = HttpUtility.ParseQueryString(url.Query);
            _ = new HttpClient().GetAsync($"{query["redirect_uri"]}?error=access_denied&error_description=User+refused&state={query["state"]}");
        }
    }

    [Fact]
    public async Task ProviderErrorInTheCallbackFailsTheSignIn()
    {
        var config = Config(server.BaseUrl, Directory.CreateTempSubdirectory().FullName);
        var factory = HttpClientFactory();
        // PkceClient is built directly here rather than through AuthenticationBuilder, so its
        // JwksService is created by hand from the same config and client factory.
        var jwks = new JwksService(factory, config.OidcHttpClientName, config.HttpTimeoutSecondsTimeSpan, config.IdpJwksUri!, new JwksStore());

        var error = await Assert.ThrowsAsync<AuthenticationException>(() => new PkceClient(config, factory, config.OidcHttpClientName, jwks, new RefusingBrowser(), null).LoginAsync());

        // The query's "User+refused" decodes to "User refused", and the message joins the error
        // code and its description with a space.
        Assert.Contains("access_denied User refused", error.Message);
    }
}
