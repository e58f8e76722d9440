/*
 * Runs the pickup-side repositories on the shared context: order images, issue messages, order
 * logs, orders, pickup groups, pickup images and routes. Most tests key their data with fresh
 * NewId values. The tests that read a whole collection delete every document in it first. The
 * orders and routes tests take one set of records through a chain of updates, so each assertion
 * depends on the calls before it.
 */
using Valsadex.Data.API.Models;
using Valsadex.Domain.Models;
using Xunit;

namespace Valsadex.Data.Mongo.Tests;

public class PickupRepositoryTests
{
    [Fact]
    public async Task Order_images_are_listed_and_found_by_order()
    {
        var images = new OrderImageRepository(Database.Context);
        await images.DeleteAllByCriteria(_ => true);
        string order = Database.NewId();
        // Two of the three images share one order id; the third belongs to another order.
        await images.Add(new List<OrderImage> { new() { OrderId = order }, new() { OrderId = Database.NewId() }, new() { OrderId = order } });

        Assert.Equal(3, (await images.GetAll()).Count);
        Assert.Equal(2, (await images.GetByOrderId(order)).Count);
    }

    [Fact]
    public async Task Issue_messages_are_found_by_order_and_the_latest_is_the_newest()
    {
        var messages = new OrderIssueMessageRepository(Database.Context);
        string order = Database.NewId();
        await messages.Add(new OrderIssueMessage { OrderId = order });
        // The pause gives latest a strictly later creation time. The message added next belongs to
        // a different order and must not be picked.
        await Task.Delay(5);
        var latest = await messages.Add(new OrderIssueMessage { OrderId = order });
        await messages.Add(new OrderIssueMessage { OrderId = Database.NewId() });

        Assert.Equal(2, (await messages.GetAllByOrderId(order)).Count);
        Assert.Equal(latest.Id, (await messages.GetLatest(order)).Id);
    }

    [Fact]
    public async Task Order_logs_are_found_by_order()
    {
        var logs = new OrderLogRepository(Database.Context);
        string order = Database.NewId();
        await logs.Add(new List<OrderLog> { new() { PickupOrderId = order }, new() { PickupOrderId = order }, new() { PickupOrderId = Database.NewId() } });

        Assert.Equal(2, (await logs.GetAllByOrderId(order)).Count);
    }

    [Fact]
    public async Task Orders_move_through_routes_companies_and_statuses()
    {
        var orders = new OrdersRepository(Database.Context);
        // Clears all orders, because GetAll and the status queries read across the whole
        // collection.
        await orders.DeleteAllByCriteria(_ => true);
        string company = Database.NewId(), route = Database.NewId(), otherCompany = Database.NewId();
        var first = await orders.Add(new PickupOrder { PickupCompanyId = company, Status = PickupOrderStatus.New });
        var second = await orders.Add(new PickupOrder { PickupCompanyId = company, Status = PickupOrderStatus.New });
        var unrouted = await orders.Add(new PickupOrder { PickupCompanyId = company, Status = PickupOrderStatus.New });

        await orders.UpdatePickupRoute(first.Id, route, PickupOrderStatus.Planned);
        await orders.UpdatePickupRoute(second.Id, route, PickupOrderStatus.Planned);
        // Each item carries only an Id and OrderInRoute, giving second position 1 and first
        // position 2.
        await orders.UpdateOrderInRoute(new List<PickupOrder> { new() { Id = first.Id, OrderInRoute = 2 }, new() { Id = second.Id, OrderInRoute = 1 } });

        Assert.Equal(3, (await orders.GetAll()).Count);
        // Route orders come back sorted by OrderInRoute, so second comes before first.
        Assert.Equal(new[] { second.Id, first.Id }, (await orders.GetAllByRouteId(route)).Select(o => o.Id));
        // The two orders on a route count as handled, and unrouted alone counts as unhandled.
        Assert.Equal(2, (await orders.GetAllHandledForCompany(company)).Count);
        Assert.Equal(unrouted.Id, (await orders.GetAllUnhandledForCompany(company)).Single().Id);
        Assert.Equal(2, (await orders.GetAllInStatus(PickupOrderStatus.Planned)).Count);
        Assert.Equal(unrouted.Id, (await orders.GetAllNotInStatus(PickupOrderStatus.Planned)).Single().Id);
        // The route overload narrows the search to that route, where neither order is New, so both
        // are returned.
        Assert.Equal(2, (await orders.GetAllNotInStatus(PickupOrderStatus.New, route)).Count);

        // This overload returns the status it has just set.
        Assert.Equal(PickupOrderStatus.PickedUp, await orders.UpdatePickupStatus(first.Id, PickupOrderStatus.PickedUp));
        // Detaches second from the route and resets it to New, which makes it the company's only
        // unhandled order once unrouted moves.
        await orders.RemovePickupRoute(route, second.Id, PickupOrderStatus.New);
        await orders.UpdateDefaultImage(first.Id, "image");
        // Moves first to otherCompany as New, and its route is expected to be cleared too.
        await orders.UpdatePickupCompany(first.Id, otherCompany, PickupOrderStatus.New);
        // The model overload sets company, status and route in one call, so unrouted joins the
        // route as Planned.
        await orders.UpdatePickupStatus(unrouted.Id, new OrderStatusUpdateModel { CompanyId = otherCompany, Status = PickupOrderStatus.Planned, PickupRouteId = route });

        var moved = await orders.GetById(first.Id);
        Assert.Equal((otherCompany, null, PickupOrderStatus.New, "image"), (moved.PickupCompanyId, moved.PickupRouteId, moved.Status, moved.DefaultImage));
        Assert.Equal(second.Id, (await orders.GetAllUnhandledForCompany(company)).Single().Id);
        Assert.Equal(unrouted.Id, (await orders.GetAllByRouteId(route)).Single().Id);
        Assert.Equal(PickupOrderStatus.Planned, (await orders.GetById(unrouted.Id)).Status);
    }

    [Fact]
    public async Task Pickup_groups_are_ordered_filtered_and_reordered()
    {
        var groups = new PickupGroupRepository(Database.Context);
        await groups.DeleteAllByCriteria(_ => true);
        // With no groups stored, the last order is 0 rather than an error.
        Assert.Equal(0, await groups.GetLastPickupGroupOrder());

        var first = await groups.Add(new PickupGroup { Order = 1, Enabled = true });
        // Enabled is left at its default, which the active lookup below treats as inactive.
        var disabled = await groups.Add(new PickupGroup { Order = 3 });
        var second = await groups.Add(new PickupGroup { Order = 2, Enabled = true });

        Assert.Equal(first.Id, (await groups.GetActiveGroupsByIDs(new[] { first.Id, disabled.Id })).Single().Id);
        // GetAll lists groups by Order, although they were added as 1, 3, 2.
        Assert.Equal(new[] { 1, 2, 3 }, (await groups.GetAll()).Select(g => g.Order));
        Assert.Equal(2, (await groups.GetByIDs(new[] { disabled.Id, second.Id })).Count);
        Assert.Equal(3, await groups.GetLastPickupGroupOrder());
        // Only orders strictly above 1, sorted by order: second (2), then disabled (3).
        Assert.Equal(new[] { second.Id, disabled.Id }, (await groups.GetOrderGreaterThan(1)).Select(g => g.Id));

        // Only Order is set, by Id: first becomes 5 and second becomes 4, so the listing turns
        // into disabled (3), second (4), first (5).
        await groups.UpdateGroupOrder(new List<PickupGroup> { new() { Id = first.Id, Order = 5 }, new() { Id = second.Id, Order = 4 } });
        Assert.Equal(new[] { disabled.Id, second.Id, first.Id }, (await groups.GetAll()).Select(g => g.Id));
    }

    [Fact]
    public async Task Pickup_images_use_the_generic_operations()
    {
        var images = new PickupImageRepository(Database.Context);
        // Pickup images use only the generic Add, GetById and DeleteById.
        var image = await images.Add(new PickupImage());
        Assert.Equal(image.Id, (await images.GetById(image.Id)).Id);

        await images.DeleteById(image.Id);
        Assert.Null(await images.GetById(image.Id));
    }

    [Fact]
    public async Task Routes_are_found_updated_and_pending_while_not_completed()
    {
        var routes = new PickupRouteRepository(Database.Context);
        string company = Database.NewId(), driver = Database.NewId(), otherCompany = Database.NewId();
        var completed = await routes.Add(new PickupRoute { CompanyId = company, Driver = driver, Status = PickupRouteStatus.Completed });
        // A completed route does not count as pending, while one added without a status does.
        Assert.False(await routes.HasPendingPickupRoutes(driver));
        var withoutStatus = await routes.Add(new PickupRoute { CompanyId = company, Driver = driver });
        Assert.True(await routes.HasPendingPickupRoutes(driver));

        Assert.Equal(2, (await routes.GetByCompanyId(company)).Count);
        Assert.Equal(completed.Id, (await routes.GetByIds(new[] { completed.Id })).Single().Id);

        var date = new DateTime(2026, 12, 24, 8, 0, 0, DateTimeKind.Utc);
        // Update takes the new values, the company and the id to change. The result carries that
        // Id and company along with the new description and date.
        var updated = await routes.Update(new PickupRoute { Description = "Morning", PickupDate = date, Driver = driver }, otherCompany, withoutStatus.Id);
        Assert.Equal((withoutStatus.Id, "Morning", date, otherCompany), (updated.Id, updated.Description, updated.PickupDate, updated.CompanyId));

        // Pending follows the current status, and a route can move back from Completed to Planned.
        await routes.UpdateStatus(withoutStatus.Id, PickupRouteStatus.Completed);
        Assert.False(await routes.HasPendingPickupRoutes(driver));
        await routes.UpdateStatus(withoutStatus.Id, PickupRouteStatus.Planned);
        Assert.Equal(PickupRouteStatus.Planned, (await routes.GetById(withoutStatus.Id)).Status);
        Assert.True(await routes.HasPendingPickupRoutes(driver));
    }
}
