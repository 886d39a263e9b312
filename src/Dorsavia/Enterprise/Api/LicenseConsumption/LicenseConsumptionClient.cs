using System.Text.Json;
using Refit;

namespace Dorsavia.Enterprise.Api.LicenseConsumption
{
    /// <summary>
    /// Checks licences out of the licensing service and releases them.
    /// </summary>
    public interface ILicenseConsumptionClient
    {
        /// <summary>
        /// Checks out the given items; answers one <see cref="ConsumeResponse"/> or
        /// <see cref="ErrorResponse"/> per item.
        /// </summary>
        Task<IEnumerable<object>> CheckoutLicensesAsync(IEnumerable<LicenseConsumptionArguments> items, LicenseConsumptionOptions options);

        /// <summary>
        /// Releases the given leases; answers one result per lease, an <see cref="ErrorResponse"/>
        /// for each lease not released.
        /// </summary>
        Task<IEnumerable<object>> ReleaseLicencesAsync(IEnumerable<Guid> leaseIds);
    }

    /// <summary>
    /// The consumption endpoints of the licensing service, under <c>/api/licensing/v1</c>.
    /// </summary>
    internal interface ILicenseConsumptionApi
    {
        [Post("/checkout")]
        Task<JsonElement[]> CheckoutAsync(string? hardwareId, bool consume, [Body] IEnumerable<LicenseConsumptionArguments> items);

        [Post("/release")]
        Task<JsonElement[]> ReleaseAsync(string? hardwareId, [Body] IEnumerable<Guid> leaseIds);
    }

    internal class LicenseConsumptionClient : ILicenseConsumptionClient
    {
        internal static readonly JsonSerializerOptions JsonSerializerOptions = new(JsonSerializerDefaults.Web);

        private readonly ILicenseConsumptionApi _api;
        private readonly string? _hardwareId;

        internal LicenseConsumptionClient(ILicenseConsumptionApi api, string? hardwareId)
        {
            _api = Core.Validation.ThrowHelper.ThrowIfNull(api);
            _hardwareId = hardwareId;
        }

        public async Task<IEnumerable<object>> CheckoutLicensesAsync(IEnumerable<LicenseConsumptionArguments> items, LicenseConsumptionOptions options)
            => ToResults(await _api.CheckoutAsync(_hardwareId, options.Consume, items.ToList()).ConfigureAwait(false));

        public async Task<IEnumerable<object>> ReleaseLicencesAsync(IEnumerable<Guid> leaseIds)
            => ToResults(await _api.ReleaseAsync(_hardwareId, leaseIds.ToList()).ConfigureAwait(false));

        /// <summary>
        /// An entry that carries a lease id is a grant; any other is an error.
        /// </summary>
        private static IEnumerable<object> ToResults(JsonElement[] entries) => entries
            .Select(entry => entry.TryGetProperty("leaseId", out _)
                ? (object)entry.Deserialize<ConsumeResponse>(JsonSerializerOptions)!
                : entry.Deserialize<ErrorResponse>(JsonSerializerOptions)!)
            .ToList();
    }
}
