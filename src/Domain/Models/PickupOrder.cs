namespace Valsadex.Domain.Models;

/// <summary>
/// An order to pick up, handled once it has a route.
/// </summary>
public class PickupOrder : Entity
{
    public string PickupCompanyId { get; set; } = null!;
    public string? PickupRouteId { get; set; }
    public PickupOrderStatus Status { get; set; }
    public string DefaultImage { get; set; } = null!;
    public int OrderInRoute { get; set; }
}
