/*
 * Contract for a company's postal codes: counting and listing them, adding a list for one company,
 * and listing entries for one postal code.
 */
using Valsadex.Domain.Models;

namespace Valsadex.Data.API;

public interface ICompanyPostNumberRepository
{
    Task<long> CountByCompanyId(string companyId);
    Task<List<CompanyPostNumber>> GetAllByCompanyId(string companyId);
    Task Add(string companyId, List<CompanyPostNumber> companyPostNumbers);
    Task<List<CompanyPostNumber>> GetAllByCompanyPostNumber(string postNumber);
}
