/*
 * Contract for pickup groups: reading them by ids, only the active ones, or all, and reading and
 * rewriting the groups' Order positions.
 */
using Valsadex.Domain.Models;

namespace Valsadex.Data.API;

public interface IPickupGroupRepository
{
    Task<List<PickupGroup>> GetActiveGroupsByIDs(IEnumerable<string> ids);
    Task<List<PickupGroup>> GetAll();
    Task<List<PickupGroup>> GetByIDs(IEnumerable<string> ids);
    Task<int> GetLastPickupGroupOrder();
    Task<List<PickupGroup>> GetOrderGreaterThan(int order);
    Task UpdateGroupOrder(List<PickupGroup> pickupGroups);
}
