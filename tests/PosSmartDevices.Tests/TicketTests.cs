using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.TabView;
using SwipeDirection = Syncfusion.ListView.XForms.SwipeDirection;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    public class TicketTests
    {
        private static readonly Guid Tea = new Guid("c1000000-0000-0000-0000-000000000001");
        private static readonly Guid Coffee = new Guid("c1000000-0000-0000-0000-000000000002");

        private static IEnumerable<Element> Tree(Element element)
        {
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));
        }

        /// <summary>The seed's Online station, the cashier's shift open at the back office, logged in: MaterialView.</summary>
        private static MaterialView SaleScreen(BackOffice backOffice)
        {
            var launch = Journey.SyncedStation(backOffice);
            Journey.ShiftOpenOnBackOffice(backOffice);
            Journey.LoggedIn(launch);
            var view = Assert.IsType<MaterialView>(Host.Launcher.ShownPage());
            AppStart.WaitFor(() => view.ViewModel.CurrentTicket);
            return view;
        }

        /// <summary>Swipes a row of the list and taps the action the swipe shows.</summary>
        private static void SwipeAndTap(CustomListView list, object item, SwipeDirection direction)
        {
            list.Swipe(item, direction, 100);
            var action = Tree(list.SwipedView).OfType<BoxView>().Single();
            action.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(action);
        }

        /// <summary>Taps the ticket number on the sale screen: ShiftTicketsPage shown.</summary>
        private static ShiftTicketsPage ShiftTickets(MaterialView view)
        {
            var label = Tree(view).OfType<Label>().First(l => l.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && l.Text == view.ViewModel.CartText);
            label.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(label);
            return AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<ShiftTicketsPage>().LastOrDefault());
        }

        /// <summary>The station's main printer as the printer settings leave it: a network printer at 127.0.0.1, the default one.</summary>
        private static void MainNetworkPrinter(InMemoryDataRepository repository, int port)
        {
            repository.AddPrinter(new DeviceConnectionInformation { Name = "Counter", IpAddress = "127.0.0.1", PortNumber = port.ToString(), SocketPrintingEnabled = true, IntefaceType = DeviceConnectionType.CONNECTION_ETHERNET }).Wait();
            var setting = repository.PrinterSettings.Single();
            setting.IsDefault = true;
            SqlLiteDataRepository.PrinterSettingService.UpdatePrintSettings(setting);
            repository.FetchAllPrinterSetting();
        }

        /// <summary>Adds the items and pays the ticket on the sale screen, without printing.</summary>
        private static TicketViewModel Paid(MaterialView view, params (Guid material, float qty)[] items)
        {
            foreach (var item in items)
                view.ViewModel.AddItem(item.material, qty: item.qty);
            var ticket = view.ViewModel.CurrentTicket;
            Assert.Equal(ReturnCouponResultStatus.Success, view.ViewModel.PayCurrentTicket(false).Result);
            return ticket;
        }

        /// <summary>Types a PIN on the supervisor approval popup and taps Done.</summary>
        private static void SupervisorApproves(string pin)
        {
            var page = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<SuperVisorApprovalPage>().LastOrDefault());
            foreach (var (name, digit) in new[] { "firstPinEntry", "secondPinEntry", "thirdPinEntry", "fourthPinEntry" }.Zip(pin.Select(c => c.ToString())))
                page.FindByName<Entry>(name).Text = digit;
            page.ViewModel.DoneCommand.Execute(null);
        }

        [Fact]
        public void AHeldTicketIsListedAndResumedOnTheSaleScreen()
        {
            using var backOffice = new BackOffice();
            var view = SaleScreen(backOffice);
            var held = view.ViewModel.CurrentTicket;
            view.ViewModel.AddItem(Tea, qty: 2);
            view.ViewModel.NewTicketCommand.Execute(null);
            Assert.NotNull(AppStart.WaitFor(() => view.ViewModel.OpenTicketsCount == 1 ? view : null));
            Assert.NotSame(held, view.ViewModel.CurrentTicket);
            Assert.Equal(0, view.ViewModel.TicketItemsCount);

            var page = ShiftTickets(view);
            var opened = page.FindByName<OpenedTicketsPage>("openedTicketsPageView");
            var list = opened.FindByName<CustomListView>("ticketListView");
            var ticket = AppStart.WaitFor(() => (list.ItemsSource as IEnumerable<TicketViewModel>)?.SingleOrDefault());
            Assert.Equal(held.Number, ticket.Number);
            list.Tap(ticket);
            // The popup closes once the ticket is on the sale screen.
            AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.Contains(page) ? null : page);
            Assert.Same(ticket, view.ViewModel.CurrentTicket);
            Assert.Equal(2, ticket.TicketItems.Single().Qty);
            Assert.Equal(0, view.ViewModel.OpenTicketsCount);
        }
    
        [Fact]
        public void AClosedTicketIsListedItsDigestShownAndReprintedWithASupervisor()
        {
            using var backOffice = new BackOffice();
            using var printer = new NetworkPrinter();
            var view = SaleScreen(backOffice);
            var sale = Paid(view, (Coffee, 3));
            MainNetworkPrinter(view.ViewModel.InMemoryDataRepository, printer.Port);

            var page = ShiftTickets(view);
            Tree(page).OfType<SfTabView>().Single().SelectedIndex = 1;
            var list = page.FindByName<ClosedTicketsPage>("closedTicketsPageView").FindByName<CustomListView>("ClosedTicketListView");
            var ticket = AppStart.WaitFor(() => (list.ItemsSource as IEnumerable<TicketViewModel>)?.SingleOrDefault());
            Assert.Equal((sale.Guid, 9d), (ticket.Guid, ticket.Net));

            // Swiped right: the digest; swiped left: the reprint, which the cashier may not do alone.
            SwipeAndTap(list, ticket, SwipeDirection.Right);
            var digest = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<TicketDigestPage>().LastOrDefault());
            Assert.Contains("9", ((TicketDigestPageViewModel)digest.BindingContext).TotalText);
            SwipeAndTap(list, ticket, SwipeDirection.Left);
            SupervisorApproves(Journey.SupervisorPassword);
            var print = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<PrintPage>().LastOrDefault());
            print.FindByName<PrinterSettingView>("printSettingView").ViewModel.NewTicketComand.Execute(null);
            Assert.NotEmpty(printer.Jobs().Single());
        }
    }
}
