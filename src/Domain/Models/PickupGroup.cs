namespace Valsadex.Domain.Models;

/// <summary>
/// A pickup group, listed by its order.
/// </summary>
public class PickupGroup : Entity
{
    public bool Enabled { get; set; }
    public int Order { get; set; }
}
