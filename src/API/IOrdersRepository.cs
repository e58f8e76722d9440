/*
 * Contract for pickup orders: listing them by route, status, or a company's handled and unhandled
 * orders, and updating an order's route, company, status, default image and position in a route.
 */
using Valsadex.Domain.Models;
using Valsadex.Data.API.Models;

namespace Valsadex.Data.API;

public interface IOrdersRepository
{
    Task<List<PickupOrder>> GetAll();
    Task<List<PickupOrder>> GetAllByRouteId(string routeId);
    Task<List<PickupOrder>> GetAllHandledForCompany(string companyId);
    Task<List<PickupOrder>> GetAllInStatus(PickupOrderStatus status);
    Task<List<PickupOrder>> GetAllNotInStatus(PickupOrderStatus status);
    /// <summary>
    /// This overload narrows the status filter to a single route.
    /// </summary>
    Task<List<PickupOrder>> GetAllNotInStatus(PickupOrderStatus status, string routeId);
    Task<List<PickupOrder>> GetAllUnhandledForCompany(string companyId);
    Task RemovePickupRoute(string routeId, string orderId, PickupOrderStatus status);
    Task UpdateDefaultImage(string orderId, string imageId);
    Task UpdateOrderInRoute(List<PickupOrder> pickupOrders);
    Task UpdatePickupCompany(string orderId, string companyId, PickupOrderStatus status);
    Task UpdatePickupRoute(string orderId, string routeId, PickupOrderStatus status);
    Task<PickupOrderStatus> UpdatePickupStatus(string orderId, PickupOrderStatus status);
    /// <summary>
    /// Unlike the overload above, this one takes a model carrying the company, the status and an
    /// optional route.
    /// </summary>
    Task UpdatePickupStatus(string orderId, OrderStatusUpdateModel updateModel);
}
