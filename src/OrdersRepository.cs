/*
 * Reads and writes pickup orders, tracking each order's company, route, status and position within
 * its route. Queries pass filter expressions, and sometimes a sort, to the base GetAll. Writes
 * build MongoDB update definitions and send them with an Id filter to the base Update, or batch
 * them through BultWrite. An order counts as placed on a route only when PickupRouteId is
 * non-null.
 */
using MongoDB.Driver;
using Valsadex.Data.API;
using Valsadex.Data.API.Models;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valsadex.Data.Mongo
{
    public class OrdersRepository : GenericRepository<PickupOrder>, IOrdersRepository
    {
        public OrdersRepository(IMongoDBContext dbContext) : base(dbContext)
        {
        }

        public Task<List<PickupOrder>> GetAll()
        {
            return GetAll(_ => true);
        }

        public Task<List<PickupOrder>> GetAllByRouteId(string routeId)
        {
            // Sorting ascending on OrderInRoute returns the route's orders smallest first; stored
            // values 3, 1, 2 come back as 1, 2, 3.
            SortDefinition<PickupOrder> sort = Builders<PickupOrder>.Sort.Ascending(o => o.OrderInRoute);
            return GetAll(o => o.PickupRouteId == routeId, sort);
        }

        public Task<List<PickupOrder>> GetAllHandledForCompany(string companyId)
        {
            // Handled means the order belongs to the company and already has a route;
            // GetAllUnhandledForCompany is the complement, matching a null PickupRouteId.
            return GetAll(o => o.PickupCompanyId == companyId && o.PickupRouteId != null);
        }

        public Task<List<PickupOrder>> GetAllInStatus(PickupOrderStatus status)
        {
            return GetAll(o => o.Status == status);
        }

        public Task<List<PickupOrder>> GetAllNotInStatus(PickupOrderStatus status)
        {
            return GetAll(o => o.Status != status);
        }

        public Task<List<PickupOrder>> GetAllNotInStatus(PickupOrderStatus status, string routeId)
        {
            return GetAll(o => o.PickupRouteId == routeId && o.Status != status);
        }

        public Task<List<PickupOrder>> GetAllUnhandledForCompany(string companyId)
        {
            return GetAll(o => o.PickupCompanyId == companyId && o.PickupRouteId == null);
        }

        public Task RemovePickupRoute(string routeId, string orderId, PickupOrderStatus status)
        {
            // Clearing PickupRouteId moves the order back into the company's unhandled list, and
            // the caller's status is written in the same update.
            UpdateDefinition<PickupOrder> updateDefinition = Builders<PickupOrder>.Update
                .Set(o => o.PickupRouteId, null)
                .Set(o => o.Status, status);


            return Update(o => o.Id.Equals(orderId), updateDefinition);
        }

        public Task UpdateDefaultImage(string orderId, string imageId)
        {
            return Update(o => o.Id.Equals(orderId), o => o.DefaultImage, imageId);
        }

        public async Task UpdateOrderInRoute(List<PickupOrder> pickupOrders)
        {
            // Builds one UpdateOneModel per order, each matched by Id and setting only
            // OrderInRoute, so the whole reorder reaches the database as a single batch.
            List<WriteModel<PickupOrder>> writeModels = new List<WriteModel<PickupOrder>>();

            foreach (PickupOrder pickupOrder in pickupOrders)
            {
                var filter = Builders<PickupOrder>.Filter.Eq(o => o.Id, pickupOrder.Id);
                var update = Builders<PickupOrder>.Update.Set(o => o.OrderInRoute, pickupOrder.OrderInRoute);
                var updateModel = new UpdateOneModel<PickupOrder>(filter, update);
                writeModels.Add(updateModel);
            }

            await BultWrite(writeModels);
        }

        public Task UpdatePickupCompany(string orderId, string companyId, PickupOrderStatus status)
        {
            // Reassigning the company also clears PickupRouteId, so the order arrives unhandled
            // for the new company instead of keeping the previous company's route.
            UpdateDefinition<PickupOrder> updateDefinition = Builders<PickupOrder>.Update
                .Set(o => o.PickupCompanyId, companyId)
                .Set(o => o.PickupRouteId, null)
                .Set(o => o.Status, status);

            return Update(o => o.Id.Equals(orderId), updateDefinition);
        }

        public Task UpdatePickupRoute(string orderId, string routeId, PickupOrderStatus status)
        {
            UpdateDefinition<PickupOrder> updateDefinition = Builders<PickupOrder>.Update
                .Set(o => o.PickupRouteId, routeId)
                .Set(o => o.Status, status);

            return Update(o => o.Id.Equals(orderId), updateDefinition);
        }

        public async Task<PickupOrderStatus> UpdatePickupStatus(string orderId, PickupOrderStatus status)
        {
            // Writes the status first, then reads it back with a separate query and returns the
            // stored value.
            await Update(o => o.Id == orderId,
                o => o.Status,
                status);

            return await GetSinglePropertyValue(o => o.Id == orderId,
                o => o.Status);
        }

        public Task UpdatePickupStatus(string orderId, OrderStatusUpdateModel updateModel)
        {
            // All three fields are overwritten from updateModel, null values included, so a null
            // PickupRouteId unlinks the order from its route.
            UpdateDefinition<PickupOrder> updateDefinition = Builders<PickupOrder>.Update
                .Set(o => o.PickupCompanyId, updateModel.CompanyId)
                .Set(o => o.Status, updateModel.Status)
                .Set(o => o.PickupRouteId, updateModel.PickupRouteId);

            return Update(o => o.Id.Equals(orderId), updateDefinition);
        }
    }
}
