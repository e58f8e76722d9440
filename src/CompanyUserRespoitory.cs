/*
 * Manages company memberships, where each CompanyUser record ties one user to one company with an
 * admin flag and a pickup flag. Rights changes write one flag for the user-company pair and then
 * read it back, so the caller gets the stored value. GetOverallUserRights merges the two flags
 * across all of a user's memberships into one object.
 */
using MongoDB.Driver;
using Valsadex.Data.API;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valsadex.Data.Mongo
{
    public class CompanyUserRespoitory : GenericRepository<CompanyUser>, ICompanyUserRespoitory
    {

        public CompanyUserRespoitory(IMongoDBContext dbContext) : base(dbContext) { }

        public async Task<bool> ChangeAdminRights(string companyId, string userId, bool isAdmin)
        {
            // Both steps use the same user and company filter; the returned bool is the flag as
            // re-read after the update, not the requested value.
            await Update(u => u.UserId.Equals(userId) && u.CompanyId.Equals(companyId), u => u.IsCompanyAdmin, isAdmin);

            return await GetSinglePropertyValue(u => u.UserId.Equals(userId) && u.CompanyId.Equals(companyId), u => u.IsCompanyAdmin);
        }

        public async Task<bool> ChangePickupUserRights(string companyId, string userId, bool isPickupUser)
        {
            await Update(u => u.UserId.Equals(userId) && u.CompanyId.Equals(companyId), u => u.IsPickupUser, isPickupUser);

            return await GetSinglePropertyValue(u => u.UserId.Equals(userId) && u.CompanyId.Equals(companyId), u => u.IsPickupUser);
        }

        public Task<List<CompanyUser>> GetAdminsByCompanyId(string companyId)
        {
            return GetAll(u => u.CompanyId.Equals(companyId) && u.IsCompanyAdmin);
        }

        public Task<List<CompanyUser>> GetAllByUserId(string userId)
        {
            return GetAll(u => u.UserId.Equals(userId));
        }

        public Task<CompanyUser> GetByCompanyId(string companyId, string userId)
        {
            return Get(u => u.UserId.Equals(userId) && u.CompanyId.Equals(companyId));
        }

        public Task<List<CompanyUser>> GetByCompanyId(string companyId)
        {
            return GetAll(u => u.CompanyId.Equals(companyId));
        }

        public async Task<CompanyUser> GetOverallUserRights(string userId)
        {
            // Including just the two flags means the objects returned below are not full
            // membership records.
            var projectionDefinition = Builders<CompanyUser>.Projection.Include(u => u.IsCompanyAdmin).Include(u => u.IsPickupUser);

            var adminUser = await Get(u => u.UserId.Equals(userId) && u.IsCompanyAdmin, projectionDefinition);

            var pickupUser = await Get(u => u.UserId.Equals(userId) && u.IsPickupUser, projectionDefinition);


            // Each flag comes from any membership that has it. Example: admin in company A and
            // pickup user in company B gives one object with both flags true; a user with neither
            // flag gets a new CompanyUser with default values.
            if(adminUser == null)
            {
                if(pickupUser == null)
                {
                    return new CompanyUser();
                }

                return pickupUser;
            }
            else if(pickupUser == null)
            {
                return adminUser;
            }
            adminUser.IsPickupUser = pickupUser.IsPickupUser;

            return adminUser;
        }

        public Task<List<CompanyUser>> GetUsersWithAdminRight(string userId)
        {
            return GetAll(u => u.IsCompanyAdmin && u.UserId.Equals(userId));
        }

        public Task<List<CompanyUser>> GetUsersWithPickupRight(string userId)
        {
            return GetAll(u => u.IsPickupUser && u.UserId.Equals(userId));
        }

        /// <summary>
        /// Returns the base deletion's bool result for this user-company pair.
        /// </summary>
        public Task<bool> RemoveUserFromCompany(string companyId, string userId)
        {
            return DeleteAllByCriteria(u => u.CompanyId.Equals(companyId) && u.UserId.Equals(userId));
        }
    }
}
