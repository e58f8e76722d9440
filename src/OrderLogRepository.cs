/*
 * Lists the log entries of one pickup order through the generic repository's GetAll.
 */
using MongoDB.Driver;
using Valsadex.Data.API;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valsadex.Data.Mongo
{
    public class OrderLogRepository : GenericRepository<OrderLog>, IOrderLogRepository
    {
        public OrderLogRepository(IMongoDBContext dbContext) : base(dbContext)
        {
        }

        public Task<List<OrderLog>> GetAllByOrderId(string orderId)
        {
            // Logs are keyed by PickupOrderId, so the orderId argument is compared against that
            // field.
            return GetAll(l => l.PickupOrderId.Equals(orderId));
        }
    }
}
