/*
 * Contract for storing one security code per mobile number and reading it back.
 */
using Valsadex.Domain.Models;

namespace Valsadex.Data.API;

public interface ISecurityCodeRespository
{
    Task CreateOrUpdateByMobile(SecurityCode securityCode);
    Task<SecurityCode> GetSecurityCodeByMobile(string mobileNumber);
}
