namespace Valsadex.Domain.Models;

/// <summary>
/// An image of a pickup order.
/// </summary>
public class OrderImage : Entity
{
    public string OrderId { get; set; } = null!;
}
