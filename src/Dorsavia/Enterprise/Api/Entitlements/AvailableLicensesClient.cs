/*
 * Maps four caller-facing interfaces for listing available licenses onto two methods of one
 * IAvailableLicensesApi. Client-scoped overloads call QueryClientAvailableLicensesAsync, and
 * user-scoped overloads call QueryAvailableLicensesAsync. Each overload fills in what the caller
 * left out: null for the licensed item name or owner organization, and the class constants for the
 * three boolean flags. It then returns the API's task as it is, without awaiting it. The "current"
 * interfaces send a fixed identifier where the others send a caller-supplied id. The only state is
 * the API reference, which is set once in the constructor and shared by every overload.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dorsavia.Core.Validation;
using Dorsavia.Enterprise.Api.Entitlements.Models;

namespace Dorsavia.Enterprise.Api.Entitlements
{
    /// <summary>
    /// An entitlement client to query available licenses.
    /// </summary>
    internal class AvailableLicensesClient : 
        IClientAvailableLicensesClient,
        ICurrentClientAvailableLicensesClient,
        ICurrentUserAvailableLicensesClient,
        IUserAvailableLicensesClient
    {
        /// <summary>
        /// Overloads that take no flags pass this as includeEffectiveModel, so by default the
        /// effective model is not requested.
        /// </summary>
        private const bool DoNotIncludeEffectiveModel = false;
        /// <summary>
        /// Overloads that take no flags pass this as includeAggregatedLicensedItems, so by default
        /// aggregated licensed items are requested.
        /// </summary>
        private const bool IncludeAggregatedLicensedItems = true;
        /// <summary>
        /// Overloads that take no flags pass this as onlyValidLicenses. To ask for all licenses, a
        /// caller must use an overload with explicit flags and pass false.
        /// </summary>
        private const bool ValidLicensesOnly = true;

        /// <summary>
        /// Sent as the client id by every ICurrentClientAvailableLicensesClient overload. Passing
        /// the same string through IClientAvailableLicensesClient produces an identical API call.
        /// </summary>
        private const string CurrentClient = "this";
        /// <summary>
        /// Sent as the user id by every ICurrentUserAvailableLicensesClient overload. Passing the
        /// same string through IUserAvailableLicensesClient produces an identical API call.
        /// </summary>
        private const string CurrentUser = "me";

        /// <summary>
        /// Never reassigned after construction, so every overload talks to the same API instance.
        /// </summary>
        private readonly IAvailableLicensesApi _availableLicensesApi;

        public AvailableLicensesClient(IAvailableLicensesApi availableLicensesApi)
        {
            // The value returned by ThrowHelper.ThrowIfNull is what gets stored, so the overloads
            // do no null check of their own on the API.
            _availableLicensesApi = ThrowHelper.ThrowIfNull(availableLicensesApi, nameof(availableLicensesApi));
        }

        #region Explicit interface implementations.

        /// <summary>
        /// This is the shortest client overload: item name and owner organization go as null, and
        /// the flags take the defaults false, true, true. clientId is forwarded unchecked, so a
        /// null or empty id reaches the API unchanged.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> IClientAvailableLicensesClient.GetAvailableLicensesAsync(string clientId)
        {
            // The API takes its arguments by position: id, licensed item name, owner organization
            // id, then the three flags in fixed order. Swapping two of the bool arguments would
            // still compile but change what is filtered.
            return _availableLicensesApi.QueryClientAvailableLicensesAsync(
                clientId, 
                null, 
                null, 
                DoNotIncludeEffectiveModel, 
                IncludeAggregatedLicensedItems, 
                ValidLicensesOnly);
        }

        /// <summary>
        /// The caller's flags pass straight through. Calling this with (id, false, true, true)
        /// makes the same request as the id-only overload above.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> IClientAvailableLicensesClient.GetAvailableLicensesAsync(string clientId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses)
        {
            return _availableLicensesApi.QueryClientAvailableLicensesAsync(
                clientId, 
                null, 
                null, 
                includeEffectiveModel, 
                includeAggregatedLicensedItems, 
                onlyValidLicenses);
        }

        /// <summary>
        /// Filters by licensed item name only; the owner organization stays null. A null
        /// licensedItemName makes this the same as the id-only overload.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> IClientAvailableLicensesClient.GetAvailableLicensesAsync(string clientId, string licensedItemName)
        {
            return _availableLicensesApi.QueryClientAvailableLicensesAsync(
                clientId,
                licensedItemName,
                null,
                DoNotIncludeEffectiveModel,
                IncludeAggregatedLicensedItems,
                ValidLicensesOnly);
        }

        /// <summary>
        /// Same item-name filter as the overload above, with the three flags taken from the caller
        /// instead of the class defaults.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> IClientAvailableLicensesClient.GetAvailableLicensesAsync(string clientId, string licensedItemName, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses)
        {
            return _availableLicensesApi.QueryClientAvailableLicensesAsync(
                clientId, 
                licensedItemName,
                null, 
                includeEffectiveModel, 
                includeAggregatedLicensedItems, 
                onlyValidLicenses);
        }

        /// <summary>
        /// The Guid converts to a nullable argument that is never null. Guid.Empty is therefore
        /// sent as a real value, not as the null the id-only overload sends.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> IClientAvailableLicensesClient.GetAvailableLicensesAsync(string clientId, Guid ownerOrganizationId)
        {
            return _availableLicensesApi.QueryClientAvailableLicensesAsync(
                clientId,
                null, 
                ownerOrganizationId,
                DoNotIncludeEffectiveModel,
                IncludeAggregatedLicensedItems,
                ValidLicensesOnly);
        }

        /// <summary>
        /// Owner organization filter with caller-supplied flags; the licensed item name stays null.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> IClientAvailableLicensesClient.GetAvailableLicensesAsync(string clientId, Guid ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses)
        {
            return _availableLicensesApi.QueryClientAvailableLicensesAsync(
                clientId,
                null,
                ownerOrganizationId,
                includeEffectiveModel,
                includeAggregatedLicensedItems,
                onlyValidLicenses);
        }

        /// <summary>
        /// Applies both filters and uses the default flags.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> IClientAvailableLicensesClient.GetAvailableLicensesAsync(string clientId, string licensedItemName, Guid ownerOrganizationId)
        {
            return _availableLicensesApi.QueryClientAvailableLicensesAsync(
                clientId,
                licensedItemName,
                ownerOrganizationId,
                DoNotIncludeEffectiveModel,
                IncludeAggregatedLicensedItems,
                ValidLicensesOnly);
        }

        /// <summary>
        /// This is the only client overload where the caller controls all six API arguments. Each
        /// other client overload is this call with some arguments fixed to null or to the class
        /// defaults.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> IClientAvailableLicensesClient.GetAvailableLicensesAsync(string clientId, string licensedItemName, Guid ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses)
        {
            return _availableLicensesApi.QueryClientAvailableLicensesAsync(
                clientId,
                licensedItemName,
                ownerOrganizationId,
                includeEffectiveModel,
                includeAggregatedLicensedItems,
                onlyValidLicenses);
        }

        /// <summary>
        /// The caller gives no id; CurrentClient fills that slot, and the defaults false, true,
        /// true are used.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> ICurrentClientAvailableLicensesClient.GetAvailableLicensesAsync()
        {
            // This still calls the client method, not the user method, even though no client id
            // came from the caller.
            return _availableLicensesApi.QueryClientAvailableLicensesAsync(
                CurrentClient,
                null,
                null,
                DoNotIncludeEffectiveModel,
                IncludeAggregatedLicensedItems,
                ValidLicensesOnly);
        }

        /// <summary>
        /// Same as the no-argument overload, but with the caller's flags in place of the defaults.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> ICurrentClientAvailableLicensesClient.GetAvailableLicensesAsync(bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses)
        {
            return _availableLicensesApi.QueryClientAvailableLicensesAsync(
                CurrentClient,
                null,
                null,
                includeEffectiveModel,
                includeAggregatedLicensedItems,
                onlyValidLicenses);
        }

        /// <summary>
        /// Licensed item name filter for the fixed client identifier; the owner organization stays
        /// null.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> ICurrentClientAvailableLicensesClient.GetAvailableLicensesAsync(string licensedItemName)
        {
            return _availableLicensesApi.QueryClientAvailableLicensesAsync(
                CurrentClient,
                licensedItemName,
                null,
                DoNotIncludeEffectiveModel,
                IncludeAggregatedLicensedItems,
                ValidLicensesOnly);
        }

        /// <summary>
        /// Item-name filter plus caller flags, still bound to the CurrentClient identifier.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> ICurrentClientAvailableLicensesClient.GetAvailableLicensesAsync(string licensedItemName, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses)
        {
            return _availableLicensesApi.QueryClientAvailableLicensesAsync(
                CurrentClient,
                licensedItemName,
                null,
                includeEffectiveModel,
                includeAggregatedLicensedItems,
                onlyValidLicenses);
        }

        /// <summary>
        /// A Guid.Empty owner id is sent as a value, as in the matching
        /// IClientAvailableLicensesClient overload.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> ICurrentClientAvailableLicensesClient.GetAvailableLicensesAsync(Guid ownerOrganizationId)
        {
            return _availableLicensesApi.QueryClientAvailableLicensesAsync(
                CurrentClient,
                null,
                ownerOrganizationId,
                DoNotIncludeEffectiveModel,
                IncludeAggregatedLicensedItems,
                ValidLicensesOnly);
        }

        /// <summary>
        /// Owner organization filter with caller flags; the licensed item name stays null.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> ICurrentClientAvailableLicensesClient.GetAvailableLicensesAsync(Guid ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses)
        {
            return _availableLicensesApi.QueryClientAvailableLicensesAsync(
                CurrentClient,
                null,
                ownerOrganizationId,
                includeEffectiveModel,
                includeAggregatedLicensedItems,
                onlyValidLicenses);
        }

        /// <summary>
        /// Both filters with the default flags, for the fixed client identifier.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> ICurrentClientAvailableLicensesClient.GetAvailableLicensesAsync(string licensedItemName, Guid ownerOrganizationId)
        {
            return _availableLicensesApi.QueryClientAvailableLicensesAsync(
                CurrentClient,
                licensedItemName,
                ownerOrganizationId,
                DoNotIncludeEffectiveModel,
                IncludeAggregatedLicensedItems,
                ValidLicensesOnly);
        }

        /// <summary>
        /// This is the fullest current-client form; only the identifier is fixed.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> ICurrentClientAvailableLicensesClient.GetAvailableLicensesAsync(string licensedItemName, Guid ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses)
        {
            return _availableLicensesApi.QueryClientAvailableLicensesAsync(
                CurrentClient,
                licensedItemName,
                ownerOrganizationId,
                includeEffectiveModel,
                includeAggregatedLicensedItems,
                onlyValidLicenses);
        }

        /// <summary>
        /// Current-user overloads switch to QueryAvailableLicensesAsync and send CurrentUser as the
        /// user id.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> ICurrentUserAvailableLicensesClient.GetAvailableLicensesAsync()
        {
            // Same argument order as the client calls: id, item name, owner organization, then the
            // three flags.
            return _availableLicensesApi.QueryAvailableLicensesAsync(
                CurrentUser,
                null,
                null,
                DoNotIncludeEffectiveModel,
                IncludeAggregatedLicensedItems,
                ValidLicensesOnly);
        }

        /// <summary>
        /// The caller's flags replace the defaults; no filter is applied.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> ICurrentUserAvailableLicensesClient.GetAvailableLicensesAsync(bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses)
        {
            return _availableLicensesApi.QueryAvailableLicensesAsync(
                CurrentUser,
                null,
                null,
                includeEffectiveModel,
                includeAggregatedLicensedItems,
                onlyValidLicenses);
        }

        /// <summary>
        /// Licensed item name filter for the fixed user identifier; the owner organization stays
        /// null.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> ICurrentUserAvailableLicensesClient.GetAvailableLicensesAsync(string licensedItemName)
        {
            return _availableLicensesApi.QueryAvailableLicensesAsync(
                CurrentUser,
                licensedItemName,
                null,
                DoNotIncludeEffectiveModel,
                IncludeAggregatedLicensedItems,
                ValidLicensesOnly);
        }

        /// <summary>
        /// Item-name filter with caller flags for the fixed user identifier.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> ICurrentUserAvailableLicensesClient.GetAvailableLicensesAsync(string licensedItemName, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses)
        {
            return _availableLicensesApi.QueryAvailableLicensesAsync(
                CurrentUser,
                licensedItemName,
                null,
                includeEffectiveModel,
                includeAggregatedLicensedItems,
                onlyValidLicenses);
        }

        /// <summary>
        /// The owner id is always sent as a value, so Guid.Empty is not treated as "no filter".
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> ICurrentUserAvailableLicensesClient.GetAvailableLicensesAsync(Guid ownerOrganizationId)
        {
            return _availableLicensesApi.QueryAvailableLicensesAsync(
                CurrentUser,
                null,
                ownerOrganizationId,
                DoNotIncludeEffectiveModel,
                IncludeAggregatedLicensedItems,
                ValidLicensesOnly);
        }

        /// <summary>
        /// Owner organization filter with caller flags; the licensed item name stays null.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> ICurrentUserAvailableLicensesClient.GetAvailableLicensesAsync(Guid ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses)
        {
            return _availableLicensesApi.QueryAvailableLicensesAsync(
                CurrentUser,
                null,
                ownerOrganizationId,
                includeEffectiveModel,
                includeAggregatedLicensedItems,
                onlyValidLicenses);
        }

        /// <summary>
        /// Both filters with the default flags, for the fixed user identifier.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> ICurrentUserAvailableLicensesClient.GetAvailableLicensesAsync(string licensedItemName, Guid ownerOrganizationId)
        {
            return _availableLicensesApi.QueryAvailableLicensesAsync(
                CurrentUser,
                licensedItemName,
                ownerOrganizationId,
                DoNotIncludeEffectiveModel,
                IncludeAggregatedLicensedItems,
                ValidLicensesOnly);
        }

        /// <summary>
        /// This is the fullest current-user form; only the identifier is fixed.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> ICurrentUserAvailableLicensesClient.GetAvailableLicensesAsync(string licensedItemName, Guid ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses)
        {
            return _availableLicensesApi.QueryAvailableLicensesAsync(
                CurrentUser,
                licensedItemName,
                ownerOrganizationId,
                includeEffectiveModel,
                includeAggregatedLicensedItems,
                onlyValidLicenses);
        }

        /// <summary>
        /// The caller's userId fills the slot that CurrentUser fills above. It is forwarded
        /// unchecked, so passing that constant's value here produces the same call as the
        /// current-user overload.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> IUserAvailableLicensesClient.GetAvailableLicensesAsync(string userId)
        {
            return _availableLicensesApi.QueryAvailableLicensesAsync(
                userId,
                null,
                null,
                DoNotIncludeEffectiveModel,
                IncludeAggregatedLicensedItems,
                ValidLicensesOnly);
        }

        /// <summary>
        /// No filters; the caller's flags pass straight through.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> IUserAvailableLicensesClient.GetAvailableLicensesAsync(string userId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses)
        {
            return _availableLicensesApi.QueryAvailableLicensesAsync(
                userId,
                null,
                null,
                includeEffectiveModel,
                includeAggregatedLicensedItems,
                onlyValidLicenses);
        }

        /// <summary>
        /// Licensed item name filter with the default flags; a null name makes this the same as the
        /// userId-only overload.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> IUserAvailableLicensesClient.GetAvailableLicensesAsync(string userId, string licensedItemName)
        {
            return _availableLicensesApi.QueryAvailableLicensesAsync(
                userId,
                licensedItemName,
                null,
                DoNotIncludeEffectiveModel,
                IncludeAggregatedLicensedItems,
                ValidLicensesOnly);
        }

        /// <summary>
        /// Item-name filter with caller flags for the given user.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> IUserAvailableLicensesClient.GetAvailableLicensesAsync(string userId, string licensedItemName, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses)
        {
            return _availableLicensesApi.QueryAvailableLicensesAsync(
                userId,
                licensedItemName,
                null,
                includeEffectiveModel,
                includeAggregatedLicensedItems,
                onlyValidLicenses);
        }

        /// <summary>
        /// Owner organization filter with the default flags. As elsewhere, Guid.Empty is sent as a
        /// value.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> IUserAvailableLicensesClient.GetAvailableLicensesAsync(string userId, Guid ownerOrganizationId)
        {
            return _availableLicensesApi.QueryAvailableLicensesAsync(
                userId,
                null,
                ownerOrganizationId,
                DoNotIncludeEffectiveModel,
                IncludeAggregatedLicensedItems,
                ValidLicensesOnly);
        }

        /// <summary>
        /// Owner organization filter with caller flags; the licensed item name stays null.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> IUserAvailableLicensesClient.GetAvailableLicensesAsync(string userId, Guid ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses)
        {
            return _availableLicensesApi.QueryAvailableLicensesAsync(
                userId,
                null,
                ownerOrganizationId,
                includeEffectiveModel,
                includeAggregatedLicensedItems,
                onlyValidLicenses);
        }

        /// <summary>
        /// Both filters with the default flags for the given user.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> IUserAvailableLicensesClient.GetAvailableLicensesAsync(string userId, string licensedItemName, Guid ownerOrganizationId)
        {
            return _availableLicensesApi.QueryAvailableLicensesAsync(
                userId,
                licensedItemName,
                ownerOrganizationId,
                DoNotIncludeEffectiveModel,
                IncludeAggregatedLicensedItems,
                ValidLicensesOnly);
        }

        /// <summary>
        /// This is the fullest user form: all six API arguments come from the caller.
        /// </summary>
        Task<IEnumerable<LicenseWithOwnerAndSingleUserAssignmentsWithSessions>> IUserAvailableLicensesClient.GetAvailableLicensesAsync(string userId, string licensedItemName, Guid ownerOrganizationId, bool includeEffectiveModel, bool includeAggregatedLicensedItems, bool onlyValidLicenses)
        {
            return _availableLicensesApi.QueryAvailableLicensesAsync(
                userId,
                licensedItemName,
                ownerOrganizationId,
                includeEffectiveModel,
                includeAggregatedLicensedItems,
                onlyValidLicenses);
        }

        #endregion Explicit interface implementations.
    }
}
