/*
 * Stores pickup groups with an integer Order that fixes their sequence. GetAll and
 * GetOrderGreaterThan return groups sorted ascending by Order, GetLastPickupGroupOrder reads the
 * highest value, and UpdateGroupOrder writes new positions back. Lookups by a list of ids pass
 * that collection to a Contains filter.
 */
using MongoDB.Driver;
using Valsadex.Data.API;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Valsadex.Data.Mongo
{
    public class PickupGroupRepository : GenericRepository<PickupGroup>, IPickupGroupRepository
    {
        public PickupGroupRepository(IMongoDBContext dbContext) : base(dbContext)
        {
        }

        public Task<List<PickupGroup>> GetActiveGroupsByIDs(IEnumerable<string> ids)
        {
            // Only enabled groups whose Id appears in ids are returned, so an empty ids matches
            // nothing.
            return GetAll(g => g.Enabled && ids.Contains(g.Id));
        }

        public Task<List<PickupGroup>> GetAll()
        {
            return GetAll(_ => true, Builders<PickupGroup>.Sort.Ascending(g => g.Order));
        }

        public Task<List<PickupGroup>> GetByIDs(IEnumerable<string> ids)
        {
            return GetAll(g => ids.Contains(g.Id));
        }

        /// <summary>
        /// Reads the record with the highest Order. If no group exists, GetLastRecord returns null
        /// and the last order is 0.
        /// </summary>
        public async Task<int> GetLastPickupGroupOrder()
        {
            PickupGroup pickupGroup = await GetLastRecord(_ => true, f => f.Order);

            return pickupGroup?.Order ?? 0;
        }

        public Task<List<PickupGroup>> GetOrderGreaterThan(int order)
        {
            SortDefinition<PickupGroup> sort = Builders<PickupGroup>.Sort.Ascending(g => g.Order);

            // The comparison is strict: with order 2, groups at 3, 4 and beyond are returned, but
            // not the group at 2.
            return GetAll(o => o.Order > order, sort);
        }

        public async Task UpdateGroupOrder(List<PickupGroup> pickupGroups)
        {
            // Each group's Order is written by its own Update call, started without awaiting so
            // that all of them run concurrently; WhenAll completes once every call has finished.
            List<Task> updateTasks = new List<Task>();

            foreach (PickupGroup group in pickupGroups)
            {
                Task updateTask = Update(g => g.Id.Equals(group.Id), g => g.Order, group.Order);
                updateTasks.Add(updateTask);
            }

            await Task.WhenAll(updateTasks);
        }
    }
}
