/*
 * Links companies to pickup groups through CompanyPickupGroup records, each holding one CompanyId
 * and one GroupId, and answers queries on those links in both directions. Each method builds a
 * filter over the two ids and passes it to a base repository call that adds, lists, counts,
 * projects or deletes.
 */
using MongoDB.Driver.Linq;
using Valsadex.Data.API;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Valsadex.Data.Mongo
{
    public class CompanyPickupGroupRepository : GenericRepository<CompanyPickupGroup>, ICompanyPickupGroupRepository
    {
        public CompanyPickupGroupRepository(IMongoDBContext dbContext) : base(dbContext)
        {

        }

        public Task<CompanyPickupGroup> AddGroupTocompany(string companyId, string groupId)
        {
            var companyPickupGroup = new CompanyPickupGroup()
            {
                CompanyId = companyId,
                GroupId = groupId
            };
            return Add(companyPickupGroup);
        }

        public Task<List<CompanyPickupGroup>> GetAllByCompanyId(string companyId)
        {
            return GetAll(g => g.CompanyId == companyId);
        }

        public Task<List<CompanyPickupGroup>> GetAllByGroupId(string groupId)
        {
            return GetAll(g => g.GroupId == groupId);
        }

        public Task<long> GetCompanyGroupCount(string companyId)
        {
            return GetCountByCriteria(g => g.CompanyId == companyId);
        }

        public Task<List<string>> GetGroupsIdsByCompanyIds(IEnumerable<string> companyIds)
        {
            // Collects GroupId values from links whose CompanyId is in companyIds, so one call
            // covers all the given companies at once.
            return GetAllDistincValues(g => g.GroupId, g => companyIds.Contains(g.CompanyId));
        }

        public Task RemoveGroupFromCompany(string companyId, string groupId)
        {
            // Matching on both ids limits the deletion to that one company-group pair and leaves
            // the company's other groups in place.
            return DeleteAllByCriteria(g => g.CompanyId == companyId && g.GroupId == groupId);
        }
    }
}
