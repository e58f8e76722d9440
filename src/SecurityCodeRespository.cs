/*
 * Keeps one SecurityCode per mobile number, replacing or inserting by Mobile, and fetches it back
 * by Mobile.
 */
using MongoDB.Driver;
using Valsadex.Data.API;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;

namespace Valsadex.Data.Mongo;

public class SecurityCodeRespository: GenericRepository<SecurityCode>, ISecurityCodeRespository
{
    public SecurityCodeRespository(IMongoDBContext dbContext)
    : base(dbContext)
    {}

    public Task CreateOrUpdateByMobile(SecurityCode securityCode)
    {
        // Only Mobile, OTP and Expiry are copied into a new object, so other properties of the
        // argument are not passed on.
        return ReplaceOrInsert(e => e.Mobile.Equals(securityCode.Mobile) , new SecurityCode{
                Mobile = securityCode.Mobile,
                OTP = securityCode.OTP,
                Expiry = securityCode.Expiry
        });
    }
    public Task<SecurityCode> GetSecurityCodeByMobile(string mobileNumber)
    {
        return Get(c => c.Mobile.Equals(mobileNumber));
    }
}
