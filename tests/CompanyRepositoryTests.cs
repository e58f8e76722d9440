/*
 * Runs the company-side Mongo repositories against the shared Database.Context: cars, companies,
 * company–pickup-group links, company postal codes, post numbers, SMS settings, memberships and
 * external applications. Each test builds its repository on that one context. It keeps its data
 * apart either by keying it with fresh Database.NewId values or by first deleting every document
 * in a collection it reads in full. The assertions fix the ordering, duplicate handling and
 * matching rules that callers of these repositories depend on.
 */
using Valsadex.Data.API;
using Valsadex.Domain.Models;
using Xunit;

namespace Valsadex.Data.Mongo.Tests;

public class CompanyRepositoryTests
{
    [Fact]
    public async Task Cars_are_found_by_exact_colour()
    {
        var cars = new CarRepository(Database.Context);
        string colour = Database.NewId();
        // The middle car's colour is the upper-cased form of the lower-case GUID text.
        // GetAllByColor is expected to match exactly, so only the two identical copies count.
        await cars.Add(new List<Car> { new() { Color = colour }, new() { Color = colour.ToUpperInvariant() }, new() { Color = colour } });

        Assert.Equal(2, (await cars.GetAllByColor(colour)).Count);
    }

    [Fact]
    public async Task Companies_are_listed_by_name_and_found_by_ids()
    {
        var companies = new CompanyRepository(Database.Context);
        // Clears the whole Company collection, because GetAll below lists every company and any
        // leftovers would break the exact three-name sequence.
        await companies.DeleteAllByCriteria(_ => true);
        // Inserted as Beta, Alpha, Gamma so that the sorted result checked below differs from
        // insertion order.
        var beta = await companies.Add(new Company { Name = "Beta" });
        var alpha = await companies.Add(new Company { Name = "Alpha" });
        var gamma = await companies.Add(new Company { Name = "Gamma" });

        Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, (await companies.GetAll()).Select(c => c.Name));
        // The ids are passed as gamma then alpha but expected back as alpha then gamma, so the
        // result order does not follow the order of the ids given.
        Assert.Equal(new[] { alpha.Id, gamma.Id }, (await companies.GetAllByIds(new[] { gamma.Id, alpha.Id })).Select(c => c.Id));
        // An empty id list must give an empty result, not every company.
        Assert.Empty(await companies.GetAllByIds(Array.Empty<string>()));
    }

    [Fact]
    public async Task Pickup_groups_are_linked_to_companies_and_unlinked()
    {
        var links = new CompanyPickupGroupRepository(Database.Context);
        string company = Database.NewId(), other = Database.NewId(), group = Database.NewId(), shared = Database.NewId();
        await links.AddGroupTocompany(company, group);
        // The same link is added twice on purpose. The count of 3 below shows that duplicates are
        // stored as separate links rather than merged.
        await links.AddGroupTocompany(company, group);
        await links.AddGroupTocompany(company, shared);
        await links.AddGroupTocompany(other, shared);

        Assert.Equal(3, (await links.GetAllByCompanyId(company)).Count);
        // shared is linked to both companies, and the result lists them in the order the links
        // were added.
        Assert.Equal(new[] { company, other }, (await links.GetAllByGroupId(shared)).Select(l => l.CompanyId));
        Assert.Equal(3, await links.GetCompanyGroupCount(company));
        // Each group id is expected once across both companies, although group is linked twice and
        // shared belongs to two companies. Both sides are sorted, so only membership is compared.
        Assert.Equal(new[] { group, shared }.Order(), (await links.GetGroupsIdsByCompanyIds(new[] { company, other })).Order());

        // Removing the pair deletes both duplicate group links, which leaves shared as the
        // company's single link.
        await links.RemoveGroupFromCompany(company, group);
        Assert.Equal(shared, (await links.GetAllByCompanyId(company)).Single().GroupId);
    }

    [Fact]
    public async Task Postal_codes_are_updated_when_stored_and_inserted_when_new_in_one_call()
    {
        var postNumbers = new CompanyPostNumberRepository(Database.Context);
        string company = Database.NewId();
        await postNumbers.Add(company, new List<CompanyPostNumber> { new() { Postnummer = "2000", Kategori = "G" }, new() { Postnummer = "0150", Kategori = "G" } });
        // Results come sorted by Postnummer, as the later assertion shows, so this is the 0150
        // entry. Its Id must survive the second Add.
        var stored = (await postNumbers.GetAllByCompanyId(company)).First();

        // Mixes an existing code, 0150 with a new Kategori and KommuneNavn, and a new code, 1000.
        // The existing entry should be updated, the new one inserted, and 2000 left alone.
        await postNumbers.Add(company, new List<CompanyPostNumber> { new() { Postnummer = "0150", Kategori = "P", KommuneNavn = "Oslo" }, new() { Postnummer = "1000", Kategori = "G" } });

        var all = await postNumbers.GetAllByCompanyId(company);
        // Three codes rather than four, because 0150 was not duplicated. They are listed in text
        // order of Postnummer.
        Assert.Equal(new[] { "0150", "1000", "2000" }, all.Select(p => p.Postnummer));
        // all[0] is 0150 with its original Id, so it was updated in place, and it carries the
        // second call's values.
        Assert.Equal((stored.Id, "P", "Oslo"), (all[0].Id, all[0].Kategori, all[0].KommuneNavn));
        // The items were created without CompanyId or LastUpdatedDate, so Add must stamp both from
        // its arguments.
        Assert.All(all, p => Assert.Equal(company, p.CompanyId));
        Assert.All(all, p => Assert.NotEqual(default, p.LastUpdatedDate));
        Assert.Equal(3, await postNumbers.CountByCompanyId(company));
        // The lookup by code spans all companies, so Contains checks only for this test's company.
        Assert.Contains(await postNumbers.GetAllByCompanyPostNumber("1000"), p => p.CompanyId == company);
    }

    [Fact]
    public async Task Post_numbers_are_listed_by_municipality()
    {
        var postNumbers = new PostNumberRepository(Database.Context);
        // Clears the collection, because both GetAll and the municipality-name list read every
        // post number.
        await postNumbers.DeleteAllByCriteria(_ => true);
        await postNumbers.Add(new List<PostNumber>
        {
            new() { KommuneNavn = "Oslo", KommuneNummer = "0301" },
            new() { KommuneNavn = "Bergen", KommuneNummer = "4601" },
            new() { KommuneNavn = "Oslo", KommuneNummer = "0300" }
        });

        Assert.Equal(3, (await postNumbers.GetAll()).Count);
        // The Oslo entries were inserted as 0301 then 0300 and are expected back in KommuneNummer
        // order.
        Assert.Equal(new[] { "0300", "0301" }, (await postNumbers.GetAllByKummuneNavn("Oslo")).Select(p => p.KommuneNummer));
        // Distinct municipality names in sorted order: Oslo occurs twice in the data but only once
        // here.
        Assert.Equal(new[] { "Bergen", "Oslo" }, await postNumbers.GetAllOrderedKummuneNavn());
    }

    [Fact]
    public async Task Sms_setting_is_found_by_company_and_update_returns_the_same_instance()
    {
        ICompanySmsSettingRepository settings = new CompanySmsSettingRepository(Database.Context);
        // Add is reached through the concrete repository, while the lookups and Update below go
        // through ICompanySmsSettingRepository.
        var setting = await ((CompanySmsSettingRepository)settings).Add(new CompanySmsSetting { CompanyId = Database.NewId() });
        Assert.Equal(setting.Id, (await settings.GetByCompanyId(setting.CompanyId)).Id);

        // After the CompanyId changes, Update must hand back the very object passed in, and the
        // lookup by the new CompanyId must find the same document.
        setting.CompanyId = Database.NewId();
        Assert.Same(setting, await settings.Update(setting));
        Assert.Equal(setting.Id, (await settings.GetByCompanyId(setting.CompanyId)).Id);
    }

    [Fact]
    public async Task Memberships_carry_rights_that_are_set_read_and_removed()
    {
        var members = new CompanyUserRespoitory(Database.Context);
        string company = Database.NewId(), admin = Database.NewId(), driver = Database.NewId();
        await members.Add(new CompanyUser { CompanyId = company, UserId = admin });
        await members.Add(new CompanyUser { CompanyId = company, UserId = driver });

        // The rights setters return true only when a stored value actually changed. Setting the
        // admin's pickup right to false, which it already is, gives false even though the
        // membership exists.
        Assert.True(await members.ChangeAdminRights(company, admin, true));
        Assert.True(await members.ChangePickupUserRights(company, driver, true));
        Assert.False(await members.ChangePickupUserRights(company, admin, false));

        Assert.Equal(admin, (await members.GetAdminsByCompanyId(company)).Single().UserId);
        Assert.Equal(company, (await members.GetAllByUserId(driver)).Single().CompanyId);
        // With a user id, GetByCompanyId returns that single membership. Without one, it returns
        // all of the company's memberships.
        Assert.True((await members.GetByCompanyId(company, driver)).IsPickupUser);
        Assert.Equal(2, (await members.GetByCompanyId(company)).Count);
        // These queries take a user id: the admin holds one admin membership and no pickup ones,
        // and the driver holds one pickup membership.
        Assert.Single(await members.GetUsersWithAdminRight(admin));
        Assert.Empty(await members.GetUsersWithPickupRight(admin));
        Assert.Single(await members.GetUsersWithPickupRight(driver));

        // Returns true once the membership is removed, after which only the admin remains in the
        // company.
        Assert.True(await members.RemoveUserFromCompany(company, driver));
        Assert.Equal(admin, (await members.GetByCompanyId(company)).Single().UserId);
    }

    [Fact]
    public async Task Overall_rights_merge_admin_and_pickup_rights_across_companies()
    {
        var members = new CompanyUserRespoitory(Database.Context);
        string none = Database.NewId(), admin = Database.NewId(), driver = Database.NewId(), both = Database.NewId();
        // Every membership is in its own company. The user both holds the admin right in one
        // company and the pickup right in another, never the two together.
        await members.Add(new List<CompanyUser>
        {
            new() { CompanyId = Database.NewId(), UserId = none },
            new() { CompanyId = Database.NewId(), UserId = admin, IsCompanyAdmin = true },
            new() { CompanyId = Database.NewId(), UserId = driver, IsPickupUser = true },
            new() { CompanyId = Database.NewId(), UserId = both, IsCompanyAdmin = true },
            new() { CompanyId = Database.NewId(), UserId = both, IsPickupUser = true }
        });

        async Task<(bool, bool)> Rights(string user)
        {
            var rights = await members.GetOverallUserRights(user);
            return (rights.IsCompanyAdmin, rights.IsPickupUser);
        }
        Assert.Equal((false, false), await Rights(none));
        Assert.Equal((true, false), await Rights(admin));
        Assert.Equal((false, true), await Rights(driver));
        // Overall rights are expected to combine each flag across all of a user's memberships.
        // That is how both reaches (true, true) from two memberships that each carry one right.
        Assert.Equal((true, true), await Rights(both));
    }

    [Fact]
    public async Task External_application_is_found_only_with_its_secret_key()
    {
        IExternalApplicationRepository applications = new ExternalApplicationRepository(Database.Context);
        // The application's Id and SecretKey together serve as the credentials for
        // GetByCredentials.
        var application = await ((ExternalApplicationRepository)applications).Add(new ExternalApplication { SecretKey = "secret" });

        Assert.Equal(application.Id, (await applications.GetByCredentials(application.Id, "secret")).Id);
        // A wrong key with a correct Id gives null rather than an exception.
        Assert.Null(await applications.GetByCredentials(application.Id, "wrong"));
    }
}
