/*
 * Drives the settings screen and checks that each change is both persisted and picked up by an
 * already open sale screen. It changes number precision, Arabic digits, language and show-zero on
 * the personalize view, and checks search-in-group and auto-lock. Every change is verified twice:
 * the raw value stored in SQLite through Stored, and the effect on the sale screen. Toggles are
 * found by their grid row, so the row numbers used here must follow the personalize view's layout.
 * The language switch is undone in a finally block, so later tests do not run under the Arabic
 * locale.
 */
using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Common;
using PosSmartDevices.Controls.CustomControls;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.GridViewModels;
using PosSmartDevices.Pages;
using PosSmartDevices.Pages.SettingViews;
using PosSmartDevices.Resources;
using PosSmartDevices.SqlLite;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    public class SettingsTests
    {
        private static IEnumerable<Element> Tree(Element element)
        {
            // Depth first over logical children, with the element itself first, so OfType and
            // Single search the whole subtree.
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));
        }

        /// <summary>The personalize view's toggle in the given row of its grid.</summary>
        private static CustomSfSegmentControl Toggle(PersonalizeSettingsView view, int row)
        {
            // Single throws if the row holds no toggle or more than one, which catches a layout
            // change.
            return Tree(view).OfType<CustomSfSegmentControl>().Single(s => Grid.GetRow(s) == row);
        }

        private static string Stored(string key)
        {
            // Reads the persisted row by its key, not the in-memory copy, and gives null when the
            // key was never stored.
            return SqlLiteDatabase.GetSqlLiteDataBase().Connection.Find<Models.Properties>(key)?.Value;
        }

        [Fact]
        public void NumberAndLanguageSettingsAreStoredAndUsedByTheSaleScreen()
        {
            using var backOffice = new BackOffice();
            var sale = CustomerTests.Sale(backOffice);
            var root = (RootPage)Application.Current.MainPage;
            // The starting precision is two decimals.
            Assert.Equal("0.00", sale.ViewModel.CurrentTicket.SubTotalText);
            var settings = Assert.IsType<SettingsPage>(Journey.Menu(root, MenuType.Settings));
            var view = Tree(settings).OfType<PersonalizeSettingsView>().Single();
            Tree(view).OfType<Slider>().Single().Value = 3;
            Toggle(view, 2).Tap(1);
            Assert.Equal(("3", "False"), (Stored(Constants.NumberPrecsion), Stored(Constants.IsArabicNumbers)));
            // The same ticket object reformats at once: precision 3 turns "0.00" into "0.000"
            // without the sale screen being reopened.
            Assert.Equal("0.000", sale.ViewModel.CurrentTicket.SubTotalText);

            // Arabic: right to left with its digits, the texts from the resources' fallback.
            settings = Assert.IsType<SettingsPage>(Journey.Menu(root, MenuType.Settings));
            // Whatever fails in the Arabic block, the finally block restores English both in the
            // locale and in the stored property.
            try
            {
                Toggle(Tree(settings).OfType<PersonalizeSettingsView>().Single(), 8).Tap(1);
                Assert.Equal(Constants.ArabicLanguageCode, Stored(Constants.Language));
                // Changing the language replaces the settings page, so the wait looks for a
                // SettingsPage other than the one tapped.
                Assert.NotNull(AppStart.WaitFor(() => Host.Launcher.ShownPage() is SettingsPage p && p != settings ? p : null));
                Assert.True(Configuration.IsRtl());
                // The Arabic lookup falls back to the default resource text.
                Assert.Equal("Personalize", LocalizeManager.Localize(nameof(AppResources.Personalize)));
                // Arabic-Indic zeros, with the three decimals still kept.
                Assert.Matches("^٠.٠٠٠$", sale.ViewModel.CurrentTicket.SubTotalText);
            }
            finally
            {
                LocalizeManager.ChangeLocale(Constants.EnglishLanguageCode);
                InMemoryDataRepository().Properties.Update(Constants.Language, Constants.EnglishLanguageCode);
            }

            // Zero shown no more.
            settings = Assert.IsType<SettingsPage>(Journey.Menu(root, MenuType.Settings));
            Toggle(Tree(settings).OfType<PersonalizeSettingsView>().Single(), 4).Tap(1);
            Assert.Equal("False", Stored(Constants.IsShowZero));
            // With show-zero off, a zero subtotal is rendered as an empty string.
            Assert.Equal("", sale.ViewModel.CurrentTicket.SubTotalText);
        }

        /// <summary>Searches the sale screen's materials by name, as its search button does, and returns the tiles shown.</summary>
        private static List<string> Search(MaterialView sale, string name)
        {
            var bar = Tree(sale).Single(e => e.GetType().Name == "CustomSearchBar");
            Tree(bar).OfType<Entry>().Single().Text = name;
            ((IButtonController)Tree(bar).OfType<Button>().Single()).SendClicked();
            // A null ItemsSource counts as no tiles, so an empty search gives an empty list
            // instead of throwing.
            return ((IEnumerable<MaterialCellViewModel>)sale.listView.ItemsSource ?? new MaterialCellViewModel[0]).Select(m => m.LocalizedName).ToList();
        }

        [Fact]
        public void SearchOnlyInTheSelectedGroupAndAutoLockAreStoredAndUsed()
        {
            using var backOffice = new BackOffice();
            var sale = CustomerTests.Sale(backOffice);
            var root = (RootPage)Application.Current.MainPage;
            // The station's default group, Drinks, is shown; Cake is in Food.
            Assert.Equal("True", Stored(Constants.IsSearchOnlyInSelectedMatGroup));
            // With search limited to the shown group, Drinks, Cake gives no tiles.
            Assert.Empty(Search(sale, "Cake"));
            Assert.Equal(new[] { "Tea" }, Search(sale, "Tea"));
            var view = Tree(Assert.IsType<SettingsPage>(Journey.Menu(root, MenuType.Settings))).OfType<PersonalizeSettingsView>().Single();
            // Row 11 is the search-only-in-group toggle; index 1 turns it off.
            Toggle(view, 11).Tap(1);
            Assert.Equal("False", Stored(Constants.IsSearchOnlyInSelectedMatGroup));
            // Auto-lock minutes, stored and applied to the running timer at once.
            view.ViewModel.AutoLockDuration = 5;
            Assert.Equal("5", Stored(Constants.AutoLockDuration));
            // Minutes are converted to milliseconds on the running timer: 5 becomes 300000.
            Assert.Equal(5 * 60000, AutoLockTimer.Timer.Interval);
            // With the limit off, Cake is found outside the shown group.
            Assert.Equal(new[] { "Cake" }, Search(sale, "Cake"));
        }

        [Fact]
        public void AboutAndDeviceInfoShowTheAppVersionAndTheStoredDeviceData()
        {
            using var backOffice = new BackOffice();
            CustomerTests.Sale(backOffice);
            var settings = Assert.IsType<SettingsPage>(Journey.Menu((RootPage)Application.Current.MainPage, MenuType.Settings));
            var list = Tree(settings).OfType<ListView>().Single(l => l.ItemsSource == settings.ViewModel.SettingsList);
            // Selecting a list item is what makes the matching view visible.
            list.SelectedItem = settings.ViewModel.SettingsList.Single(i => i.MenuItems == SettingMenuItem.About);
            Assert.True(settings.ViewModel.IsAboutViewVisible);
            var texts = Tree(Tree(settings).OfType<AboutView>().Single()).OfType<Label>().Select(l => l.Text).ToList();
            Assert.Contains(typeof(PosSmartDevices.Droid.MainActivity).Assembly.GetName().Version.ToString(), texts);
            Assert.Contains("Station 1", texts);

            list.SelectedItem = settings.ViewModel.SettingsList.Single(i => i.MenuItems == SettingMenuItem.DeviceInfo);
            Assert.True(settings.ViewModel.IsDeviceInfoVisible);
            // Single requires exactly one stored device row, and the view must show its values.
            var stored = SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<DeviceInfo>().Single();
            texts = Tree(Tree(settings).OfType<DeviceInfoView>().Single()).OfType<Label>().Select(l => l.Text).ToList();
            Assert.Contains(stored.DeviceIdentifier, texts);
            Assert.Contains(stored.DeviceModel, texts);
        }

        /// <summary>
        /// Qualified with Data so the method does not collide with the type's own name.
        /// </summary>
        private static Data.InMemoryDataRepository InMemoryDataRepository() => Data.InMemoryDataRepository.GetInMemoryDataRepository();
    }
}
