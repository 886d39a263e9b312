/*
 * Declares the four query interfaces that the available-licences client factory hands out: two
 * take an explicit client or user id, and two act for the caller. Each interface has the same
 * eight overloads, one for each choice of filter (none, licensed item name, owner organisation, or
 * both), in a short form and in a form that also takes the three result flags.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dorsavia.Enterprise.Api.Entitlements.Models;

namespace Dorsavia.Enterprise.Api.Entitlements
{
    /// <summary>
    /// Queries the licences available to a given client.
    /// </summary>
    public interface IClientAvailableLicensesClient
    {
        /// <summary>
        /// This is the shortest form, with no name or owner filter and no flags; the interface does
        /// not fix what flag values it stands for.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string clientId);
        /// <summary>
        /// The three flags match includeEffectiveModel, includeAggregatedLicensedItems and
        /// onlyValidLicenses of the /clients/{clientId}/licenses route, and as plain bools each
        /// call must choose all three.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string clientId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
        /// <summary>
        /// licensedItemName is a non-nullable string here, unlike the nullable query parameter, so
        /// a caller with no name uses the overloads without it.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string clientId, string licensedItemName);
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string clientId, string licensedItemName, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
        /// <summary>
        /// ownerOrganizationId is a non-nullable Guid, so Guid.Empty is an ordinary value here, not
        /// an absent filter; to drop this filter, use the overloads without the Guid.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string clientId, Guid ownerOrganizationId);
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string clientId, Guid ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
        /// <summary>
        /// Supplies both filters at once, with the name always before the owner id.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string clientId, string licensedItemName, Guid ownerOrganizationId);
        /// <summary>
        /// This widest form carries every parameter the route takes besides the id, and the other
        /// seven overloads take subsets of its parameters.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string clientId, string licensedItemName, Guid ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
    }

    /// <summary>
    /// Queries the licences available to the calling client.
    /// </summary>
    public interface ICurrentClientAvailableLicensesClient
    {
        /// <summary>
        /// No client id is taken here, so each signature is one parameter shorter than its
        /// counterpart in IClientAvailableLicensesClient.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync();
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
        /// <summary>
        /// With no id in front, the string and Guid overloads differ only by type: a string
        /// argument selects the name filter, and a Guid selects the owner filter.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string licensedItemName);
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string licensedItemName, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(Guid ownerOrganizationId);
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(Guid ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
        /// <summary>
        /// The name comes before the owner id, as in every overload that takes both.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string licensedItemName, Guid ownerOrganizationId);
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string licensedItemName, Guid ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
    }

    /// <summary>
    /// Queries the licences available to the signed-in user.
    /// </summary>
    public interface ICurrentUserAvailableLicensesClient
    {
        /// <summary>
        /// This has the same signatures as ICurrentClientAvailableLicensesClient, but it is
        /// declared without a shared base, so neither interface can stand in for the other.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync();
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string licensedItemName);
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string licensedItemName, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(Guid ownerOrganizationId);
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(Guid ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
        /// <summary>
        /// Both filters are taken together, and no flags are passed.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string licensedItemName, Guid ownerOrganizationId);
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string licensedItemName, Guid ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
    }

    /// <summary>
    /// Queries the licences available to a given user.
    /// </summary>
    public interface IUserAvailableLicensesClient
    {
        /// <summary>
        /// This interface pairs with the /users/{userId}/licenses route of IAvailableLicensesApi in
        /// the same way that IClientAvailableLicensesClient pairs with the client route.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string userId);
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string userId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
        /// <summary>
        /// userId and licensedItemName are both strings and sit next to each other, so swapping
        /// them still compiles; named arguments make the order plain at call sites.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string userId, string licensedItemName);
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string userId, string licensedItemName, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
        /// <summary>
        /// A user id followed by a Guid selects the owner filter, and overload resolution keeps
        /// this overload apart from the name overload by the second parameter's type.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string userId, Guid ownerOrganizationId);
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string userId, Guid ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string userId, string licensedItemName, Guid ownerOrganizationId);
        /// <summary>
        /// This widest form carries the user id, both filters and the three flags.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> GetAvailableLicensesAsync(string userId, string licensedItemName, Guid ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
    }
}
