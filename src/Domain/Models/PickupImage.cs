namespace Valsadex.Domain.Models;

/// <summary>
/// An image taken at a pickup.
/// </summary>
public class PickupImage : Entity
{
}
