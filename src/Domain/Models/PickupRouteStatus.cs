/*
 * Stages of a pickup route; Planned is the enum's default value, 0.
 */
namespace Valsadex.Domain.Models;

public enum PickupRouteStatus
{
    Planned,
    OnGoing,
    Completed
}
