/*
 * Fetches a company's SMS settings by CompanyId and updates them through the base repository.
 */
using Valsadex.Data.API;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;
using System.Threading.Tasks;

namespace Valsadex.Data.Mongo
{
    public class CompanySmsSettingRepository : GenericRepository<CompanySmsSetting>, ICompanySmsSettingRepository
    {
        public CompanySmsSettingRepository(IMongoDBContext dbContext) : base(dbContext) { }

        public Task<CompanySmsSetting> GetByCompanyId(string id)
        {
            return Get(c => c.CompanyId.Equals(id));
        }

        /// <summary>
        /// As an explicit interface implementation, this is reachable only through the interface;
        /// it awaits the base Update and returns the same instance it received.
        /// </summary>
        async Task<CompanySmsSetting> ICompanySmsSettingRepository.Update(CompanySmsSetting companysmssetting)
        {
            await base.Update(companysmssetting);

            return companysmssetting;
        }
    }
}
