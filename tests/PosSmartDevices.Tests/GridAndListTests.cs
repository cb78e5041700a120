/*
 * Tests join the app's grids, lists and popups as its pages do and drive them the way a user
 * would, through check boxes, taps, a pager, a search entry and radio buttons. They then check
 * what the views show: filtered rows and summaries, month groups, paged items and picked units.
 * Descendants walks a page's logical tree so the popup tests can reach controls that the pages
 * build for themselves. The popup tests push their page onto PopupNavigation first and read the
 * popup stack afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Models.Reports;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.GridViewModels;
using PosSmartDevices.PageModels.Reports.MaterialsInventory;
using PosSmartDevices.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.Data;
using Syncfusion.ListView.XForms;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfDataGrid.XForms.DataPager;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    /// <summary>
    /// The app's grids and lists as its pages join them: the inventory report's filters and
    /// summaries, the orders grid's grouping and taps, and the group page's paging.
    /// </summary>
    public class GridAndListTests
    {
        /// <summary>
        /// Walks the logical tree depth first and yields every match, each parent before its own
        /// children, so a single call covers all nesting levels below the element.
        /// </summary>
        private static IEnumerable<T> Descendants<T>(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                if (child is T found)
                    yield return found;
                foreach (var inner in Descendants<T>(child))
                    yield return inner;
            }
        }

        [Fact]
        public void InventorySegmentCheckBoxesFilterTheRowsAndTheSummariesFollow()
        {
            TicketRulesTests.Station();
            var materials = new ObservableCollection<MaterialsInventoryModel>(new[] { ("Tea", "Red", 3.0), ("Cup", "Red", 4.5), ("Jug", "Blue", 2.0) }
                .Select(m => new MaterialsInventoryModel { MatName = m.Item1, DefQty = m.Item3, Segments = new Dictionary<string, object> { { "Colour", m.Item2 } } }));
            // As MaterialsInventoryReport joins them.
            var grid = new SfDataGrid();
            var filters = new MaterialInventoryGridFilters();
            grid.ItemsSource = new QueryableViewExt(DynamicModel.PopulateData(materials), grid);
            // The DefQty summary row is added before any filtering, so the first Summary call
            // shows all three rows: 3 rows and 3 + 4.5 + 2 = 9.5.
            grid.TableSummaryRows.Add(filters.GetGridSummary("DefQty", false, false));
            // The check boxes only report changes through CheckAction. Without this handler
            // reapplying FilterCollection and refreshing, unchecking Blue would leave all three
            // rows in view.
            filters.CheckAction += () =>
            {
                grid.View.Filter = filters.FilterCollection;
                grid.View.RefreshFilter(false);
            };
            var options = filters.CreateCheckOptions("Colour", "Colour", new List<string> { "Red", "Blue" }, true);
            string Summary() => SummaryCreator.GetSummaryDisplayTextForRow(grid.View.TableSummaries[0], grid.View);
            Assert.Contains(": 3", Summary());
            Assert.Contains(": 9.5", Summary());

            // Unchecking Blue drops Jug, leaving Tea and Cup: 2 rows and 3 + 4.5 = 7.5.
            options.Children.OfType<SfCheckBox>().Single(c => c.Text == "Blue").IsChecked = false;
            Assert.Equal(2, grid.View.Records.Count);
            Assert.Contains(": 2", Summary());
            Assert.Contains(": 7.5", Summary());

            // With the text filter "cup" active, checking Blue again still leaves only Cup, so the
            // two filters must combine rather than replace each other.
            filters.AddTextFilter("cup", true);
            options.Children.OfType<SfCheckBox>().Single(c => c.Text == "Blue").IsChecked = true;
            // The rows are DynamicModel objects, as PopulateData builds them, so the name is read
            // from their Values under MatNameLocale.
            Assert.Equal("Cup", ((DynamicModel)grid.View.Records[0]).Values["MatNameLocale"]);
            Assert.Single(grid.View.Records);
        }

        [Fact]
        public void OrdersAreGroupedByMonthAndATappedOrderIsReportedOnce()
        {
            TicketRulesTests.Station();
            var orders = new[] { new DateTime(2026, 1, 5), new DateTime(2026, 1, 20), new DateTime(2026, 3, 2) }.Select(date =>
            {
                var ticket = TicketRulesTests.Ticket(TicketRulesTests.Bill(TaxType.None));
                ticket.OpenDate = date;
                return ticket;
            }).ToList();
            var grid = new Controls.DataGrid { GridItemSource = new ObservableCollection<TicketViewModel>(orders) };
            // The grid is given a size before its groups and Rows are read below.
            grid.Layout(new Rectangle(0, 0, 800, 600));
            // The two January dates fall into one group and the March date into another, so there
            // are two group keys for three orders.
            Assert.Equal(new object[] { "January 2026", "March 2026" }, grid.View.Groups.Select(g => g.Key));

            var reported = new List<TicketViewModel>();
            grid.OnRowSelected += reported.Add;
            // Tapping the March caption row reports nothing, because only data rows count as a
            // selected order.
            grid.Tap(grid.Rows.Last(r => r.RowType == RowType.CaptionRow).RowIndex);
            Assert.Empty(reported);
            var rows = grid.Rows.Where(r => r.RowType == RowType.DefaultRow).ToList();
            grid.Tap(rows[0].RowIndex);
            // The second tap on a different order is not reported; only the first tap, on the
            // January 5 order, is.
            grid.Tap(rows[1].RowIndex);
            Assert.Equal(new[] { orders[0] }, reported);
        }

        [Fact]
        public void TheGroupPageLoadsEachPageAndASearchStartsAgainFromTheFirst()
        {
            var repository = TicketRulesTests.Station();
            // The page reads the current user's permissions and the options list, so both are set
            // before it is built.
            repository.CurrentUser = new PosEmployee { Guid = Guid.NewGuid(), Permissions = new List<EmployeePermissionType>() };
            repository.Options = new List<Options>();
            SqlLiteDataRepository.GroupsService.InsertOrReplaceAllNoSync(Enumerable.Range(1, 20)
                .Select(i => new Models.Group { GroupGuid = Guid.NewGuid(), Code = i.ToString(), Name = "Group " + i.ToString("00") }).ToList());

            var page = new GroupPage();
            PopupNavigation.Instance.PushAsync(page).Wait();
            try
            {
                var list = Descendants<SfListView>(page).Single();
                var pager = Descendants<SfDataPager>(page).Single();
                // Twenty groups with 16 on the first page give two pages, and the second page
                // starts at Group 17.
                Assert.Equal(2, pager.PageCount);
                Assert.Equal(16, ((IEnumerable<CellViewModel>)list.ItemsSource).Count());
                pager.MoveToPage(1);
                Assert.Equal("Group 17", ((IEnumerable<CellViewModel>)list.ItemsSource).First().LocalizedName);

                // The search bar: its entry and the button beside it.
                var search = Descendants<Entry>(page).Single();
                // Names are zero-padded, so "Group 1" matches Group 10 through Group 19, ten
                // names, while Group 01 does not match. That fits on one page, and the pager goes
                // back to index 0.
                search.Text = "Group 1";
                ((IButtonController)((Layout<View>)search.Parent).Children.OfType<Button>().Single()).SendClicked();
                Assert.Equal(0, pager.PageIndex);
                Assert.Equal(10, ((IEnumerable<CellViewModel>)list.ItemsSource).Count());
                Assert.Equal(1, pager.PageCount);
            }
            finally
            {
                // Popping in finally keeps a failed assertion from leaving this popup on the stack
                // for the next test.
                PopupNavigation.Instance.PopAllAsync().Wait();
            }
        }

        [Fact]
        public void TappingAUnitOfTheRadioGroupPicksItAndClosesThePopup()
        {
            TicketRulesTests.Station();
            var material = new Material { GUID = Guid.NewGuid(), Unity = "Piece", Unit2 = "Box", Unit2Fact = 12 };
            var picked = new List<(Guid, object)>();
            var page = new MaterialUnitsPage((guid, unit) => picked.Add((guid, unit)), new Dictionary<MaterialUnit, string> { { MaterialUnit.Unit1, "Piece" }, { MaterialUnit.Unit2, "Box" } }, material);
            PopupNavigation.Instance.PushAsync(page).Wait();
            var radios = Descendants<SfRadioButton>(page).ToList();
            Assert.Equal(2, radios.Count);
            // Tapping the second radio passes the material's GUID and Unit2 to the callback. It
            // leaves the first radio unchecked and removes the page from the popup stack.
            radios[1].Tap();
            Assert.Equal(new[] { (material.GUID, (object)MaterialUnit.Unit2) }, picked);
            Assert.False(radios[0].IsChecked == true);
            Assert.DoesNotContain(page, PopupNavigation.Instance.PopupStack);
        }
    }
}
