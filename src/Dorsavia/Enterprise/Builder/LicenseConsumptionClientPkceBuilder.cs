using Microsoft.Extensions.DependencyInjection;
using Dorsavia.Core.Auth;
using Dorsavia.Core.Builder;
using Dorsavia.Core.Config;
using Dorsavia.Core.Refit;
using Dorsavia.Enterprise.Api.Entitlements;
using Dorsavia.Enterprise.Api.Exceptions;
using Dorsavia.Enterprise.Api.LicenseConsumption;

namespace Dorsavia.Enterprise.Builder
{
    /// <summary>
    /// Builds a licence consumption client whose requests are authorised by the id token of a
    /// user signed in with PKCE, and the login service that signs the user in.
    /// </summary>
    public class LicenseConsumptionClientPkceBuilder
    {
        private readonly Func<DorsaviaConfigurationBuilder, DorsaviaConfigurationBuilder> _configureSettings;
        private readonly Func<AuthenticationBuilder, AuthenticationBuilder> _configureAuthentication;
        private string? _tokenStoreAppName;
        private bool _useEncryption;
        private bool _sendHardwareId;

        /// <param name="configureSettings">Adds the sources of the settings.</param>
        /// <param name="configureAuthentication">Configures sign-in.</param>
        public LicenseConsumptionClientPkceBuilder(
            Func<DorsaviaConfigurationBuilder, DorsaviaConfigurationBuilder> configureSettings,
            Func<AuthenticationBuilder, AuthenticationBuilder> configureAuthentication)
        {
            _configureSettings = Core.Validation.ThrowHelper.ThrowIfNull(configureSettings);
            _configureAuthentication = Core.Validation.ThrowHelper.ThrowIfNull(configureAuthentication);
        }

        /// <summary>
        /// Clients of the available-licences queries over the same settings and authorised HTTP
        /// clients as the consumption client; set by <see cref="BuildAsync"/>.
        /// </summary>
        public IAvailableLicensesClientFactory? AvailableLicensesClientFactory { get; private set; }

        /// <summary>
        /// Stores the signed-in user's token in a file; see
        /// <see cref="AuthenticationBuilder.WithFileSystemTokenStore"/>.
        /// </summary>
        public LicenseConsumptionClientPkceBuilder WithFileBasedTokenStore(string appName, bool useEncryption)
        {
            Core.Validation.ThrowHelper.ThrowIfNullOrWhitespace(appName);
            _tokenStoreAppName = appName;
            _useEncryption = useEncryption;
            return this;
        }

        /// <summary>
        /// Sends a stable id of this machine with each consumption request.
        /// </summary>
        public LicenseConsumptionClientPkceBuilder AddHardwareIdGenerator()
        {
            _sendHardwareId = true;
            return this;
        }

        /// <summary>
        /// Builds the client, and the login service; the login service is null when the settings
        /// hold no sign-in endpoints.
        /// </summary>
        /// <exception cref="InvalidOperationException">The settings have no LicensingApiUrl.</exception>
        public async Task<(ILicenseConsumptionClient client, ILoginService? login)> BuildAsync()
        {
            var config = await new AsyncDorsaviaConfigurationBuilder(_configureSettings(new DorsaviaConfigurationBuilder())).BuildAsync().ConfigureAwait(false);
            var authentication = _configureAuthentication(new AuthenticationBuilder());
            if (_tokenStoreAppName != null)
                authentication.WithFileSystemTokenStore(_tokenStoreAppName, _useEncryption);

            var services = new ServiceCollection();
            services.AddHttpClient(config.OidcHttpClientName, httpClient => authentication.ConfigureHttpClient(config, httpClient));
            var licensingHttpClient = services.AddHttpClient(config.LicenseCheckoutHttpClientName, httpClient => authentication.ConfigureHttpClient(config, httpClient));
            if (AuthenticationBuilder.CanSignIn(config))
                licensingHttpClient.AddHttpMessageHandler(() => new IdTokenAuthorizationHttpMessageHandler(authentication.IdTokenProvider!));
            var httpClientFactory = services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>();

            var login = authentication.Build(config, httpClientFactory);
            AvailableLicensesClientFactory = new AvailableLicensesClientFactory(config, httpClientFactory);
            var api = new ApiFactory<ILicenseConsumptionApi>(httpClientFactory).GetApi(
                config.LicenseCheckoutHttpClientName,
                new Uri(config.LicensingApiUrl!, "/api/licensing/v1"),
                config.HttpTimeoutSecondsTimeSpan,
                LicenseConsumptionClient.JsonSerializerOptions,
                ExceptionFactory.CreateAsync);
            return (new LicenseConsumptionClient(api, _sendHardwareId ? HardwareIdGenerator.Generate() : null), login);
        }
    }
}
