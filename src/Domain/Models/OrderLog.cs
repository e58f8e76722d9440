namespace Valsadex.Domain.Models;

/// <summary>
/// A log entry of a pickup order.
/// </summary>
public class OrderLog : Entity
{
    public string PickupOrderId { get; set; } = null!;
}
