// Stores a company with two users, a route with its orders, and a company's postal codes through the
// library, and prints what it reads back. Usage: dotnet run --project example -- <connection string>
using Valsadex.Data.Mongo;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;

// The first command-line argument is the connection string; without one, the example connects to a
// server on the local machine at port 27017.
var context = new MongoDBContext(new DatabaseSettings
{
    ConnectionString = args.Length > 0 ? args[0] : "mongodb://127.0.0.1:27017",
    DatabaseName = "valsadex-example"
});

// The returned company's Id is used by every membership, route, order and postal-code record that
// follows.
var company = await new CompanyRepository(context).Add(new Company { Name = "Nordic Pickups" });
var members = new CompanyUserRespoitory(context);
var users = new UserRepository(context);
// Two users: kari is made company admin and ola is not, and both get pickup rights.
foreach (var (name, isAdmin) in new[] { ("kari", true), ("ola", false) })
{
    var user = await users.Add(new User { UserName = name, Password = "secret", IsUser = true });
    await members.Add(new CompanyUser { CompanyId = company.Id, UserId = user.Id });
    // Rights are set after the membership is added, found by company id and user id.
    await members.ChangeAdminRights(company.Id, user.Id, isAdmin);
    await members.ChangePickupUserRights(company.Id, user.Id, true);
}
Console.WriteLine($"Company {company.Name} ({company.Id}):");
foreach (var member in await members.GetByCompanyId(company.Id))
{
    var user = await users.GetById(member.UserId);
    Console.WriteLine($"  {user.UserName}: admin {member.IsCompanyAdmin}, pickup {member.IsPickupUser}");
}

var route = await new PickupRouteRepository(context).Add(new PickupRoute { CompanyId = company.Id, Description = "Morning round", PickupDate = DateTime.Today });
var orders = new OrdersRepository(context);
var stops = new List<PickupOrder>();
// The counter runs 3, 2, 1, so the first order created takes stop 3 and the last takes stop 1.
for (int stop = 3; stop >= 1; stop--)
{
    var order = await orders.Add(new PickupOrder { PickupCompanyId = company.Id, Status = PickupOrderStatus.New });
    // Each new order is put on the route with status Planned.
    await orders.UpdatePickupRoute(order.Id, route.Id, PickupOrderStatus.Planned);
    // These entries carry only an Id and an OrderInRoute, and they go to UpdateOrderInRoute
    // together after the loop.
    stops.Add(new PickupOrder { Id = order.Id, OrderInRoute = stop });
}
await orders.UpdateOrderInRoute(stops);
Console.WriteLine($"Route {route.Description} ({route.Id}):");
foreach (var order in await orders.GetAllByRouteId(route.Id))
{
    Console.WriteLine($"  stop {order.OrderInRoute}: order {order.Id}, {order.Status}");
}

var postNumbers = new CompanyPostNumberRepository(context);
// Code 0150 is added first with category G, and then again with category P next to 5003, so the
// printed count and list show how a repeated code for one company is stored.
await postNumbers.Add(company.Id, new List<CompanyPostNumber> { new() { Postnummer = "0150", Kategori = "G", KommuneNavn = "Oslo" } });
await postNumbers.Add(company.Id, new List<CompanyPostNumber>
{
    new() { Postnummer = "0150", Kategori = "P", KommuneNavn = "Oslo" },
    new() { Postnummer = "5003", Kategori = "G", KommuneNavn = "Bergen" }
});
Console.WriteLine($"Postal codes ({await postNumbers.CountByCompanyId(company.Id)}):");
foreach (var postNumber in await postNumbers.GetAllByCompanyId(company.Id))
{
    Console.WriteLine($"  {postNumber.Postnummer} {postNumber.KommuneNavn}, category {postNumber.Kategori}");
}
