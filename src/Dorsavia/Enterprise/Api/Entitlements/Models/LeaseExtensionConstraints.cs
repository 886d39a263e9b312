using System.Text.Json.Serialization;

namespace Dorsavia.Enterprise.Api.Entitlements.Models
{
    /// <summary>
    /// Says whether lease extensions are permitted and which authorization model they require.
    /// </summary>
    public class LeaseExtensionConstraints
    {
        /// <summary>
        /// When this is false, lease extensions are not allowed.
        /// </summary>
        public bool Allowed { get; set; }

        /// <summary>
        /// The authorization model that must be complied when requesting lease extensions.
        /// Applicable for consumption lease.
        /// </summary>
        public LeaseExtensionConstraintsAuthorization? Authorization { get; set; }
    }
}
