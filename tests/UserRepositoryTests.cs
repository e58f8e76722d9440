/*
 * Checks the user-side repositories: security codes kept one per mobile number, and user lookups
 * that return no passwords. The users test clears the User collection first, because it reads all
 * users and all super users.
 */
using Valsadex.Domain.Models;
using Xunit;

namespace Valsadex.Data.Mongo.Tests;

public class UserRepositoryTests
{
    [Fact]
    public async Task Security_code_is_created_then_updated_by_mobile()
    {
        var codes = new SecurityCodeRespository(Database.Context);
        string mobile = Database.NewId();
        await codes.CreateOrUpdateByMobile(new SecurityCode { Mobile = mobile, OTP = "1111" });
        // The second call replaces the OTP in the same document rather than adding another, so the
        // count for the mobile stays 1.
        await codes.CreateOrUpdateByMobile(new SecurityCode { Mobile = mobile, OTP = "2222" });

        Assert.Equal("2222", (await codes.GetSecurityCodeByMobile(mobile)).OTP);
        Assert.Equal(1, await codes.GetCountByCriteria(c => c.Mobile == mobile));
    }

    [Fact]
    public async Task Users_are_found_without_their_password()
    {
        var users = new UserRepository(Database.Context);
        await users.DeleteAllByCriteria(_ => true);
        var ann = await users.Add(new User { UserName = "ann", Password = "pw", Email = "ann@example.com", Mobile = "111", IsUser = true });
        var bob = await users.Add(new User { UserName = "bob", Password = "pw", Email = "bob@example.com", Mobile = "222", IsUser = true });
        var guest = await users.Add(new User { UserName = "guest", Password = "pw" });

        var found = new[]
        {
            await users.GetByCredentials("ann", "pw"), await users.GetByEmail("ann@example.com"),
            await users.GetByEmailCredentials("ann@example.com", "pw"), await users.GetByMobileNumber("111"), await users.GetById(ann.Id)
        };
        // Every lookup returns ann with Password null, so passwords are left out of the results.
        Assert.All(found, u => Assert.Equal((ann.Id, null), (u.Id, u.Password)));
        Assert.Null(await users.GetByCredentials("ann", "wrong"));
        // The ids are given as bob, ann but come back as ann, bob.
        Assert.Equal(new[] { ann.Id, bob.Id }, (await users.GetUsersInList(new[] { bob.Id, ann.Id })).Select(u => u.Id));
        // guest was added without IsUser and is not returned, while ann is excluded by the list.
        Assert.Equal(bob.Id, (await users.GetRegisteredUsersNotInList(new[] { ann.Id })).Single().Id);
        Assert.All(await users.GetAll(), u => Assert.Null(u.Password));

        guest.Email = "guest@example.com";
        // Update returns Password empty, yet the stored password is kept, since the credential
        // lookup with the old password still finds guest.
        Assert.Equal(string.Empty, (await users.Update(guest)).Password);
        Assert.Equal(guest.Id, (await users.GetByEmailCredentials("guest@example.com", "pw")).Id);

        // Returns true once the flag is set, and bob is then the only super user.
        Assert.True(await users.UpdateSuperUserPrivilage(bob.Id, true));
        Assert.Equal(bob.Id, (await users.GetAllSuperUsers()).Single().Id);
    }
}
