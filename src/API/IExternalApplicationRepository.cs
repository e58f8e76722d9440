/*
 * Contract for finding an external application by its id and secret key.
 */
using Valsadex.Domain.Models;

namespace Valsadex.Data.API;

public interface IExternalApplicationRepository
{
    Task<ExternalApplication> GetByCredentials(string id, string secretKey);
}
