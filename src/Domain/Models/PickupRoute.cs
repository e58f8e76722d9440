namespace Valsadex.Domain.Models;

/// <summary>
/// A route that a driver drives on a date.
/// </summary>
public class PickupRoute : Entity
{
    public string CompanyId { get; set; } = null!;
    public string Description { get; set; } = null!;
    public DateTime PickupDate { get; set; }
    public string Driver { get; set; } = null!;
    public PickupRouteStatus? Status { get; set; }
}
