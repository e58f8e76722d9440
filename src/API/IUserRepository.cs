/*
 * Contract for users: finding one by credentials, email, mobile number or id, listing users inside
 * or outside an id list, and updating a user or the super-user flag.
 */
using Valsadex.Domain.Models;

namespace Valsadex.Data.API;

public interface IUserRepository
{
    Task<User> GetByCredentials(string username, string password);
    Task<User> GetByEmail(string email);
    Task<User> GetByEmailCredentials(string email, string password);
    Task<User> GetByMobileNumber(string mobileNumber);
    Task<List<User>> GetUsersInList(IEnumerable<string> ids);
    Task<List<User>> GetRegisteredUsersNotInList(IEnumerable<string> ids);
    Task<User> Update(User user);
    Task<List<User>> GetAll();
    Task<User> GetById(string id);
    Task<bool> UpdateSuperUserPrivilage(string userId, bool isSuperUser);
    Task<List<User>> GetAllSuperUsers();
}
