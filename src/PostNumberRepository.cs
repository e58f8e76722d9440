/*
 * Reads PostNumber documents via GenericRepository: all of them, those matching one KommuneNavn
 * sorted by KommuneNummer, or the distinct KommuneNavn values.
 */
using MongoDB.Driver;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;
using Valsadex.Data.API;
using System.Linq.Expressions;

namespace Valsadex.Data.Mongo;

public class PostNumberRepository : GenericRepository<PostNumber>, IPostNumberRepository
{
    public PostNumberRepository(IMongoDBContext dbContext)
     : base(dbContext)
    { }

    public Task<List<PostNumber>> GetAll()
    {
         return GetAll(_ => true);
    }

    public Task<List<PostNumber>> GetAllByKummuneNavn(string kommuneNavn)
    {
        var sort = Builders<PostNumber>.Sort.Ascending(p => p.KommuneNummer);
        // Exact string equality on KommuneNavn, evaluated in the query.
        return GetAll(c => c.KommuneNavn.Equals(kommuneNavn), sort);
    }

    public async Task<List<string>> GetAllOrderedKummuneNavn()
    {
        var KummuneNavns = await GetAllDistincValues(p => p.KommuneNavn, _ => true);
        // Sorting happens in memory after the distinct values arrive, using the default string
        // comparer.
        return KummuneNavns.OrderBy(k => k).ToList();
    }
}
