/*
 * Covers connection state, settings, matters, entities and invoices through the single service
 * instance, including the caches each Clear call empties. Several checks show that a change
 * reaches the server at once but only appears once the matching cache is cleared. Paged calls take
 * a page number starting at 1 and a page size.
 */
using System.Collections.Generic;
using System.Linq;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Library jobs J1-J7, J14, J15: connection, settings, matters, entities, invoices and their caches.
    /// </summary>
    public class RestRecordTests : RestTests
    {
        public RestRecordTests(RestServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ConnectsReadsSettingsAndReconfigures()
        {
            // GetInstance returns the same object the tests use, so settings and caches are shared
            // across calls.
            Assert.Same(Service, OfficeServiceImpl.GetInstance());
            Assert.True(Service.canConnect());
            Assert.False(Service.validProxy());
            Assert.True(Service.IsAuthenticated());
            var settings = Service.GetSettings();
            Assert.Equal("Back Office", settings.SystemName);
            Assert.Equal(300000, settings.SyncInterval);
            Assert.True(settings.CanCreateFolders.Value && settings.DocumentCutEnabled.Value);
            Assert.Equal(25.0, settings.DocumentUploadSizeLimit);
            Assert.True(settings.ColumnSettings["ViewFileName"]);
            // Settings are cached until ClearSettings, after which a new object is read.
            Assert.Same(settings, Service.GetSettings());
            Service.ClearSettings();
            Assert.NotSame(settings, Service.GetSettings());

            // A forged token still reaches the server, so canConnect is true, but IsAuthenticated
            // fails with a 401. Then a valid token on a port with no listener makes canConnect
            // false.
            Service.UpdateSettings("forged-token", Fixture.Url, null);
            Assert.True(Service.canConnect());
            Assert.False(Service.IsAuthenticated());
            Assert.Equal(new[] { 401 }, Fixture.Errors);
            Service.UpdateSettings(Fixture.SignIn(), "http://127.0.0.1:" + RestServerFixture.FreePort() + "/outlook-office/v1/~DBAlias", null);
            Assert.False(Service.canConnect());
        }

        [Fact]
        public void BrowsesSearchesAndSummarisesMatters()
        {
            var types = Service.GetMatterTypes();
            Assert.Equal(new[] { "litigation", "contracts" }, types.Select(t => t.Id));
            Assert.Same(types[1], Service.GetMatterType("contracts"));
            var filters = Service.GetMatterFilters(types[0]);
            Assert.Equal(new[] { "My Litigation", "Recently Opened" }, filters.Select(f => f.Name));
            // With page size 2, page 1 holds M1 and M2 and page 2 holds the remaining M3.
            Assert.Equal(new[] { "M1", "M2" }, Service.GetFilteredMatters(types[0], filters[0], 1, 2).Select(m => m.Id));
            Assert.Equal(new[] { "M3" }, Service.GetFilteredMatters(types[0], filters[0], 2, 2).Select(m => m.Id));
            var matter = Service.GetMatter("M3");
            Assert.Equal("FD-M3", matter.FolderId);
            Assert.Contains("<h2>Northwind Patent Claim</h2>", Service.GetSummary(matter));
            // "acme" matches M1 and M4. TypeId narrows the match to M4, and page 2 with size 1
            // yields the second match, M4.
            Assert.Equal(new[] { "M1", "M4" }, Service.searchMatters(new MatterSearch { SearchText = "acme" }, 1, 10).Select(m => m.Id));
            Assert.Equal(new[] { "M4" }, Service.searchMatters(new MatterSearch { SearchText = "acme", TypeId = "contracts" }, 1, 10).Select(m => m.Id));
            Assert.Equal(new[] { "M4" }, Service.searchMatters(new MatterSearch { SearchText = "acme" }, 2, 1).Select(m => m.Id));
            // After ClearMatters, GetMatterType returns null until GetMatterTypes reloads the
            // list, so it reads only the cache.
            Service.ClearMatters();
            Assert.Null(Service.GetMatterType("contracts"));
            Assert.Equal(2, Service.GetMatterTypes().Count);
        }

        [Fact]
        public void AddsMattersToAndRemovesThemFromAFilter()
        {
            var type = Service.GetMatterTypes()[1];
            var filter = Service.GetMatterFilters(type)[1];
            Assert.Equal(new[] { "M5" }, Service.GetFilteredMatters(type, filter, 1, 10).Select(m => m.Id));
            // The server adds M6 at once, but the cached list hides it until ClearFilteredMatters.
            // Removing M5 needs the same clear before it shows.
            Service.addMatterToFilter(type.Id, filter.Id, new ItemIdentifier { Id = "M6" });
            Assert.Equal(new[] { "M5" }, Service.GetFilteredMatters(type, filter, 1, 10).Select(m => m.Id));
            Service.ClearFilteredMatters();
            Assert.Equal(new[] { "M5", "M6" }, Service.GetFilteredMatters(type, filter, 1, 10).Select(m => m.Id));
            Service.removeMatter(type.Id, filter.Id, "M5");
            Service.ClearFilteredMatters();
            Assert.Equal(new[] { "M6" }, Service.GetFilteredMatters(type, filter, 1, 10).Select(m => m.Id));
            Assert.Empty(Fixture.Errors);
        }

        [Fact]
        public void BrowsesSearchesAndFiltersEntities()
        {
            var filters = Service.GetEntityFilters();
            Assert.Equal(new[] { "my-contacts", "companies" }, filters.Select(f => f.Id));
            // A page size of 0 returns all three entities.
            Assert.Equal(new[] { "E1", "E2", "E3" }, Service.GetFilteredEntities(filters[0], 1, 0).Select(e => e.Id));
            Assert.Equal("Ellen Harper", Service.GetEntity("E2").Name);
            Assert.Equal(new[] { "E3" }, Service.searchEntities(new EntitySearch { SearchText = "seattle" }, 1, 10).Select(e => e.Id));
            Service.addEntityToFilter(filters[0].Id, new ItemIdentifier { Id = "E4" });
            Service.removeEntity(filters[0].Id, "E1");
            Service.ClearFilteredEntities();
            Assert.Equal(new[] { "E2", "E3", "E4" }, Service.GetFilteredEntities(filters[0], 1, 10).Select(e => e.Id));
            // After ClearEntities, E4 is fetched fresh with its folder. An unknown entity throws
            // KeyNotFoundException and records 404, whereas GetFolder returns null.
            Service.ClearEntities();
            Assert.Equal("FD-E4", Service.GetEntity("E4").FolderId);
            Assert.Throws<KeyNotFoundException>(() => Service.GetEntity("E99"));
            Assert.Equal(new[] { 404 }, Fixture.Errors);
        }

        [Fact]
        public void ApprovesRejectsHoldsSummarisesAndSearchesInvoices()
        {
            var filters = Service.GetInvoiceFilters();
            Assert.Equal(new[] { "Awaiting Approval", "On Hold", "All Invoices" }, filters.Select(f => f.Name));
            var pending = Service.GetFilteredInvoices(filters[0], 1, 10);
            Assert.Equal(new[] { "I1", "I2", "I5", "I6" }, pending.Select(i => i.Id));
            // After I1 is approved, I2 rejected and I5 put on hold, and the cache cleared, only I6
            // awaits approval, and I5 joins I3 on hold.
            Service.ApproveInvoice(pending[0]);
            Service.RejectInvoice(pending[1], new RejectionComments { Comments = "Hours are not itemised" });
            Service.OnHoldInvoice(pending[2]);
            Service.ClearInvoices();
            Assert.Equal(new[] { "I6" }, Service.GetFilteredInvoices(filters[0], 1, 10).Select(i => i.Id));
            Assert.Equal(new[] { "I3", "I5" }, Service.GetFilteredInvoices(filters[1], 1, 10).Select(i => i.Id));
            // The summary of the rejected invoice carries its status and the rejection comments.
            var summary = Service.GetInvoiceSummary(pending[1]);
            Assert.Contains("REJECTED", summary);
            Assert.Contains("Hours are not itemised", summary);
            // Search ignores case, as "HARPER" and "northwind" show.
            Assert.Equal(new[] { "I2" }, Service.searchInvoices("HARPER").Select(i => i.Id));
            Assert.Equal(new[] { "I4" }, Service.searchInvoices("0104").Select(i => i.Id));
            Assert.Equal(new[] { "I5" }, Service.searchInvoices("northwind").Select(i => i.Id));
        }
    }
}
