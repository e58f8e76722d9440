/*
 * Contract for pickup routes: listing them by company or ids, checking a user's pending routes,
 * and updating a route or only its status.
 */
using Valsadex.Domain.Models;

namespace Valsadex.Data.API;

public interface IPickupRouteRepository
{
    Task<List<PickupRoute>> GetByCompanyId(string companyId);
    Task<List<PickupRoute>> GetByIds(IEnumerable<string> ids);
    Task<bool> HasPendingPickupRoutes(string userId);
    Task<PickupRoute> Update(PickupRoute pickupRoute, string companyId, string routeId);
    Task UpdateStatus(string routeId, PickupRouteStatus status);
}
