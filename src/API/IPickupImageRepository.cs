/*
 * Marker contract for pickup images, which declares no members.
 */
namespace Valsadex.Data.API;

public interface IPickupImageRepository
{
}
