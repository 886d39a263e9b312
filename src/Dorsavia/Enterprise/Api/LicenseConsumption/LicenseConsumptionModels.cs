namespace Dorsavia.Enterprise.Api.LicenseConsumption
{
    /// <summary>
    /// One licensed item to check out.
    /// </summary>
    public class LicenseConsumptionArguments
    {
        public string LicensedItemName { get; set; } = string.Empty;
    }

    /// <summary>
    /// Options of a checkout.
    /// </summary>
    public class LicenseConsumptionOptions
    {
        /// <summary>
        /// True to consume the licences, taking a lease of each.
        /// </summary>
        public bool Consume { get; set; }
    }

    /// <summary>
    /// A granted licence: the lease taken of the licensed item.
    /// </summary>
    public class ConsumeResponse
    {
        public string LicensedItemName { get; set; } = string.Empty;
        public Guid LeaseId { get; set; }
        public DateTimeOffset LicenseValidityEndTime { get; set; }
    }

    /// <summary>
    /// An error of the licensing service: a refused item or lease in a consumption answer, or the
    /// body of an error response.
    /// </summary>
    public class ErrorResponse
    {
        public string? FailedItem { get; set; }
        public string? ErrorMessage { get; set; }
        public string? ErrorKey { get; set; }
        public string? ErrorCode { get; set; }
        public string? ErrorTechnical { get; set; }
    }
}
