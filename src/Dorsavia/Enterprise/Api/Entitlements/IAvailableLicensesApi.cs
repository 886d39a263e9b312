/*
 * Declares the Refit interface of the two available-licences GET routes and the factory that hands
 * out the four public query clients. Refit builds the HTTP implementation of the interface at run
 * time, as ApiFactory does through RestService.For.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Refit;
using Dorsavia.Enterprise.Api.Entitlements.Models;

namespace Dorsavia.Enterprise.Api.Entitlements
{
    /// <summary>
    /// The available-licences queries of the entitlement API. A null name or owner sends no filter.
    /// </summary>
    internal interface IAvailableLicensesApi
    {
        /// <summary>
        /// {clientId} is filled from the clientId parameter, and the parameters that the route does
        /// not name become query-string values.
        /// </summary>
        [Get("/clients/{clientId}/licenses")]
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> QueryClientAvailableLicensesAsync(
            string clientId, string? licensedItemName, Guid? ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);

        [Get("/users/{userId}/licenses")]
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> QueryAvailableLicensesAsync(
            string userId, string? licensedItemName, Guid? ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses);
    }

    /// <summary>
    /// Creates the clients of the available-licences queries.
    /// </summary>
    public interface IAvailableLicensesClientFactory
    {
        /// <summary>
        /// There is one creator per public client: two of those clients take an id on each call,
        /// and two act for the caller.
        /// </summary>
        IClientAvailableLicensesClient CreateClientAvailableLicensesClient();
        ICurrentClientAvailableLicensesClient CreateCurrentClientAvailableLicensesClient();
        ICurrentUserAvailableLicensesClient CreateCurrentUserAvailableLicensesClient();
        IUserAvailableLicensesClient CreateUserAvailableLicensesClient();
    }
}
