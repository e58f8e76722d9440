/*
 * Looks up an external application whose Id and SecretKey both equal the given values, through an
 * explicit implementation reachable only via IExternalApplicationRepository.
 */
using Valsadex.Data.API;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;
using System.Threading.Tasks;

namespace Valsadex.Data.Mongo
{
    public class ExternalApplicationRepository : GenericRepository<ExternalApplication>, IExternalApplicationRepository
    {
        public ExternalApplicationRepository(IMongoDBContext dbContext) : base(dbContext) { }


        Task<ExternalApplication> IExternalApplicationRepository.GetByCredentials(string id, string secretKey)
        {
            return Get(a => a.Id.Equals(id) && a.SecretKey.Equals(secretKey));
        }
    }
}
