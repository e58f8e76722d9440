/*
 * Gives pickup images the generic repository's operations unchanged, adding no queries of its own.
 */
using Valsadex.Data.API;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;

namespace Valsadex.Data.Mongo
{
    public class PickupImageRepository : GenericRepository<PickupImage>, IPickupImageRepository
    {
        public PickupImageRepository(IMongoDBContext dbContext) : base(dbContext)
        {
        }
    }
}
