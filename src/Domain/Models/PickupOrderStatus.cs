namespace Valsadex.Domain.Models;

/// <summary>
/// Starts at 1: the IgnoreIfDefault convention leaves a 0 out of the stored document.
/// </summary>
public enum PickupOrderStatus
{
    New = 1,
    Planned,
    PickedUp
}
