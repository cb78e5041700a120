using System;
using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Controls;
using PosSmartDevices.Effects;
using PosSmartDevices.Effects.TouchTracking;
using PosSmartDevices.Pages;
using PosSmartDevices.Pages.Customer;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    public class CustomerTests
    {
        private static IEnumerable<Element> Tree(Element element)
        {
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));
        }

        private static void Click(Element page, string text)
        {
            ((IButtonController)Tree(page).OfType<Button>().First(b => b.Text == text)).SendClicked();
        }

        /// <summary>The sale screen of the cashier's open shift.</summary>
        internal static MaterialView Sale(BackOffice backOffice)
        {
            // The test run's own data folder is set before the database is first opened.
            AppStart.Wipe();
            var launch = Journey.SyncedStation(backOffice);
            Journey.ShiftOpenOnBackOffice(backOffice);
            Journey.LoggedIn(launch);
            return AppStart.WaitFor(() => Host.Launcher.ShownPage() as MaterialView) ?? throw new Xunit.Sdk.XunitException("no sale screen: " + Host.Launcher.ShownPage());
        }

        /// <summary>The customer row's + tapped on the sale screen: CustomersPage shown with its list loaded.</summary>
        private static CustomersPage OpenCustomers(MaterialView sale)
        {
            var label = Tree(sale).OfType<Label>().First(l => l.Text == sale.ViewModel.SelectedCustomerName);
            var plus = ((Grid)label.Parent).Children.OfType<FancyImage>().Single();
            plus.Effects.OfType<TouchEffect>().Single().OnTouchAction(plus, new TouchActionEventArgs(TouchActionType.Released));
            var page = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<CustomersPage>().LastOrDefault());
            Assert.NotNull(AppStart.WaitFor(() => page.ViewModel.Customers));
            return page;
        }

        [Fact]
        public void ACustomerIsSearchedAndPutOnTheTicket()
        {
            using var backOffice = new BackOffice();
            var sale = Sale(backOffice);
            var page = OpenCustomers(sale);
            // The station's customers, suppliers left out, under the "no customer" row.
            Assert.Equal(new[] { AppResources.NoneCustomer, "Customer" }, page.ViewModel.FilterdCustomers.Select(c => c.LocalizedName));
            var search = Tree(page).OfType<SearchBar>().Single();
            search.Text = "nobody";
            Assert.Equal(new[] { AppResources.NoneCustomer }, page.ViewModel.FilterdCustomers.Select(c => c.LocalizedName));
            search.Text = "cust";
            var customer = page.ViewModel.FilterdCustomers.Last();
            page.FindByName<CustomListView>("customerListView").Tap(customer);
            Assert.Same(customer, page.ViewModel.SelectedCustomer);
            Click(page, AppResources.Ok);
            AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.Contains(page) ? null : page);
            Assert.Equal(new Guid("70000000-0000-0000-0000-000000000001"), sale.ViewModel.CurrentTicket.CustomerGuid);
            Assert.Equal("Customer", sale.ViewModel.SelectedCustomerName);
        }
    }
}
