/*
 * Contract for company memberships: setting admin and pickup rights by company and user, listing
 * memberships by company, user or right, and removing a user from a company.
 */
using Valsadex.Domain.Models;

namespace Valsadex.Data.API;

public interface ICompanyUserRespoitory
{
    Task<bool> ChangeAdminRights(string companyId, string userId, bool isAdmin);
    Task<bool> ChangePickupUserRights(string companyId, string userId, bool isPickupUser);
    Task<List<CompanyUser>> GetAdminsByCompanyId(string companyId);
    Task<List<CompanyUser>> GetAllByUserId(string userId);
    /// <summary>
    /// With a user id this returns one membership; the overload below returns every membership of
    /// the company.
    /// </summary>
    Task<CompanyUser> GetByCompanyId(string companyId, string userId);
    Task<List<CompanyUser>> GetByCompanyId(string companyId);
    Task<CompanyUser> GetOverallUserRights(string userId);
    Task<List<CompanyUser>> GetUsersWithAdminRight(string userId);
    Task<List<CompanyUser>> GetUsersWithPickupRight(string userId);
    Task<bool> RemoveUserFromCompany(string companyId, string userId);
}
