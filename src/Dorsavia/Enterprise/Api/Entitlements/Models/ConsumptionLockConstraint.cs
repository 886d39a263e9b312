/*
 * A mutable data holder with one property, a lock anchor.
 */
using System.Text.Json.Serialization;

namespace Dorsavia.Enterprise.Api.Entitlements.Models
{
    public class ConsumptionLockConstraint
    {
        public ConsumptionLockConstraintLockAnchor LockAnchor { get; set; }
   }
}
