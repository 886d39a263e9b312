/*
 * Runs the license consumption and available-licenses clients against the local service started
 * once by DorsaviaServerFixture for the whole class. Each test builds its client from in-memory
 * settings that point at that service and at a fresh temporary folder, so stored tokens do not
 * carry between tests. The cases cover a refused checkout and per-lease release answers after
 * sign-in, and calls made without sign-in failing as unauthorized. They also check that no login
 * is returned without sign-in endpoints and record the exact request paths and queries each
 * available-licenses client sends.
 */
using Dorsavia.Core.Auth;
using Dorsavia.Core.Config;
using Dorsavia.Enterprise.Api.Entitlements;
using Dorsavia.Enterprise.Api.Exceptions;
using Dorsavia.Enterprise.Api.LicenseConsumption;
using Dorsavia.Enterprise.Builder;
using Dorsavia.Tests.Auth;
using Dorsavia.Tests.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace Dorsavia.Tests.Enterprise;

public class LicensingTests(DorsaviaServerFixture server) : IClassFixture<DorsaviaServerFixture>
{
    private const string Item = "MaritimeLimitsBoundaries";

    /// <summary>
    /// Without explicit settings it uses SignInTests.Settings with a new temporary folder per call.
    /// A passed dictionary replaces those settings entirely rather than adding to them.
    /// </summary>
    private LicenseConsumptionClientPkceBuilder Builder(Dictionary<string, string?>? settings = null) =>
        new LicenseConsumptionClientPkceBuilder(builder => builder.AddInMemoryCollection(settings ?? SignInTests.Settings(server.BaseUrl, Directory.CreateTempSubdirectory().FullName)), auth => auth)
            .AddHardwareIdGenerator();

    [Fact]
    public async Task CheckoutIsRefusedWithTheServiceMessageAndReleaseAnswersPerLease()
    {
        var (client, login) = await Builder().BuildAsync();
        await login!.LoginAsync();

        // The one requested item comes back as a single ErrorResponse result, not as an exception,
        // and its message names the item.
        var refused = Assert.IsType<ErrorResponse>(Assert.Single(await client.CheckoutLicensesAsync([new LicenseConsumptionArguments { LicensedItemName = Item }], new LicenseConsumptionOptions { Consume = true })));
        Assert.Contains(Item, refused.ErrorMessage);
        Assert.False(string.IsNullOrEmpty(refused.ErrorKey));

        var lease = Guid.NewGuid();
        // Releasing a lease the service never issued gives one ErrorResponse whose FailedItem is
        // that lease in Guid.ToString form.
        var notReleased = Assert.IsType<ErrorResponse>(Assert.Single(await client.ReleaseLicencesAsync([lease])));
        Assert.Equal(lease.ToString(), notReleased.FailedItem);
    }

    [Fact]
    public async Task CallsWithoutSignInAreUnauthorizedAndNoEndpointsMeanNoLogin()
    {
        var builder = Builder();
        var (client, _) = await builder.BuildAsync();

        await Assert.ThrowsAsync<UnauthorizedException>(() => client.CheckoutLicensesAsync([new LicenseConsumptionArguments { LicensedItemName = Item }], new LicenseConsumptionOptions()));
        await Assert.ThrowsAsync<UnauthorizedException>(() => builder.AvailableLicensesClientFactory!.CreateCurrentUserAvailableLicensesClient().GetAvailableLicensesAsync());
        // With only LicensingApiUrl set, the builder has no sign-in endpoints and returns a null
        // login.
        var (_, login) = await Builder(new() { ["LicensingApiUrl"] = server.BaseUrl }).BuildAsync();
        Assert.Null(login);
    }

    /// <summary>
    /// Inner handler in the named client's pipeline that records each request's path and query, in
    /// send order, before passing the request on.
    /// </summary>
    private class Recorder : DelegatingHandler
    {
        public List<string> Requests { get; } = [];

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request.RequestUri!.PathAndQuery);
            return base.SendAsync(request, cancellationToken);
        }
    }

    [Fact]
    public async Task EachAvailableLicensesClientAsksTheServiceAsSent()
    {
        var builder = Builder();
        var (_, login) = await builder.BuildAsync();
        var token = await login!.LoginAsync();
        var config = SignInTests.Settings(server.BaseUrl, "");
        var recorder = new Recorder();
        var services = new ServiceCollection();
        // The token handler is added first, so it is outermost and sets authorization before the
        // recorder sees the request.
        services.AddHttpClient("Dorsavia.Licensing").AddHttpMessageHandler(() => new IdTokenAuthorizationHttpMessageHandler(new StoredIdToken(token.IdToken))).AddHttpMessageHandler(() => recorder);
        var factory = new AvailableLicensesClientFactory(new DorsaviaConfigurationBuilder().AddInMemoryCollection(config).Build(), services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>());
        var owner = Guid.NewGuid();

        Assert.Empty(await factory.CreateCurrentUserAvailableLicensesClient().GetAvailableLicensesAsync(Item));
        Assert.Empty(await factory.CreateCurrentClientAvailableLicensesClient().GetAvailableLicensesAsync(owner, true, false, false));
        Assert.Empty(await factory.CreateUserAvailableLicensesClient().GetAvailableLicensesAsync(token.User!.Subject));
        Assert.Empty(await factory.CreateClientAvailableLicensesClient().GetAvailableLicensesAsync("tests"));
        // An unknown user gets a 404, surfaced as NotFoundException. Only the first four requests
        // are checked below.
        await Assert.ThrowsAsync<NotFoundException>(() => factory.CreateUserAvailableLicensesClient().GetAvailableLicensesAsync("nobody"));

        // The item-only overload sends includeEffectiveModel False, includeAggregatedLicensedItems
        // True and onlyValidLicenses True. The three booleans of the client call (true, false,
        // false) map in order onto the same parameters.
        Assert.Equal($"/api/entitlement/v1/users/me/licenses?licensedItemName={Item}&includeEffectiveModel=False&includeAggregatedLicensedItems=True&onlyValidLicenses=True", recorder.Requests[0]);
        Assert.Equal($"/api/entitlement/v1/clients/this/licenses?ownerOrganizationId={owner}&includeEffectiveModel=True&includeAggregatedLicensedItems=False&onlyValidLicenses=False", recorder.Requests[1]);
        Assert.StartsWith($"/api/entitlement/v1/users/{token.User.Subject}/licenses?", recorder.Requests[2]);
        Assert.StartsWith("/api/entitlement/v1/clients/tests/licenses?", recorder.Requests[3]);
    }

    private class StoredIdToken(string idToken) : Core.Auth.TokenStore.IIdTokenProvider
    {
        public Task<string> GetIdTokenAsync() => Task.FromResult(idToken);
    }
}
