/*
 * Exercises every way DorsaviaConfigurationBuilder gathers settings: a JSON file, in-memory pairs,
 * prefixed environment variables, a configuration section, an app.config section and OIDC
 * discovery. It also checks that dependency injection serves one config object behind all its
 * interfaces.
 */
using System.Collections;
using System.Net;
using Dorsavia.Core.Config;
using Dorsavia.Core.Config.EnvironmentVariables;
using Dorsavia.Core.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Dorsavia.Tests.Config;

public class ConfigurationSourceTests
{
    private const string Licensing = "https://licensing.example.com/";

    /// <summary>
    /// Appends LicensingApiUrl to every set of pairs so each built config has its required
    /// licensing URL; a pair that already names LicensingApiUrl would make ToDictionary throw on
    /// the duplicate key.
    /// </summary>
    private static Dictionary<string, string?> Settings(params (string, string?)[] pairs) =>
        pairs.Append(("LicensingApiUrl", Licensing)).ToDictionary(p => p.Item1, p => p.Item2);

    [Fact]
    public void JsonFileIsReadAndLaterSourcesOverride()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        File.WriteAllText(path, """{ "LicensingApiUrl": "https://json.example.com/", "IdpOAuthClientId": "from-json", "HttpTimeoutSeconds": 7, "AuthRedirectUri": "http://localhost:4711/cb" }""");

        // The in-memory collection is added after the JSON file, so its IdpOAuthClientId
        // "from-memory" overrides "from-json", while keys it lacks still come from the file.
        var config = new DorsaviaConfigurationBuilder()
            .AddJsonFile(path)
            .AddInMemoryCollection(Settings(("IdpOAuthClientId", "from-memory")))
            .Build();

        Assert.Equal("from-memory", config.IdpOAuthClientId);
        Assert.Equal(TimeSpan.FromSeconds(7), config.HttpTimeoutSecondsTimeSpan);
        Assert.Equal(4711, config.EffectiveRedirectPort);
        Assert.Equal("/cb", config.EffectiveRedirectPath);
        // A missing JSON file fails when it is added, before Build is called.
        Assert.Throws<FileNotFoundException>(() => new DorsaviaConfigurationBuilder().AddJsonFile(path + ".missing"));
    }

    private class Variables(IDictionary values) : IEnvironmentVariableReader
    {
        public IDictionary GetEnvironmentVariables() => values;
    }

    [Fact]
    public void PrefixedEnvironmentVariablesAreMatchedCaseInsensitively()
    {
        // "dorsavia_" and "DORSAVIA_" both match the prefix "Dorsavia_" case-insensitively, so
        // LicensingApiUrl and TokenPath are read; the "OTHER_" variable is ignored, and TokenPath
        // ends as "/tokens", not "/other".
        var reader = new Variables(new Hashtable { ["dorsavia_LicensingApiUrl"] = Licensing, ["DORSAVIA_TokenPath"] = "/tokens", ["OTHER_TokenPath"] = "/other" });

        var config = new DorsaviaConfigurationBuilder().AddEnvironmentVariables(reader, "Dorsavia_").Build();

        Assert.Equal("/tokens", config.TokenPath);
        // A prefix made only of whitespace is rejected with ArgumentException.
        Assert.Throws<ArgumentException>(() => new DorsaviaConfigurationBuilder().AddEnvironmentVariables(" "));
    }

    [Fact]
    public void ConfigurationSectionIsReadByNameOrDefault()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Dorsavia:LicensingApiUrl"] = Licensing,
            ["Other:LicensingApiUrl"] = "https://other.example.com/",
        }).Build();

        // With no name given, the builder reads the "Dorsavia" section; naming "Other" reads that
        // section instead, and an empty name throws.
        Assert.Equal(new Uri(Licensing), new DorsaviaConfigurationBuilder().AddConfigurationSection(configuration).Build().LicensingApiUrl);
        Assert.Equal(new Uri("https://other.example.com/"), new DorsaviaConfigurationBuilder().AddConfigurationSection(configuration, "Other").Build().LicensingApiUrl);
        Assert.Throws<ArgumentException>(() => new DorsaviaConfigurationBuilder().AddConfigurationSection(configuration, ""));
    }

    [Fact]
    public void AppConfigSectionIsRead()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
        File.WriteAllText(path, $"""
            <configuration>
              <configSections><section name="dorsavia" type="System.Configuration.NameValueSectionHandler" /></configSections>
              <dorsavia><add key="LicensingApiUrl" value="{Licensing}" /><add key="IdpOAuthClientId" value="from-app-config" /></dorsavia>
            </configuration>
            """);
        // Sets the app domain's APP_CONFIG_FILE to the temporary file, where
        // AddConfigurationManager finds the dorsavia section as NameValueSectionHandler key/value
        // pairs.
        AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", path);

        var config = new DorsaviaConfigurationBuilder().AddConfigurationManager("dorsavia").Build();

        Assert.Equal("from-app-config", config.IdpOAuthClientId);
    }

    [Fact]
    public async Task DiscoveryFillsMissingEndpointsAndLicensingUrlIsRequired()
    {
        // A one-shot HttpListener on a free loopback port answers the first request with a
        // discovery document; awaiting serve after BuildAsync confirms that request was made and
        // answered.
        var port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Start();
        var serve = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var body = """{ "token_endpoint": "https://idp.example.com/token", "jwks_uri": "https://idp.example.com/jwks", "end_session_endpoint": "https://idp.example.com/logout" }"""u8.ToArray();
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });
        var services = new ServiceCollection().AddHttpClient().BuildServiceProvider();
        // The token endpoint is missing from the settings, but IdpJwksUri is set explicitly.
        var builder = new DorsaviaConfigurationBuilder(services.GetRequiredService<IHttpClientFactory>())
            .AddInMemoryCollection(Settings(("IdpOpenIdConfigurationUrl", $"http://localhost:{port}/.well-known/openid-configuration"), ("IdpJwksUri", "https://configured.example.com/jwks")));

        var config = await builder.AddOidcDiscoveryLoader().BuildAsync();
        await serve;

        // Discovery fills in the missing token endpoint but leaves the configured JWKS URI in
        // place of the discovered one.
        Assert.Equal(new Uri("https://idp.example.com/token"), config.IdpOAuthTokenUrl);
        Assert.Equal(new Uri("https://configured.example.com/jwks"), config.IdpJwksUri);
        // The builder's Config is the same object that BuildAsync returned.
        Assert.Same(config, builder.Config);
        var noLicensing = new DorsaviaConfigurationBuilder(services.GetRequiredService<IHttpClientFactory>()).AddInMemoryCollection(new Dictionary<string, string?>());
        // With neither a licensing URL nor a discovery URL, BuildAsync throws
        // InvalidOperationException even with the discovery loader added.
        await Assert.ThrowsAsync<InvalidOperationException>(() => noLicensing.AddOidcDiscoveryLoader().BuildAsync());
    }

    [Fact]
    public void DependencyInjectionResolvesOneConfigBehindAllInterfaces()
    {
        var provider = new ServiceCollection()
            .AddDorsaviaConfigurationBuilder()
            .AddDorsaviaConfig(builder => builder.AddInMemoryCollection(Settings()))
            .BuildServiceProvider();

        var config = provider.GetRequiredService<DorsaviaConfig>();
        // DorsaviaConfig, IConfig, IOidcConfig and ILicensingApiConfig all resolve to one
        // instance, so any consumer sees the same settings.
        Assert.Same(config, provider.GetRequiredService<IConfig>());
        Assert.Same(config, provider.GetRequiredService<IOidcConfig>());
        Assert.Same(config, provider.GetRequiredService<ILicensingApiConfig>());
    }

    /// <summary>
    /// Binding to port 0 lets the system choose an unused loopback port; the socket is disposed on
    /// return, which frees that port for the HttpListener.
    /// </summary>
    internal static int FreePort()
    {
        using var socket = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        return ((IPEndPoint)socket.LocalEndpoint).Port;
    }
}
