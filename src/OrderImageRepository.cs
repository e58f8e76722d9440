/*
 * Reads order images through the generic repository by handing filter expressions to its GetAll,
 * matching either every record or only those tied to one order.
 */
using MongoDB.Driver;
using Valsadex.Data.API;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valsadex.Data.Mongo
{
    public class OrderImageRepository : GenericRepository<OrderImage>, IOrderImageRepository
    {
        public OrderImageRepository(IMongoDBContext dbContext) : base(dbContext)
        {
        }

        public Task<List<OrderImage>> GetAll()
        {
            // A predicate that is always true selects every stored image.
            return GetAll(_ => true);
        }

        public Task<List<OrderImage>> GetByOrderId(string orderId)
        {
            return GetAll(u => u.OrderId.Equals(orderId));
        }
    }
}
