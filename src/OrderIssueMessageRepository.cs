/*
 * Reads issue messages for one order through the generic repository: the OrderId filter goes to
 * the base GetAll for the full list, or to GetLast for a single message.
 */
using MongoDB.Driver;
using Valsadex.Data.API;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valsadex.Data.Mongo
{
    public class OrderIssueMessageRepository : GenericRepository<OrderIssueMessage>, IOrderIssueMessageRepository
    {
        public OrderIssueMessageRepository(IMongoDBContext dbContext) : base(dbContext)
        {
        }

        public Task<List<OrderIssueMessage>> GetAllByOrderId(string orderId)
        {
            return GetAll(m => m.OrderId.Equals(orderId));
        }

        public Task<OrderIssueMessage> GetLatest(string orderId)
        {
            // No sort is passed here, so which message counts as the latest is decided by the base
            // GetLast.
            return GetLast(o => o.OrderId.Equals(orderId));
        }
    }
}
