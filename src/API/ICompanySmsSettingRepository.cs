/*
 * Contract for reading a company's SMS setting by company id and updating it.
 */
using Valsadex.Domain.Models;

namespace Valsadex.Data.API;

public interface ICompanySmsSettingRepository
{
    Task<CompanySmsSetting> GetByCompanyId(string id);
    Task<CompanySmsSetting> Update(CompanySmsSetting companysmssetting);
}
