/*
 * Contract for postal codes: all of them, those of one municipality, and the municipality names in
 * order.
 */
using Valsadex.Domain.Models;

namespace Valsadex.Data.API;

public interface IPostNumberRepository
{
    Task<List<PostNumber>> GetAll();
    Task<List<PostNumber>> GetAllByKummuneNavn(string kommuneNavn);
    Task<List<string>> GetAllOrderedKummuneNavn();
}
