/*
 * Looks up User documents by several keys through GenericRepository, excluding Password from the
 * projection on most reads so that field comes back unset. Update blanks the password on the
 * returned object, and the super-user toggle writes one field then reads it back.
 */
using MongoDB.Driver;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;
using Valsadex.Data.API;

namespace Valsadex.Data.Mongo;

public class UserRepository : GenericRepository<User>, IUserRepository
{
    public UserRepository(IMongoDBContext dbContext)
     : base(dbContext)
    { }

   public Task<User> GetByCredentials(string username, string password)
    {
          var projection = Builders<User>.Projection.Exclude(u => u.Password);
          // Password is compared by plain string equality inside the query, then excluded from the
          // returned document.
          return Get(u => u.UserName.Equals(username) && u.Password.Equals(password), projection);
    } 

    public  Task<User> GetByEmail(string email)
    {
        var projection = Builders<User>.Projection.Exclude(u => u.Password);
        return Get(u => u.Email.Equals(email), projection);
    }
    public  Task<User> GetByEmailCredentials(string email, string password)
    {
        var projection = Builders<User>.Projection.Exclude(u => u.Password);
        return Get(u => u.Email.Equals(email) && u.Password.Equals(password), projection);
    }
    public Task<User> GetByMobileNumber(string mobileNumber)
    {
        var projection = Builders<User>.Projection.Exclude(u => u.Password);
        return Get(u => u.Mobile.Equals(mobileNumber), projection);
   }

   public Task<List<User>> GetUsersInList(IEnumerable<string> ids)
    {
        var projection = Builders<User>.Projection.Exclude(u => u.Password);
        // Contains on the local ids becomes a server-side $in on Id; an empty ids matches no
        // users.
        return GetAll(u => ids.Contains(u.Id), projection);
    }

     public Task<List<User>> GetRegisteredUsersNotInList(IEnumerable<string> ids)
    {
        var projection = Builders<User>.Projection.Exclude(u => u.Password);
        // Negated $in: users whose Id is outside ids and whose IsUser is true; an empty ids
        // matches all such users.
        return GetAll(u => !ids.Contains(u.Id) && u.IsUser, projection);
    }

    public async override Task<User> Update(User user)
    {
        await base.Update(user);
        // Cleared after saving, so the caller's own object no longer holds the password it just
        // wrote.
        user.Password = string.Empty;
        return user;
    }

    public Task<List<User>> GetAll()
    {
        var projection = Builders<User>.Projection.Exclude(u => u.Password);
        return base.GetAll(_ => true, projection);
    }
     
    /// <summary>
    /// Overrides the base lookup so the password is projected out here too.
    /// </summary>
    public override Task<User> GetById(string id)
    {
          var projection = Builders<User>.Projection.Exclude(u => u.Password);
          return base.Get(u => u.Id.Equals(id), projection);
    } 

      public async Task<bool> UpdateSuperUserPrivilage(string userId, bool isSuperUser)
    {
        // Sets only IsSuperUser on the matching document, then reads that field back so the caller
        // gets the stored value rather than the requested one.
        await base.Update(u => u.Id.Equals(userId), u => u.IsSuperUser, isSuperUser);

        bool newValue = await GetSinglePropertyValue(u => u.Id.Equals(userId), u => u.IsSuperUser);

        return newValue;

    } 

    public Task<List<User>> GetAllSuperUsers()
    {
        var projection = Builders<User>.Projection.Exclude(u => u.Password);
        return base.GetAll(u => u.IsSuperUser, projection);
    }
}
