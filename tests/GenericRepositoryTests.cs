/*
 * Drives the generic repository operations through CarRepository, built on the shared context. It
 * checks how the context names collections, stores ids and logs commands. It covers the create,
 * read, update and delete helpers on the Car collection. It also checks that driver failures
 * surface as DatabaseException. Tests that clear the Car collection rely on the assembly's
 * disabled parallelization, since the company tests also write cars.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Valsadex.Common.Exceptions.Database;
using Valsadex.Domain.Models;
using Xunit;

namespace Valsadex.Data.Mongo.Tests;

public class GenericRepositoryTests
{
    private readonly CarRepository cars = new(Database.Context);

    [Fact]
    public async Task Context_uses_the_named_database_the_conventions_and_logs_each_command()
    {
        var collection = Database.Context.DbCollection<Car>();
        // The collection is named after the entity type alone, inside the database given in
        // Settings.
        Assert.Equal($"{Database.Settings.DatabaseName}.Car", collection.CollectionNamespace.FullName);

        var car = await cars.Add(new Car { Color = "logged" });
        // Reads the raw document past the typed mapping, so the check sees the stored form: the
        // string Id is held in _id as an ObjectId.
        var stored = await collection.Database.GetCollection<BsonDocument>("Car").Find(new BsonDocument("Color", "logged")).SingleAsync();
        Assert.Equal(ObjectId.Parse(car.Id), stored["_id"]);

        // Console output is captured to read the query log that EnableQueryLogs enables. The
        // finally block restores the writer, so a failing query cannot leave later tests writing
        // into this StringWriter.
        var output = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            await cars.GetAllByColor("logged");
        }
        finally
        {
            Console.SetOut(output);
        }
        // The log entry names the command and then shows it serialized, so the Color filter
        // appears verbatim.
        Assert.Contains("find: { \"find\" : \"Car\", \"filter\" : { \"Color\" : \"logged\" }", log.ToString());
    }

    [Fact]
    public async Task Create_and_read_operations_store_stamp_filter_sort_and_project()
    {
        await cars.DeleteAllByCriteria(_ => true);
        await cars.Add(new List<Car> { new() { Color = "blue" }, new() { Color = "yellow" }, new() { Color = "blue" } });
        // The pause puts red's creation strictly after the first three cars, and GetLast is later
        // expected to return red.
        await Task.Delay(5);
        var red = await cars.Add(new Car { Color = "red" });

        Assert.NotEqual(default, red.CreatedDate);
        Assert.Equal("red", (await cars.GetById(red.Id)).Color);
        Assert.Equal("yellow", (await cars.Get(c => c.Color == "yellow")).Color);
        Assert.Equal(2, (await cars.GetAll(c => c.Color == "blue")).Count);
        var sorted = await cars.GetAll(_ => true, Builders<Car>.Sort.Descending(c => c.Color));
        // A descending string sort on Color, so yellow, red, blue, blue.
        Assert.Equal(new[] { "yellow", "red", "blue", "blue" }, sorted.Select(c => c.Color));
        var projected = await cars.GetAll(c => c.Color == "red", Builders<Car>.Projection.Include(c => c.Color));
        // The projection keeps only Color plus _id, so Id is still filled while CreatedDate stays
        // at its default.
        Assert.Equal((red.Id, default(DateTime)), (projected.Single().Id, projected.Single().CreatedDate));
        Assert.Equal("red", (await cars.GetLast(_ => true)).Color);
        // With Color as the ordering key the result is yellow, the greatest colour, not red, the
        // newest car.
        Assert.Equal("yellow", (await cars.GetLastRecord(_ => true, c => c.Color)).Color);
        // Distinct values come back in no set order, so they are sorted before comparing.
        Assert.Equal(new[] { "blue", "red", "yellow" }, (await cars.GetAllDistincValues(c => c.Color, _ => true)).Order());
        Assert.Equal(2, await cars.GetCountByCriteria(c => c.Color == "blue"));
        Assert.Equal(0, await cars.GetCountByCriteria(c => c.Color == "green"));
        var colour = Builders<Car>.Projection.Expression(c => c.Color);
        // The projection maps each car to its Color, so these calls return strings rather than
        // cars.
        Assert.Equal("red", await cars.GetObjectByProjection(c => c.Id == red.Id, colour));
        Assert.Equal(2, (await cars.GetObjectsByProjection(Builders<Car>.Filter.Eq(c => c.Color, "blue"), colour)).Count);
        Assert.Equal("red", await cars.GetSinglePropertyValue(c => c.Id == red.Id, c => c.Color));
    }

    [Fact]
    public async Task Update_and_delete_operations_change_the_matching_documents()
    {
        await cars.DeleteAllByCriteria(_ => true);
        var car = await cars.Add(new Car { Color = "red" });
        car.Color = "blue";
        await cars.Update(car);
        Assert.Equal("blue", (await cars.GetById(car.Id)).Color);

        // When nothing matches the filter, a car is inserted. When one matches, it is replaced
        // under the same Id, so the black car becomes white.
        await cars.ReplaceOrInsert(c => c.Color == "black", new Car { Color = "black" });
        var black = await cars.Get(c => c.Color == "black");
        await cars.ReplaceOrInsert(c => c.Color == "black", new Car { Color = "white" });
        Assert.Equal("white", (await cars.GetById(black.Id)).Color);

        // Three update forms run in a chain: by expression, by filter definition, and by a single
        // field value.
        await cars.Update(c => c.Color == "white", Builders<Car>.Update.Set(c => c.Color, "grey"));
        await cars.Update(Builders<Car>.Filter.Eq(c => c.Color, "grey"), Builders<Car>.Update.Set(c => c.Color, "silver"));
        await cars.Update(c => c.Id == car.Id, c => c.Color, "green");
        // Only two cars exist at this point: the first car, now green, and the former black car,
        // now silver.
        Assert.Equal(new[] { "green", "silver" }, (await cars.GetAll(_ => true, Builders<Car>.Sort.Ascending(c => c.Color))).Select(c => c.Color));

        // UpdateAll changes every match, so both cars become pink, and an empty filter likewise
        // reaches both.
        await cars.UpdateAll(c => c.Color != "none", Builders<Car>.Update.Set(c => c.Color, "pink"));
        Assert.Equal(2, await cars.GetCountByCriteria(c => c.Color == "pink"));
        await cars.UpdateAll(Builders<Car>.Filter.Empty, Builders<Car>.Update.Set(c => c.Color, "teal"));
        Assert.Equal(2, await cars.GetCountByCriteria(c => c.Color == "teal"));

        // One batch inserts a new navy car and recolours the former black car, which gives two
        // navy cars.
        await cars.BultWrite(new WriteModel<Car>[]
        {
            new InsertOneModel<Car>(new Car { Color = "navy" }),
            new UpdateOneModel<Car>(Builders<Car>.Filter.Eq(c => c.Id, black.Id), Builders<Car>.Update.Set(c => c.Color, "navy"))
        });
        Assert.Equal(2, await cars.GetCountByCriteria(c => c.Color == "navy"));

        // Unsetting the field makes it read back as null.
        await cars.RemoveValue(c => c.Id == car.Id, c => c.Color);
        Assert.Null((await cars.GetById(car.Id)).Color);

        // Deletes just one of the two navy cars.
        await cars.DeleteOneByCriteria(c => c.Color == "navy");
        Assert.Equal(1, await cars.GetCountByCriteria(c => c.Color == "navy"));
        // Returns true when something was deleted, and false on the repeat when nothing matched.
        Assert.True(await cars.DeleteAllByCriteria(c => c.Color == "navy"));
        Assert.False(await cars.DeleteAllByCriteria(c => c.Color == "navy"));
        await cars.DeleteById(car.Id);
        // A missing id gives null rather than an exception.
        Assert.Null(await cars.GetById(car.Id));
    }

    [Fact]
    public async Task Failures_come_out_as_DatabaseException_naming_operation_and_entity()
    {
        var car = await cars.Add(new Car { Color = "red" });

        // Reusing an existing Id fails as a duplicate key. The driver's MongoWriteException is
        // wrapped along with the operation and entity names.
        var duplicate = await Assert.ThrowsAsync<DatabaseException>(() => cars.Add(new Car { Id = car.Id, Color = "red" }));
        Assert.Equal(("Add", "Car"), (duplicate.Operation, duplicate.EntityName));
        Assert.IsType<MongoWriteException>(duplicate.InnerException);

        // An id that isn't a valid ObjectId fails on the read and is reported under operation Get.
        var badId = await Assert.ThrowsAsync<DatabaseException>(() => cars.GetById("not-an-object-id"));
        Assert.Equal(("Get", "Car"), (badId.Operation, badId.EntityName));
    }
}
