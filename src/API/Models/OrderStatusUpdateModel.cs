/*
 * Input for an order status update: the company, the new status, and an optional route.
 */
using Valsadex.Domain.Models;

namespace Valsadex.Data.API.Models;

public class OrderStatusUpdateModel
{
    public string CompanyId { get; set; } = null!;
    public PickupOrderStatus Status { get; set; }
    public string? PickupRouteId { get; set; }
}
