using MongoServer;
using Valsadex.Data.Mongo.Configuration;
using Xunit;

// The tests share one database, and some clear a collection first: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valsadex.Data.Mongo.Tests;

/// <summary>
/// The stand-in MongoDB server, started in the test process on a free port, and the context on it.
/// The context's client and database are static, so the first settings are those of every test.
/// </summary>
public static class Database
{
    private static readonly StandInMongoServer server = new(0);

    public static readonly DatabaseSettings Settings = new()
    {
        ConnectionString = $"mongodb://127.0.0.1:{server.Port}",
        DatabaseName = "valsadex-tests",
        EnableQueryLogs = true
    };

    public static readonly MongoDBContext Context = new(Settings);

    /// <summary>
    /// A value of the calling test's own, so that tests don't see each other's data.
    /// </summary>
    public static string NewId() => Guid.NewGuid().ToString();
}
