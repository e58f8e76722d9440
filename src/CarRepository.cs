/*
 * Reads cars through the generic Mongo repository, returning those whose Color equals the given
 * string exactly.
 */
using Valsadex.Data.API;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valsadex.Data.Mongo
{
    public class CarRepository : GenericRepository<Car>, ICarRepository
    {
        public CarRepository(IMongoDBContext dbContext) : base(dbContext) { }

        public Task<List<Car>> GetAllByColor(string color)
        {
            return GetAll(c => c.Color.Equals(color));
        }
    }
}
