using System.Text.Json.Serialization;

namespace Dorsavia.Enterprise.Api.Entitlements.Models
{
    /// <summary>
    /// Controls whether a lease may be released manually, and the rest period that follows the
    /// release.
    /// </summary>
    public class LeaseReleaseConstraints
    {
        /// <summary>
        /// <code>true</code> if manual release of the lease is allowed,
        /// otherwise <code>false</code>.
        /// </summary>
        public bool Allow { get; set; }


        /// <summary>
        /// Cooldown a consumption license item needs to rest before it
        /// becomes available for other clients. Applicable for
        /// <see cref="ConsumptionLeaseConstraints"/>.
        /// </summary>
        public long Cooldown { get; set; }
    }
}
