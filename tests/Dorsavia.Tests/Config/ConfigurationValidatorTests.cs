/*
 * Runs two configuration validators against one complete configuration, with each case changing
 * one field of its own copy. The PKCE client validator accepts a redirect given as a relative
 * path. It refuses an absolute URL in the path field, a relative URI in the URI field, and a
 * configuration with no redirect at all. The logout validator needs an end-session endpoint, names
 * that field in its error, and refuses a relative logout redirect URI.
 */
using Dorsavia.Core.Auth.Pkce;
using Dorsavia.Core.Config;

namespace Dorsavia.Tests.Config;

public class ConfigurationValidatorTests
{
    /// <summary>
    /// Builds a new instance on each call, so a case can null or replace fields without affecting
    /// the others. Every field both validators read is set, so the unchanged result passes both.
    /// </summary>
    private static DorsaviaConfig Valid() => new()
    {
        IdpOAuthClientId = "client",
        IdpOAuthTokenUrl = new Uri("https://idp.example.com/token"),
        IdpOAuthAuthorizationUrl = new Uri("https://idp.example.com/authorize"),
        IdpJwksUri = new Uri("https://idp.example.com/jwks"),
        IdpEndSessionEndpoint = new Uri("https://idp.example.com/logout"),
        AuthRedirectPath = "/login",
    };

    [Fact]
    public void PkceRedirectMustBeRelativePathOrAbsoluteUri()
    {
        new PkceClientConfigurationValidator().Validate(Valid());

        var absolutePath = Valid();
        absolutePath.AuthRedirectPath = "http://localhost/login";
        var relativeUri = Valid();
        relativeUri.AuthRedirectPath = null;
        relativeUri.AuthRedirectUri = new Uri("/login", UriKind.Relative);
        var none = Valid();
        none.AuthRedirectPath = null;

        foreach (var config in new[] { absolutePath, relativeUri, none })
            Assert.Throws<ArgumentException>(() => new PkceClientConfigurationValidator().Validate(config));
    }

    [Fact]
    public void LogoutNeedsEndSessionEndpointAndWellFormedRedirect()
    {
        new RelyingPartyInitiatedLogoutConfigurationValidator().Validate(Valid());

        var noEndpoint = Valid();
        noEndpoint.IdpEndSessionEndpoint = null;
        var relativeUri = Valid();
        relativeUri.LogoutRedirectUri = new Uri("/logout", UriKind.Relative);

        var error = Assert.Throws<ArgumentException>(() => new RelyingPartyInitiatedLogoutConfigurationValidator().Validate(noEndpoint));
        Assert.Contains("IdpEndSessionEndpoint", error.Message);
        Assert.Throws<ArgumentException>(() => new RelyingPartyInitiatedLogoutConfigurationValidator().Validate(relativeUri));
    }
}
