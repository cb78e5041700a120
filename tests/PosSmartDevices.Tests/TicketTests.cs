/*
 * End-to-end tests of ticket handling on the sale screen: holding and resuming tickets, the
 * closed-ticket digest and a supervisor-approved reprint, general returns, exchanges from a sale,
 * and return coupons. Each test creates a BackOffice, gets a logged-in MaterialView with an open
 * shift from SaleScreen, and then works either through the view model or by finding controls in
 * the logical tree with Tree and firing their gestures. Popups are read from PopupNavigation's
 * stack and modal pages from the navigator's modal stack. AppStart.WaitFor polls for results that
 * arrive asynchronously. Saved tickets are checked through DataRepository.TicketsService, and
 * printed output through a NetworkPrinter that listens on a local port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Acr.UserDialogs;
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using PosSmartDevices.Effects;
using PosSmartDevices.Effects.TouchTracking;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.PaymentMethodsViewModels;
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
        /// <summary>
        /// Fixed material ids that the tests put on tickets. The asserted nets imply their prices:
        /// two Tea give a net of 4 and three Coffee give a net of 9.
        /// </summary>
        private static readonly Guid Tea = new Guid("c1000000-0000-0000-0000-000000000001");
        private static readonly Guid Coffee = new Guid("c1000000-0000-0000-0000-000000000002");
        private static readonly Guid Cake = new Guid("c1000000-0000-0000-0000-000000000003");

        /// <summary>
        /// Walks the element and all its logical descendants depth-first, parent before children,
        /// through IElementController.LogicalChildren. The sequence is lazy, so the tree is read
        /// when the result is enumerated, not when Tree is called. The helpers use it to find
        /// unnamed controls by type.
        /// </summary>
        private static IEnumerable<Element> Tree(Element element)
        {
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));
        }

        /// <summary>The seed's Online station, the cashier's shift open at the back office, logged in: MaterialView.</summary>
        private static MaterialView SaleScreen(BackOffice backOffice, Guid? station = null)
        {
            // The order matters: the station is synced first, then the shift is opened at the back
            // office, then the cashier logs in. If the launcher then shows anything other than
            // MaterialView, IsType fails.
            var launch = Journey.SyncedStation(backOffice, station);
            Journey.ShiftOpenOnBackOffice(backOffice, station);
            Journey.LoggedIn(launch);
            var view = Assert.IsType<MaterialView>(Host.Launcher.ShownPage());
            // The page can be shown before its first ticket exists, so this polls until
            // CurrentTicket has a value; callers read it straight away.
            AppStart.WaitFor(() => view.ViewModel.CurrentTicket);
            // The approval page is made once a process and keeps the repository it first met; each
            // start here plays a new process, as AppStart does for Synchronizer.
            typeof(Supervisor).GetField("_supervisorPage", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new SuperVisorApprovalPage());
            // The supervisor may approve what these jobs ask of the cashier (the sync tests count the seed's own grants).
            view.ViewModel.InMemoryDataRepository.SuperVisors.Single().Permissions.AddRange(new[] { EmployeePermissionType.PrintClosedTransactions, EmployeePermissionType.SalesReturn, EmployeePermissionType.Change });
            return view;
        }

        /// <summary>Swipes a row of the list and taps the action the swipe shows.</summary>
        private static void SwipeAndTap(CustomListView list, object item, SwipeDirection direction)
        {
            // The swipe offset of 100 is enough to reveal the row's action. The swiped view must
            // hold exactly one BoxView, or Single throws.
            list.Swipe(item, direction, 100);
            var action = Tree(list.SwipedView).OfType<BoxView>().Single();
            action.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(action);
        }

        /// <summary>Taps the ticket number on the sale screen: ShiftTicketsPage shown.</summary>
        private static ShiftTicketsPage ShiftTickets(MaterialView view)
        {
            // The ticket number label is the first label that both has a tap recognizer and shows
            // CartText. Tapping it opens ShiftTicketsPage as a popup, and the topmost instance on
            // the stack is returned.
            var label = Tree(view).OfType<Label>().First(l => l.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && l.Text == view.ViewModel.CartText);
            label.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(label);
            return AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<ShiftTicketsPage>().LastOrDefault());
        }

        /// <summary>The station's main printer as the printer settings leave it: a network printer at 127.0.0.1, the default one.</summary>
        private static void MainNetworkPrinter(InMemoryDataRepository repository, int port)
        {
            // The printer points at the loopback address and the test printer's port. Wait blocks
            // until the repository has stored it.
            repository.AddPrinter(new DeviceConnectionInformation { Name = "Counter", IpAddress = "127.0.0.1", PortNumber = port.ToString(), SocketPrintingEnabled = true, IntefaceType = DeviceConnectionType.CONNECTION_ETHERNET }).Wait();
            // Single requires exactly one printer setting, the one created for the printer just
            // added.
            var setting = repository.PrinterSettings.Single();
            setting.IsDefault = true;
            // The change is written through the SQLite settings service and then fetched again, so
            // the in-memory repository sees the printer as the default.
            SqlLiteDataRepository.PrinterSettingService.UpdatePrintSettings(setting);
            repository.FetchAllPrinterSetting();
        }

        /// <summary>Adds the items and pays the ticket on the sale screen, without printing.</summary>
        private static TicketViewModel Paid(MaterialView view, params (Guid material, float qty)[] items)
        {
            // Items go onto the current ticket in the given order. For example, (Coffee, 3) gives
            // one line with quantity 3.
            foreach (var item in items)
                view.ViewModel.AddItem(item.material, qty: item.qty);
            // The ticket is captured before payment because a paid ticket is replaced on the
            // screen by a new one.
            var ticket = view.ViewModel.CurrentTicket;
            // The false argument is the no-printing choice. Result blocks until payment ends, and
            // anything other than Success fails the test.
            Assert.Equal(ReturnCouponResultStatus.Success, view.ViewModel.PayCurrentTicket(false).Result);
            return ticket;
        }

        /// <summary>Types a PIN on the supervisor approval popup and taps Done.</summary>
        private static void SupervisorApproves(string pin)
        {
            var page = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<SuperVisorApprovalPage>().LastOrDefault());
            // Zip pairs the four entry names with the PIN's characters and stops at the shorter of
            // the two. A three-digit PIN would leave fourthPinEntry untouched, and a fifth digit
            // would be dropped.
            foreach (var (name, digit) in new[] { "firstPinEntry", "secondPinEntry", "thirdPinEntry", "fourthPinEntry" }.Zip(pin.Select(c => c.ToString())))
                page.FindByName<Entry>(name).Text = digit;
            // DoneCommand submits the typed PIN, which lets the action waiting for approval go on.
            page.ViewModel.DoneCommand.Execute(null);
        }

        /// <summary>Taps the sale screen's extra-info icon, then one of the popup's entries, which a supervisor approves for the cashier.</summary>
        private static void ExtraInfo(MaterialView view, string entry)
        {
            var more = Tree(view).OfType<FancyImage>().Single(i => i.AutomationId == "FancyImage_MoreInfo");
            // A Released touch action on the FancyImage's TouchEffect acts as a tap on the
            // extra-info icon.
            more.Effects.OfType<TouchEffect>().Single().OnTouchAction(more, new TouchActionEventArgs(TouchActionType.Released));
            var page = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<ExtraInfoPage>().LastOrDefault());
            var image = page.FindByName<Image>(entry);
            // The entry names an Image on ExtraInfoPage; its first tap recognizer starts the
            // action, which then waits for the supervisor's PIN.
            image.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(image);
            SupervisorApproves(Journey.SupervisorPassword);
        }

        [Fact]
        public void AHeldTicketIsListedAndResumedOnTheSaleScreen()
        {
            using var backOffice = new BackOffice();
            var view = SaleScreen(backOffice);
            var held = view.ViewModel.CurrentTicket;
            view.ViewModel.AddItem(Tea, qty: 2);
            // The new ticket command holds the ticket with its two Tea and starts an empty one.
            // The held ticket becomes the single open ticket.
            view.ViewModel.NewTicketCommand.Execute(null);
            Assert.NotNull(AppStart.WaitFor(() => view.ViewModel.OpenTicketsCount == 1 ? view : null));
            Assert.NotSame(held, view.ViewModel.CurrentTicket);
            Assert.Equal(0, view.ViewModel.TicketItemsCount);

            var page = ShiftTickets(view);
            var opened = page.FindByName<OpenedTicketsPage>("openedTicketsPageView");
            var list = opened.FindByName<CustomListView>("ticketListView");
            // ItemsSource stays null or empty until the list loads, so SingleOrDefault gives null
            // and polling continues. Two or more tickets would make it throw.
            var ticket = AppStart.WaitFor(() => (list.ItemsSource as IEnumerable<TicketViewModel>)?.SingleOrDefault());
            Assert.Equal(held.Number, ticket.Number);
            // Tapping the row resumes that ticket on the sale screen.
            list.Tap(ticket);
            // The popup closes once the ticket is on the sale screen.
            AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.Contains(page) ? null : page);
            // The resumed ticket is the same instance that was listed. It keeps its quantity of 2,
            // and no open tickets remain.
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
            // The printer is set up after the sale is paid, and that payment was without printing.
            // The final Jobs().Single() therefore counts only the reprint.
            MainNetworkPrinter(view.ViewModel.InMemoryDataRepository, printer.Port);

            var page = ShiftTickets(view);
            // Tab index 1 holds the closed tickets list that the next line reads.
            Tree(page).OfType<SfTabView>().Single().SelectedIndex = 1;
            var list = page.FindByName<ClosedTicketsPage>("closedTicketsPageView").FindByName<CustomListView>("ClosedTicketListView");
            var ticket = AppStart.WaitFor(() => (list.ItemsSource as IEnumerable<TicketViewModel>)?.SingleOrDefault());
            // Three Coffee at 3 each give a net of 9, on the same ticket that was paid.
            Assert.Equal((sale.Guid, 9d), (ticket.Guid, ticket.Net));

            // Swiped right: the digest; swiped left: the reprint, which the cashier may not do alone.
            SwipeAndTap(list, ticket, SwipeDirection.Right);
            var digest = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<TicketDigestPage>().LastOrDefault());
            // The digest's total text must mention that net of 9.
            Assert.Contains("9", ((TicketDigestPageViewModel)digest.BindingContext).TotalText);
            SwipeAndTap(list, ticket, SwipeDirection.Left);
            // The reprint waits for the supervisor's approval before PrintPage appears.
            SupervisorApproves(Journey.SupervisorPassword);
            var print = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<PrintPage>().LastOrDefault());
            // The print settings view's command sends the ticket to the default printer, so
            // exactly one non-empty job must reach the test printer.
            print.FindByName<PrinterSettingView>("printSettingView").ViewModel.NewTicketComand.Execute(null);
            Assert.NotEmpty(printer.Jobs().Single());
        }

        [Fact]
        public void AGeneralReturnIsSavedAtTheBackOffice()
        {
            using var backOffice = new BackOffice();
            var view = SaleScreen(backOffice);
            // The station's return options allow general returns only.
            view.ViewModel.InMemoryDataRepository.ReturenedSalesOptions.bAllowReturnFromSales = false;
            ExtraInfo(view, "ReturnedSalesImage");
            // The ticket type changes only after the supervisor approves, so this polls for
            // ReturnedSales.
            AppStart.WaitFor(() => view.ViewModel.CurrentTicket.Type == (int)TicketType.ReturnedSales ? view : null);
            var ticket = Paid(view, (Tea, 2));
            var saved = DataRepository.TicketsService.GetTicket(ticket.Guid).Result;
            // Two Tea give a net of 4. A general return is tied to no sale, so RelationType is
            // None.
            Assert.Equal(((int)TicketType.ReturnedSales, (int?)TicketState.Paid, TicketRelationType.None, 4d), (saved.Type, saved.State, saved.RelationType, saved.Net));
        }

        /// <summary>The sale screen's exchange from a sale: the back office's search, the sale picked, the quantities to return typed; returns the search page's model.</summary>
        private static ExchangeFromSalePageViewModel ExchangeFromSale(MaterialView view, TicketViewModel sale, params (Guid material, double qty)[] returned)
        {
            // The station's return options allow exchanges from sales.
            view.ViewModel.InMemoryDataRepository.ReturenedSalesOptions.bAllowExchangeFromSales = true;
            ExtraInfo(view, "SwitchSalesImage");
            // The exchange search opens as a modal page, not as a popup.
            var page = AppStart.WaitFor(() => App.Navigator.Navigation.ModalStack.OfType<ExchangeFromSalePage>().LastOrDefault());
            var search = (ExchangeFromSalePageViewModel)page.BindingContext;
            page.FindByName<Entry>("ticketCode").Text = sale.Code;
            search.SearchCommand.Execute(null);
            // Search results come in groups. They are flattened and the sale is matched by Guid,
            // and polling continues until that ticket appears.
            var found = AppStart.WaitFor(() => search.ExpandedGroups?.SelectMany(g => g).SingleOrDefault(t => t.Guid == sale.Guid));
            // Selecting the found row makes it the view model's SelectedTicket, whose lines are
            // edited next.
            page.FindByName<ListView>("GroupedView").SelectedItem = found;
            foreach (var item in returned)
                search.SelectedTicket.TicketItems.Single(i => i.MatGuid == item.material).QtyToReturn = item.qty;
            return search;
        }

        [Fact]
        public void AnExchangeFromASaleSavesBothHalvesAndLeavesTheRestReturnable()
        {
            using var backOffice = new BackOffice();
            var view = SaleScreen(backOffice);
            var sale = Paid(view, (Coffee, 3));

            // More than was sold is cut down to what is still returnable.
            var search = ExchangeFromSale(view, sale, (Coffee, 5));
            var sold = search.SelectedTicket.TicketItems.Single();
            // Asking to return 5 of a sale of 3 is cut down to the 3 still returnable.
            Assert.Equal(3d, sold.QtyToReturn);
            sold.QtyToReturn = 1;
            search.DoneCommand.Execute(null);
            // After DoneCommand the screen holds the return half. One Coffee at 3 gives a quantity
            // of 1 and a net of 3.
            var returned = AppStart.WaitFor(() => view.ViewModel.CurrentTicket.IsExchangeReturnTicket ? view.ViewModel.CurrentTicket : null);
            Assert.Equal((1f, 3d), (returned.TicketItems.Single().Qty, returned.Net));

            // The return half done, the sale half takes the new items and is paid.
            Assert.False(view.ViewModel.HandleExchangeTransaction().Result);
            Assert.True(view.ViewModel.CurrentTicket.IsExchangeSaleTicket);
            var exchanged = Paid(view, (Tea, 2));
            var savedReturn = DataRepository.TicketsService.GetTicket(returned.Guid).Result;
            var savedSale = DataRepository.TicketsService.GetTicket(exchanged.Guid).Result;
            // The saved return points back to the original sale and forward to the exchange sale.
            Assert.Equal(((int)TicketType.ReturnedSales, (int?)TicketState.Paid, sale.Guid, exchanged.Guid), (savedReturn.Type, savedReturn.State, savedReturn.RelatedFrom, savedReturn.RelatedTo));
            // The sale half's net is what the customer pays: 4 less the 3 returned.
            Assert.Equal(((int)TicketType.Sales, (int?)TicketState.Paid, 1d), (savedSale.Type, savedSale.State, savedSale.Net));

            // The next search finds two of the three still returnable.
            search = ExchangeFromSale(view, sale);
            // Of the 3 sold, 1 was returned, so 2 remain available.
            Assert.Equal(2d, search.SelectedTicket.TicketItems.Single().AvailableQty);
        }

        [Fact]
        public void AnExchangeSaleBelowTheReturnIsRefused()
        {
            using var backOffice = new BackOffice();
            var view = SaleScreen(backOffice);
            var sale = Paid(view, (Coffee, 3));
            var search = ExchangeFromSale(view, sale, (Coffee, 1));
            search.DoneCommand.Execute(null);
            AppStart.WaitFor(() => view.ViewModel.CurrentTicket.IsExchangeReturnTicket ? view : null);
            // The first call moves from the return half to the sale half, as in the previous test.
            view.ViewModel.HandleExchangeTransaction().Wait();
            // One Tea at 2 is less than the 3 returned, so the second call must refuse.
            view.ViewModel.AddItem(Tea, qty: 1);
            // Dialogs are counted first so that only those shown after this point are checked.
            int shown = UserDialogs.Shown.Count;
            Assert.False(view.ViewModel.HandleExchangeTransaction().Result);
            Assert.Contains(UserDialogs.Shown.Skip(shown), d => d.Message == AppResources.SalesMustGreaterThanReturns);
        }

        /// <summary>On the payment page, picks the coupon method, types the code and taps Verify; returns the method's view model.</summary>
        private static RecieveReturnCouponPaymentMethod Verify(PaymentPage page, string code)
        {
            // The payment methods list is the ListView bound to the page model's PaymentMethods.
            var list = Tree(page).OfType<ListView>().Single(l => l.ItemsSource == page.ViewModel.PaymentMethods);
            // The row of the read-only return coupon method is the one that receives a coupon as
            // payment.
            int row = page.ViewModel.PaymentMethods.IndexOf(page.ViewModel.PaymentMethods.Single(m => m.PaymentMethodType == PaymentMethods.ReadOnlyReturnCoupon));
            // Tapping that row shows the coupon method's view, which the next line reads.
            list.NotifyRowTapped(row, null);
            var method = page.FindByName<RecieveReturnCouponPaymentMethodView>("returnCouponPaymentMethodView").ViewModel;
            method.Code = code;
            // Verify looks the code up; on success, Coupon is filled in asynchronously.
            method.OnVerifyCommand.Execute(null);
            return method;
        }

        [Fact]
        public void AReturnPaidByACouponPrintsItAndALaterSaleSpendsItOnce()
        {
            using var backOffice = new BackOffice();
            using var printer = new NetworkPrinter();
            var view = SaleScreen(backOffice);
            var repository = view.ViewModel.InMemoryDataRepository;
            MainNetworkPrinter(repository, printer.Port);
            // The station's coupon setting prints coupons with its receipt design; its return options allow general returns.
            repository.ReturnCouponSettings.PrintDesignTypeGUID = new Guid("c5200000-0000-0000-0000-000000000001");
            repository.ReturenedSalesOptions.bAllowReturnFromSales = false;
            ExtraInfo(view, "ReturnedSalesImage");
            AppStart.WaitFor(() => view.ViewModel.CurrentTicket.Type == (int)TicketType.ReturnedSales ? view : null);
            view.ViewModel.AddItem(Cake, qty: 1);
            var returned = view.ViewModel.CurrentTicket;
            var page = PaymentTests.Pay(view);
            // The whole refund of 5 goes to the return coupon method, so a coupon of 5 is issued.
            page.ViewModel.PaymentMethods.Single(m => m.PaymentMethodType == PaymentMethods.ReturnCoupon).PaymentValue = 5;
            // BackOnScreen pays, then waits until the screen has moved on from the returned
            // ticket.
            Journey.BackOnScreen(view, () => page.OnPaidClicked(null, EventArgs.Empty), () => view.ViewModel.CurrentTicket != returned);
            var coupon = returned.TicketModel.ReturnCoupon;
            Assert.Equal(5d, coupon.Amount);
            // The only print job is the coupon, since the return itself was not otherwise printed.
            Assert.NotEmpty(printer.Jobs().Single());

            // A sale of the same value paid by receiving the coupon, which the back office knows.
            view.ViewModel.AddItem(Cake, qty: 1);
            var sale = view.ViewModel.CurrentTicket;
            page = PaymentTests.Pay(view);
            // The code of the coupon just issued is verified against the back office.
            var method = Verify(page, coupon.Code);
            Assert.NotNull(AppStart.WaitFor(() => method.Coupon));
            // Deleted, it can be verified again.
            var buttons = Tree(page.FindByName<RecieveReturnCouponPaymentMethodView>("returnCouponPaymentMethodView")).OfType<Button>().ToList();
            ((IButtonController)buttons.Single(b => b.Text == AppResources.Delete)).SendClicked();
            // Deleting the verified coupon disables Delete and enables Verification again.
            Assert.Equal((false, true), (buttons.Single(b => b.Text == AppResources.Delete).IsEnabled, buttons.Single(b => b.Text == AppResources.Verification).IsEnabled));
            // The code is typed again before verifying a second time.
            method.Code = coupon.Code;
            ((IButtonController)buttons.Single(b => b.Text == AppResources.Verification)).SendClicked();
            Assert.NotNull(AppStart.WaitFor(() => method.Coupon));
            // Done applies the verified coupon as payment for the sale.
            method.OnDoneCommand.Execute(null);
            Journey.BackOnScreen(view, () => page.OnPaidClicked(null, EventArgs.Empty), () => view.ViewModel.CurrentTicket != sale);
            var spent = DataRepository.TicketsService.GetTicket(sale.Guid).Result.ReturnCouponPaymentMethods.Single();
            // The saved payment receives that coupon, marked as a receipt, for its full 5.
            Assert.Equal((coupon.GUID, true, 5d), (spent.ReturnCouponGUID, spent.IsReceipt, spent.Amount));

            // Spent once, it is refused the next time.
            view.ViewModel.AddItem(Cake, qty: 1);
            page = PaymentTests.Pay(view);
            int shown = UserDialogs.Shown.Count;
            // The same code verified a third time is refused with the used-coupon dialog, which
            // polling waits for among dialogs shown after the count.
            Verify(page, coupon.Code);
            Assert.NotNull(AppStart.WaitFor(() => UserDialogs.Shown.Skip(shown).FirstOrDefault(d => d.Message == AppResources.UsedCopunCode)));
        }

        /// <summary>
        /// An Offline station (with its own page models) keeps a held ticket on the device; it is
        /// uploaded later.
        /// </summary>
        [Theory]
        [InlineData("11111111-0000-0000-0000-000000000002")]
        public void OfflineAHeldTicketIsKeptOnTheDeviceAndResumed(string station)
        {
            using var backOffice = new BackOffice();
            var view = SaleScreen(backOffice, new Guid(station));
            // An Offline station's screen uses a view model type other than MaterialViewModel.
            Assert.NotEqual(typeof(MaterialViewModel), view.ViewModel.GetType());
            var held = view.ViewModel.CurrentTicket;
            view.ViewModel.AddItem(Tea, qty: 2);
            view.ViewModel.NewTicketCommand.Execute(null);
            Assert.NotNull(AppStart.WaitFor(() => view.ViewModel.OpenTicketsCount == 1 ? view : null));
            // The held ticket is kept on the device, so the back office's ticket service does not
            // have it yet.
            Assert.Null(DataRepository.TicketsService.GetTicket(held.Guid).Result);
            var list = ShiftTickets(view).FindByName<OpenedTicketsPage>("openedTicketsPageView").FindByName<CustomListView>("ticketListView");
            var ticket = AppStart.WaitFor(() => (list.ItemsSource as IEnumerable<TicketViewModel>)?.SingleOrDefault());
            list.Tap(ticket);
            // The ticket is matched by Guid because the resumed ticket may not be the same
            // instance that was listed.
            Assert.Equal(held.Guid, AppStart.WaitFor(() => view.ViewModel.CurrentTicket.Guid == held.Guid ? view.ViewModel.CurrentTicket : null)?.Guid);
        }
    }
}
