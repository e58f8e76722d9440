/*
 * Reads companies, always sorted ascending by Name: either every company or only those whose Id
 * appears in the given collection.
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
    public class CompanyRepository : GenericRepository<Company>, ICompanyRepository
    {
        public CompanyRepository(IMongoDBContext dbContext) : base(dbContext) { }

        public Task<List<Company>> GetAll()
        {
            var sortBy = Builders<Company>.Sort.Ascending(c => c.Name);
            // The parameterless GetAll passes a match-everything predicate so that the base query
            // can still apply the sort.
            return GetAll(_ => true, sortBy);
        }

        public Task<List<Company>> GetAllByIds(IEnumerable<string> ids)
        {
            var sortBy = Builders<Company>.Sort.Ascending(c => c.Name);
            return GetAll(c => ids.Contains(c.Id), sortBy);
        }
    }
}
