/*
 * End-to-end tests of the customer screens. Each test starts a back-office process from a seed,
 * and Sale syncs the station, opens the cashier's shift and logs in. The customer list is then
 * opened from the sale screen's customer row, and each page is driven by raising clicks, taps and
 * text changes on controls found in its logical tree. Results are checked on the view models, in
 * what the back office returns to a separate HTTP client, and in SQLite. Most steps poll with
 * AppStart.WaitFor, because pages, loads and back-office calls finish after the action that starts
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Acr.UserDialogs;
using PosSmartDevices.Controls;
using PosSmartDevices.Effects;
using PosSmartDevices.Effects.TouchTracking;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels.Customers;
using PosSmartDevices.Pages;
using PosSmartDevices.Pages.Customer.AddCustomerViews;
using PosSmartDevices.Pages.Customer;
using PosSmartDevices.Pages.Orders;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    public class CustomerTests
    {
        /// <summary>
        /// Walks the tree depth first, lazily: the element itself, then each logical child's whole
        /// subtree in order. Only elements already in the logical tree are found.
        /// </summary>
        private static IEnumerable<Element> Tree(Element element)
        {
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));
        }

        /// <summary>
        /// Uses the first button anywhere in the tree whose text matches exactly, visible or not.
        /// SendClicked raises its Clicked event and command as a real tap would. First throws if no
        /// button has that text, which fails the test.
        /// </summary>
        private static void Click(Element page, string text)
        {
            ((IButtonController)Tree(page).OfType<Button>().First(b => b.Text == text)).SendClicked();
        }

        /// <summary>Types into the view's field of the given label, as a user does.</summary>
        private static void Type(Element view, string label, string text)
        {
            // The field is found by the EditText's label, then the one Entry inside it. Setting
            // Text raises the same change events as typing. Single throws if the EditText holds no
            // Entry or more than one.
            Tree(Tree(view).OfType<EditText>().First(e => e.LabelText == label)).OfType<Entry>().Single().Text = text;
        }

        /// <summary>What the back office answers another client that asks for the path.</summary>
        private static string Get(BackOffice backOffice, string path)
        {
            // A fresh client is made for each lookup and disposed on return, so nothing is shared
            // with the app's own HTTP calls.
            using var client = new HttpClient();
            // Blocks on the reply. GetStringAsync throws on a non-success status, so a failed
            // lookup fails the test.
            return client.GetStringAsync("http://127.0.0.1:" + backOffice.Port + "/" + path).Result;
        }

        /// <summary>
        /// Polls for the newest modal page of type T. ACustomerIsAddedWithAnAddress... uses the
        /// default; the refusal test passes 1 second and expects null when no such page appears.
        /// </summary>
        private static T Modal<T>(int seconds = 20) where T : Page
        {
            return AppStart.WaitFor(() => App.Navigator.Navigation.ModalStack.OfType<T>().LastOrDefault(), seconds);
        }

        /// <summary>The first alert's message since the given count of dialogs.</summary>
        private static string Message(int shown)
        {
            // Dialogs shown before the action are skipped, so an earlier alert can't match. The ?.
            // yields null when no dialog with a message shows up in time.
            return AppStart.WaitFor(() => UserDialogs.Shown.Skip(shown).FirstOrDefault(d => !string.IsNullOrEmpty(d.Message)))?.Message;
        }

        private static void Tap(FancyImage image)
        {
            // Calls the image's touch effect directly with Released, the touch action on which its
            // tap is handled. Single requires exactly one TouchEffect on the image.
            image.Effects.OfType<TouchEffect>().Single().OnTouchAction(image, new TouchActionEventArgs(TouchActionType.Released));
        }

        /// <summary>
        /// The back office with the tests' seed, changed as given, its cashier allowed to add and
        /// modify customers and their addresses, and what else is given.
        /// </summary>
        private static BackOffice CustomerBackOffice(Action<JsonNode> change = null, params string[] permissions)
        {
            // The seed is read afresh on each call, so one test's changes never reach another's
            // back office.
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            // The extra permissions come first, then the four customer ones. Each becomes a new
            // EmployeePermission row for Journey.Cashier with a fresh GUID.
            foreach (string permission in permissions.Concat(new[] { "AddCustomer", "ModifyCustomer", "AddCustomerAddress", "ModifyCustomerAddress" }))
                seed["EmployeePermission"].AsArray().Add(JsonNode.Parse("{ \"GUID\": \"" + Guid.NewGuid() + "\", \"EmployeeGUID\": \"" + Journey.Cashier + "\", \"Name\": \"" + permission + "\", \"HasPermission\": true }"));
            // The change runs after the permissions are added, so it sees and can alter them too.
            change?.Invoke(seed);
            // Each call gets its own file name under pos-tests in the temp folder.
            string file = Path.Combine(Path.GetTempPath(), "pos-tests", Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(file, seed.ToJsonString());
            // The caller owns the process and disposes of it, as each test does with using.
            return new BackOffice(file);
        }

        /// <summary>The sale screen of the cashier's open shift, its ticket made.</summary>
        internal static MaterialView Sale(BackOffice backOffice, bool ownSync = false)
        {
            // The test run's own data folder is set before the database is first opened; a new
            // process shows no popup.
            AppStart.Wipe();
            // Popups left over from an earlier test are removed, so PopupStack lookups find only
            // this test's pages.
            PopupNavigation.Instance.PopAllAsync().Wait();
            // With ownSync the Online station is synced from this back office. The tests that add
            // or change customers pass true, and they read the Online station's addresses back.
            var launch = ownSync ? Journey.Synced(backOffice, Journey.OnlineStation) : Journey.SyncedStation(backOffice);
            Journey.ShiftOpenOnBackOffice(backOffice);
            Journey.LoggedIn(launch);
            // When no sale screen shows up, the message names the page that was shown instead.
            var sale = AppStart.WaitFor(() => Host.Launcher.ShownPage() as MaterialView) ?? throw new Xunit.Sdk.XunitException("no sale screen: " + Host.Launcher.ShownPage());
            // The ticket is made while the screen shows; its number is asked of the back office
            // again when its type is set, which a stopped back office would fail.
            AppStart.WaitFor(() => sale.ViewModel.CurrentTicket?.Number > 0 ? sale : null);
            System.Threading.Thread.Sleep(1000);
            return sale;
        }

        /// <summary>The customer row's + tapped on the sale screen: CustomersPage shown with its list loaded.</summary>
        private static CustomersPage OpenCustomers(MaterialView sale)
        {
            // The customer row is found through the label showing the selected customer's name.
            // Its + is the single FancyImage in that label's parent Grid, and the cast throws if
            // the parent isn't a Grid.
            var label = Tree(sale).OfType<Label>().First(l => l.Text == sale.ViewModel.SelectedCustomerName);
            Tap(((Grid)label.Parent).Children.OfType<FancyImage>().Single());
            // CustomersPage opens as a popup, not a modal page, so it is looked up on the popup
            // stack.
            var page = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<CustomersPage>().LastOrDefault());
            // Customers stays null until the list has loaded, so this fails the test if loading
            // doesn't finish in time.
            Assert.NotNull(AppStart.WaitFor(() => page.ViewModel.Customers));
            return page;
        }

        [Fact]
        public void ACustomerIsSearchedAndPutOnTheTicket()
        {
            // The plain seed is enough here, because picking a customer needs no customer
            // permissions.
            using var backOffice = new BackOffice();
            var sale = Sale(backOffice);
            var page = OpenCustomers(sale);
            // The station's customers, suppliers left out, under the "no customer" row.
            Assert.Equal(new[] { AppResources.NoneCustomer, "Customer" }, page.ViewModel.FilterdCustomers.Select(c => c.LocalizedName));
            var search = Tree(page).OfType<SearchBar>().Single();
            search.Text = "nobody";
            // "nobody" matches no customer, yet the "no customer" row stays listed.
            Assert.Equal(new[] { AppResources.NoneCustomer }, page.ViewModel.FilterdCustomers.Select(c => c.LocalizedName));
            // "cust" still finds "Customer", so the filter is not case-sensitive here. That row is
            // the last one, after the "no customer" row.
            search.Text = "cust";
            var customer = page.ViewModel.FilterdCustomers.Last();
            // Tapping the row in the list control is what sets SelectedCustomer.
            page.FindByName<CustomListView>("customerListView").Tap(customer);
            Assert.Same(customer, page.ViewModel.SelectedCustomer);
            Click(page, AppResources.Ok);
            // WaitFor returns non-null only once the popup has left the stack, that is, once Ok
            // has closed it.
            AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.Contains(page) ? null : page);
            Assert.Equal(new Guid("70000000-0000-0000-0000-000000000001"), sale.ViewModel.CurrentTicket.CustomerGuid);
            Assert.Equal("Customer", sale.ViewModel.SelectedCustomerName);
        }

        [Fact]
        public void ACustomerIsAddedWithAnAddressOnTheBackOfficeAndInSqlLite()
        {
            using var backOffice = CustomerBackOffice();
            var sale = Sale(backOffice, true);
            // Add customer on the list popup opens AddCustomerPage as a modal page.
            Click(OpenCustomers(sale), AppResources.AddCustomer);
            var page = Modal<AddCustomerPage>();
            // Each tab in turn, as the user picks it in the page's list.
            var tabs = page.FindByName<ListView>("CustomerTabsListView");
            var model = (AddCustomerPageViewModel)page.BindingContext;
            // The name is typed on the main view, which shows before any tab is picked.
            Type(page.FindByName<MainCustomerView>("mainCustomerView"), AppResources.Name, "Walk-in");
            // Setting the tab list's selection runs the page's tab switch, as the user's pick
            // does.
            tabs.SelectedItem = model.CustomerInfoList.Single(t => t.MenuItem == CustomerMenuItem.General);
            Assert.True(model.IsGeneralCustomerInfosVisible);
            Type(page.FindByName<GeneralCustomerInfo>("generalInfoView"), AppResources.Notes, "Pays cash");
            tabs.SelectedItem = model.CustomerInfoList.Single(t => t.MenuItem == CustomerMenuItem.Contact);
            // The first EditText of the contact view takes the phone number, which is read back as
            // Phone1 below.
            Tree(page.FindByName<ContactCustomerInfoView>("contactInfoView")).OfType<EditText>().First().EntryText = "555-0100";
            tabs.SelectedItem = model.CustomerInfoList.Single(t => t.MenuItem == CustomerMenuItem.Address);
            Assert.True(model.IsAddressCustomerInfoViewVisible);

            // A new address: the area the station's order options name is filled in.
            Click(page.FindByName<AddressCustomerInfoView>("addressInfoView"), AppResources.NewButtonText);
            var address = Modal<CustomerAddressAddModifyPage>();
            Type(address, AppResources.AddressName, "Home");
            Click(address, AppResources.Save);
            // The address page leaving the modal stack shows that Save accepted it.
            AppStart.WaitFor(() => App.Navigator.Navigation.ModalStack.Contains(address) ? null : address);
            // The address is held on the customer in memory until the customer itself is saved.
            Assert.Equal("Home", model.Customer.CustomerAddresses.Single().Name);

            Click(page, AppResources.Save);
            AppStart.WaitFor(() => App.Navigator.Navigation.ModalStack.Contains(page) ? null : page);
            Guid guid = model.Customer.GUID;
            // Put on the ticket, saved on the back office, copied to SQLite.
            Assert.Equal("Walk-in", sale.ViewModel.SelectedCustomerName);
            // The quotes make the check match "Pays cash" as a whole JSON string value.
            Assert.Contains("\"Pays cash\"", Get(backOffice, "api/Customers/GetCustomer/?customerGuid=" + guid));
            // The address can reach the back office after the page closes, so the list is polled
            // until it holds Home.
            Assert.Contains("\"Home\"", AppStart.WaitFor(() => Get(backOffice, "api/Address/GetCustomerAddresses/?stationGUID=" + Journey.OnlineStation) is string s && s.Contains("Home") ? s : null));
            var stored = SqlLiteDataRepository.CustomersService.GetCustomer(guid);
            Assert.Equal(("Walk-in", "555-0100"), (stored.CustomerName, stored.Phone1));
            // The address page never set an area, so this area can only have come from the
            // station's order options.
            Assert.Equal(new Guid("90000000-0000-0000-0000-000000000003"), SqlLiteDataRepository.CustomerAddressService.GetCustomerAddesses(guid).Single().AreaGUID);
        }

        [Fact]
        public void AnAddressIsAddedAndModifiedWithTheDuplicateNameCheckAndItsFieldsCustomized()
        {
            using var backOffice = CustomerBackOffice();
            var customers = OpenCustomers(Sale(backOffice, true));
            // The last row is the seed's Customer, whom Edit customer then opens.
            customers.FindByName<CustomListView>("customerListView").Tap(customers.ViewModel.FilterdCustomers.Last());
            Click(customers, AppResources.EditCustomer);
            var page = Modal<AddCustomerPage>();
            var model = (AddCustomerPageViewModel)page.BindingContext;
            // The edit opens on the customer's addresses, read from SQLite.
            Assert.True(model.IsAddressCustomerInfoViewVisible);
            var view = page.FindByName<AddressCustomerInfoView>("addressInfoView");
            var grid = view.FindByName<SfDataGrid>("CustomerAddressInfoGrid");
            // The customer starts with one address, Home.
            Assert.Equal(new[] { "Home" }, model.Customer.CustomerAddresses.Select(a => a.Name));

            Click(view, AppResources.NewButtonText);
            var address = Modal<CustomerAddressAddModifyPage>();
            Type(address, AppResources.AddressName, "Office");
            Click(address, AppResources.Save);
            AppStart.WaitFor(() => App.Navigator.Navigation.ModalStack.Contains(address) ? null : address);

            // The new row modified: another address's name is refused, a new one taken.
            grid.Tap(2);
            Click(view, AppResources.Edit);
            address = Modal<CustomerAddressAddModifyPage>();
            // " home", with a leading space and lower case, is refused as Home's name.
            Type(address, AppResources.AddressName, " home");
            int shown = UserDialogs.Shown.Count;
            Click(address, AppResources.Save);
            Assert.Equal(AppResources.DuplicateNameErrorMessage, Message(shown));
            // After the refusal the address page stays open so the name can be changed.
            Assert.Contains(address, App.Navigator.Navigation.ModalStack);
            Type(address, AppResources.AddressName, "Work");
            Click(address, AppResources.Save);
            AppStart.WaitFor(() => App.Navigator.Navigation.ModalStack.Contains(address) ? null : address);
            // Office was renamed in place to Work, so there are still two addresses.
            Assert.Equal(new[] { "Home", "Work" }, model.Customer.CustomerAddresses.Select(a => a.Name));

            // The zip code column shown in the grid, kept in SQLite.
            Assert.True(grid.Columns["ZipCode"].IsHidden);
            Click(view, AppResources.Customize);
            var customize = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<CustomerAddressCustomizePage>().LastOrDefault());
            // The fifth Switch in tree order, which the two asserts after Save show to be the zip
            // code's.
            Tree(customize).OfType<Switch>().ElementAt(4).IsToggled = true;
            Click(customize, AppResources.Save);
            // The customizing is stored in SQLite as soon as it is saved, before the customer is.
            Assert.True(SqlLiteDataRepository.CustomerAddressService.GetCustomerAddressCustomizeInfo().ZipCodeIsToggled);
            Assert.False(grid.Columns["ZipCode"].IsHidden);

            Click(page, AppResources.Save);
            AppStart.WaitFor(() => App.Navigator.Navigation.ModalStack.Contains(page) ? null : page);
            // Polled until Work arrives, because the addresses are sent after the page closes.
            string stored = AppStart.WaitFor(() => Get(backOffice, "api/Address/GetCustomerAddresses/?stationGUID=" + Journey.OnlineStation) is string s && s.Contains("Work") ? s : null);
            Assert.Contains("\"Home\"", stored);
            // Office never reaches the back office under that name, only as the renamed row.
            Assert.DoesNotContain("Office", stored);
            // Sorted, because the order SQLite returns isn't relied on.
            Assert.Equal(new[] { "Home", "Work" }, SqlLiteDataRepository.CustomerAddressService.GetCustomerAddesses(model.Customer.GUID).Select(a => a.Name).OrderBy(n => n));
        }

        [Fact]
        public void ACustomerWithoutANameIsRefused()
        {
            using var backOffice = CustomerBackOffice();
            Click(OpenCustomers(Sale(backOffice, true)), AppResources.AddCustomer);
            var page = Modal<AddCustomerPage>();
            // Dialogs are counted before Save, so Message reads only the alert that Save raises.
            int shown = UserDialogs.Shown.Count;
            Click(page, AppResources.Save);
            Assert.Equal(AppResources.EnterCustomerName, Message(shown));
            Assert.Contains(page, App.Navigator.Navigation.ModalStack);
        }

        [Fact]
        public void TheBackOfficesAccountRulesAndBlacklistAreChecked()
        {
            // The back office allows many customers to an account, whose station's debit account
            // is a main one; its customer is blacklisted for orders, which the cashier may take.
            using var backOffice = CustomerBackOffice(seed =>
            {
                // The first Settings row and the first Customer row are changed. That customer is
                // the one picked below.
                seed["Settings"][0]["AllowManyCustForAcc"] = true;
                seed["Customer"][0]["BlacklistReason"] = "unpaid orders";
            }, "AddPickupOrder");
            var sale = Sale(backOffice, true);
            var customers = OpenCustomers(sale);
            int shown = UserDialogs.Shown.Count;
            Click(customers, AppResources.AddCustomer);
            Assert.Equal(AppResources.StationDebitAccIsMain, Message(shown));
            // With one second of waiting, no add page has opened after the refusal.
            Assert.Null(Modal<AddCustomerPage>(1));

            // For the ticket the blacklist doesn't count; for a sales order it refuses the customer.
            var list = customers.FindByName<CustomListView>("customerListView");
            list.Tap(customers.ViewModel.FilterdCustomers.Last());
            Click(customers, AppResources.Ok);
            // Waits for the ticket to carry the customer, which is set after the popup closes.
            Assert.Equal("Customer", AppStart.WaitFor(() => sale.ViewModel.CurrentTicket.CustomerName == "Customer" ? "Customer" : null));
            Tap(Tree(sale).OfType<FancyImage>().Single(i => i.AutomationId == "FancyImage_MoreInfo"));
            var menu = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<ExtraInfoPage>().LastOrDefault());
            var salesOrder = menu.FindByName<Image>("SalesOrderImage");
            // The sales-order image is tapped through its own gesture recognizer, as a finger
            // would.
            salesOrder.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(salesOrder);
            var order = Modal<OrderSalePage>();
            var plus = order.FindByName<View>("addCustomerImg");
            // Its tap is attached as the page appears.
            AppStart.WaitFor(() => plus.GestureRecognizers.OfType<TapGestureRecognizer>().SingleOrDefault()).SendTapped(plus);
            // The order page opens its own customer list popup, a second CustomersPage.
            customers = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<CustomersPage>().LastOrDefault());
            AppStart.WaitFor(() => customers.ViewModel.Customers);
            customers.FindByName<CustomListView>("customerListView").Tap(customers.ViewModel.FilterdCustomers.Last());
            shown = UserDialogs.Shown.Count;
            Click(customers, AppResources.Ok);
            // The alert joins the blacklist message, a newline, the "because" text and the seed's
            // reason, with no space added between the last two.
            Assert.Equal(AppResources.CustomerInBlacklist + Environment.NewLine + AppResources.Because + "unpaid orders", Message(shown));
            // The popup staying open shows that the customer was refused for the order.
            Assert.Contains(customers, PopupNavigation.Instance.PopupStack);
        }
    }
}
