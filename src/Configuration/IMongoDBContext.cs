/*
 * Contract for a context exposing a client session and one collection per entity type.
 */
using MongoDB.Driver;
using Valsadex.Domain.Models;

namespace Valsadex.Data.Mongo.Configuration;

public interface IMongoDBContext {
    IClientSessionHandle Session{get;}

    IMongoCollection<T> DbCollection<T>() where T: Entity;
}
