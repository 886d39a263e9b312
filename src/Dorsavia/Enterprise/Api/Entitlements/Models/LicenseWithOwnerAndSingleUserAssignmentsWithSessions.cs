namespace Dorsavia.Enterprise.Api.Entitlements.Models
{
    /// <summary>
    /// A licence as the available-licences query returns it.
    /// </summary>
    public class LicenseWithOwnerAndSingleUserAssignmentsWithSessions
    {
        public Guid Id { get; set; }
        public string? LicensedItemName { get; set; }
        public DateTimeOffset? ValidFrom { get; set; }
        public DateTimeOffset? ValidUntil { get; set; }
        public Guid? OwnerOrganizationId { get; set; }
        public ConsumptionLockConstraint? ConsumptionLockConstraint { get; set; }
        public LeaseExtensionConstraints? LeaseExtensionConstraints { get; set; }
        public LeaseReleaseConstraints? LeaseReleaseConstraints { get; set; }
    }

    /// <summary>
    /// What a consumption lock is bound to.
    /// </summary>
    public enum ConsumptionLockConstraintLockAnchor
    {
        User,
        Client,
        Hardware,
    }

    /// <summary>
    /// Who may authorise a lease extension.
    /// </summary>
    public enum LeaseExtensionConstraintsAuthorization
    {
        Client,
        User,
    }
}
