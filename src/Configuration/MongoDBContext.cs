/*
 * Builds one process-wide Mongo client and database on the first construction, registering
 * serialization conventions and the Entity class map before any collection is fetched. Every
 * instance, first or later, then starts its own client session on that shared client. Collections
 * are looked up by the entity type's simple name.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Driver;
using MongoDB.Driver.Core.Configuration;
using Valsadex.Domain.Models;

namespace Valsadex.Data.Mongo.Configuration;

public class MongoDBContext : IMongoDBContext
{
    public MongoDBContext(DatabaseSettings databaseSettings)
    {
      
        // One lock around the static setup, so contexts built at the same time run it once.
        lock (setupLock)
        if (mongoClient is null)
        {
            //Default mongo bool value is false, so setting IgnoreIfDefault only works for true properties
            string defaultConvetion = "IgnoreIfDefault";
            var defaultValueConvention = new ConventionPack {
                new IgnoreIfDefaultConvention(true)
            };

            // The filter matches every type, so members holding their default value are left out
            // of every serialized document.
            ConventionRegistry.Register(defaultConvetion, defaultValueConvention, p => true);


            string ignoreNonExistingElement = "IgnoreExtraElements";
            var ignoreNonExistingElementConvention = new ConventionPack {
                new IgnoreExtraElementsConvention(true)
            };
        
            // Stored fields that a class has no member for are skipped on read instead of failing
            // deserialization.
            ConventionRegistry.Register(ignoreNonExistingElement, ignoreNonExistingElementConvention, p => true);

            var clientSetting = MongoClientSettings.FromConnectionString(databaseSettings.ConnectionString);
            if (databaseSettings.EnableQueryLogs)
            {
                // Only when logging is on: each command's name and body are written to the console
                // as JSON as it starts.
                clientSetting.ClusterConfigurator = cb =>
                {
                    cb.Subscribe<MongoDB.Driver.Core.Events.CommandStartedEvent>(e =>
                {
                    Console.WriteLine($"{e.CommandName}: {e.Command.ToJson()}");
                });
                };
            }

            mongoClient = new MongoClient(clientSetting);

            Database = mongoClient.GetDatabase(databaseSettings.DatabaseName);

            // Kept inside the null check because registering a class map for the same type twice
            // throws. Id is a string in C# but stored as an ObjectId, and the generator fills an
            // empty Id with a new ObjectId string on insert.
            BsonClassMap.RegisterClassMap<Entity>(e =>
            {
                e.AutoMap();
                e.SetIgnoreExtraElements(true);
                e.MapIdProperty(u => u.Id)
                    .SetIdGenerator(MongoDB.Bson.Serialization.IdGenerators.StringObjectIdGenerator.Instance)
                    .SetSerializer(new StringSerializer(MongoDB.Bson.BsonType.ObjectId));
            });

            Database = mongoClient.GetDatabase(databaseSettings.DatabaseName);
        }

        // Outside the setup block, so each context gets a separate session from the shared client.
        Session = mongoClient.StartSession();
    }

    private static readonly object setupLock = new();
    /// <summary>
    /// Static, so all contexts share it; it is set once under setupLock and never reset.
    /// </summary>
    private static IMongoClient? mongoClient { get; set; }
    internal static IMongoDatabase? Database { get; private set; }
    public IClientSessionHandle? Session { get; private set; }


    public IMongoCollection<T> DbCollection<T>() where T : Entity
    {
        // The collection name is the type's simple name, e.g. PostNumber reads from the collection
        // "PostNumber".
        string nameOfTheCollection = typeof(T).Name;
        return Database.GetCollection<T>(nameOfTheCollection);
    }
}
