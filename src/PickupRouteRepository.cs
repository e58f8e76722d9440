/*
 * Reads and writes pickup routes through the generic repository. Company, id-list and driver
 * queries go to the base GetAll. The Update overload and UpdateStatus change selected fields of
 * one route found by Id.
 */
using MongoDB.Driver;
using Valsadex.Data.API;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Valsadex.Data.Mongo
{
    public class PickupRouteRepository : GenericRepository<PickupRoute>, IPickupRouteRepository
    {
        public PickupRouteRepository(IMongoDBContext dbContext) : base(dbContext)
        {
        }

        public Task<List<PickupRoute>> GetByCompanyId(string companyId)
        {
            return GetAll(r => r.CompanyId == companyId);
        }

        public Task<List<PickupRoute>> GetByIds(IEnumerable<string> ids)
        {
            return GetAll(r => ids.Contains(r.Id));
        }

        public async Task<bool> HasPendingPickupRoutes(string userId)
        {
            // A route still counts as pending when it is Planned, OnGoing or has no status at all,
            // so routes stored without a status count for the driver too.
            List<PickupRoute> routes = await GetAll(r => r.Driver.Equals(userId) &&
                (r.Status == PickupRouteStatus.Planned || r.Status == PickupRouteStatus.OnGoing || r.Status == null));

            return routes.Any();
        }

        /// <summary>
        /// Updates the route routeId and returns that route as stored after the update.
        /// </summary>
        public async Task<PickupRoute> Update(PickupRoute pickupRoute, string companyId, string routeId)
        {
            // Only description, pickup date, driver and company are overwritten; Status and all
            // other fields keep their stored values.
            UpdateDefinition<PickupRoute> updateDefinition = Builders<PickupRoute>.Update
                .Set(r => r.Description, pickupRoute.Description)
                .Set(r => r.PickupDate, pickupRoute.PickupDate)
                .Set(r => r.Driver, pickupRoute.Driver)
                .Set(r => r.CompanyId, companyId);

            await Update(r => r.Id == routeId, updateDefinition);

            // Re-reading after the write returns the stored route, including the fields this
            // update left unchanged.
            return await Get(r => r.Id == routeId);
        }

        public async Task UpdateStatus(string routeId, PickupRouteStatus status)
        {
            await Update(r => r.Id == routeId,
                r => r.Status,
                status);
        }
    }
}
