/*
 * Contract for reading companies, either all of them or those with given ids.
 */
using Valsadex.Domain.Models;

namespace Valsadex.Data.API;

public interface ICompanyRepository
{
    Task<List<Company>> GetAll();
    Task<List<Company>> GetAllByIds(IEnumerable<string> ids);
}
