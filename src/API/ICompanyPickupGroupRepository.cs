/*
 * Contract for linking companies to pickup groups: adding and removing a link, listing links by
 * company or by group, counting a company's groups, and collecting group ids for several
 * companies.
 */
using Valsadex.Domain.Models;

namespace Valsadex.Data.API;

public interface ICompanyPickupGroupRepository
{
    Task<CompanyPickupGroup> AddGroupTocompany(string companyId, string groupId);
    Task<List<CompanyPickupGroup>> GetAllByCompanyId(string companyId);
    Task<List<CompanyPickupGroup>> GetAllByGroupId(string groupId);
    Task<long> GetCompanyGroupCount(string companyId);
    Task<List<string>> GetGroupsIdsByCompanyIds(IEnumerable<string> companyIds);
    Task RemoveGroupFromCompany(string companyId, string groupId);
}
