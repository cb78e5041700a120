/*
 * Pays sales on PaymentPage and checks the paid ticket that TicketsService returns afterwards.
 * Every test starts from a wiped app. SaleScreen syncs the Online station from an extended seed on
 * its first call, keeps a copy of that database in the static synced field, and restores the copy
 * on later calls. Each test adds two cakes, which make a net of 10, opens PaymentPage with Pay,
 * and drives the method views through Method, Enter, TapAmount and Ok before calling Paid. Saved
 * then waits for the sale screen to start its next ticket before reading the paid one back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Acr.UserDialogs;
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages;
using PosSmartDevices.Resources;
using PosSmartDevices.SqlLite;
using Rg.Plugins.Popup.Services;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    /// <summary>
    /// Paying a sale on PaymentPage, as the sale screen's pay button opens it: bank cards, foreign
    /// currencies, store credit and split payments, saved to the back office; then the rules the
    /// payment window keeps.
    /// </summary>
    public class PaymentTests
    {
        /// <summary>
        /// The item added twice to every ticket, for a net of 10.
        /// </summary>
        private static readonly Guid Cake = new Guid("c1000000-0000-0000-0000-000000000003");
        /// <summary>
        /// The Visa card that the paid ticket's bank card payment must carry.
        /// </summary>
        private static readonly Guid Visa = new Guid("5f000000-0000-0000-0000-000000000001");
        /// <summary>
        /// The currency that the dollar payment is saved with.
        /// </summary>
        private static readonly Guid Dollar = new Guid("c4000000-0000-0000-0000-000000000002");
        /// <summary>
        /// The customer that credit sales are recorded against; the back office's balance is
        /// checked against it.
        /// </summary>
        private static readonly Guid Customer = new Guid("70000000-0000-0000-0000-000000000001");

        /// <summary>
        /// The tests' seed with the cashier allowed to sell on credit, take foreign currencies and
        /// change their rate, and a second card on the station, taken from 5 with its verification
        /// number, in a file of its own.
        /// </summary>
        private static readonly Lazy<string> seed = new Lazy<string>(() =>
        {
            // Read from the test output folder, then extended below with three permissions for the
            // cashier and a second bank card.
            var root = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject();
            foreach (string permission in new[] { "SaleOfInstallments", "UseCurrInMatTrns", "ChangeCurrVal" })
                root["EmployeePermission"].AsArray().Add(JsonNode.Parse($"{{ \"GUID\": \"{Guid.NewGuid()}\", \"EmployeeGUID\": \"{Journey.Cashier}\", \"Name\": \"{permission}\", \"HasPermission\": true }}"));
            // A second card on the Online station, with a minimum of 5 and a required verification
            // number; ACardIsRefused tests both.
            root["BankCard"].AsArray().Add(JsonNode.Parse($"{{ \"GUID\": \"{Guid.NewGuid()}\", \"Name\": \"Master\", \"LatinName\": \"Master\", \"POSGuid\": \"{Journey.OnlineStation}\", " +
                "\"ReceiveAccGUID\": \"a0000000-0000-0000-0000-000000000001\", \"MinimumBalance\": 5, \"ForceVerificationNumber\": true }"));
            // A unique name per run in the temp folder. Lazy builds the file once, and every test
            // in the class shares it.
            string path = Path.Combine(Path.GetTempPath(), "pos-tests", "payment-seed-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, root.ToJsonString());
            return path;
        });

        /// <summary>A copy of the database just after the first sync from that seed.</summary>
        private static string synced;

        private static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// The cashier logged in on the Online station synced from that seed (the first time
        /// through ConnectionSettings, later on the database it left), the shift open: the sale
        /// screen, its ticket numbered.
        /// </summary>
        private static MaterialView SaleScreen(BackOffice backOffice)
        {
            // The app's data is wiped and leftover popups are closed, so nothing remains from an
            // earlier test.
            AppStart.Wipe();
            PopupNavigation.Instance.PopAllAsync().Wait();
            var connection = SqlLiteDatabase.GetSqlLiteDataBase().Connection;
            LaunchPage launch;
            // The first call syncs through the app and keeps a backup of the database it ends up
            // with.
            if (synced == null)
            {
                launch = Journey.Synced(backOffice, Journey.OnlineStation);
                connection.Backup(synced = Path.Combine(Path.GetTempPath(), "pos-tests", "payment-synced-" + Guid.NewGuid().ToString("N") + ".db3"));
            }
            else
            {
                // Later calls copy the saved database over the app's own database instead of
                // syncing again.
                using (var saved = new SQLiteConnection(synced))
                    saved.Backup(connection.DatabasePath);
                // The stored port is replaced by that of this test's back office, which the
                // restored copy does not know.
                connection.Update(new Properties { Key = Constants.Port, Value = backOffice.Port.ToString() });
                // The app is restarted on the restored database and must land on the launch page.
                launch = Assert.IsType<LaunchPage>(AppStart.Start());
            }
            Journey.ShiftOpenOnBackOffice(backOffice);
            Journey.LoggedIn(launch);
            var view = Assert.IsType<MaterialView>(Host.Launcher.ShownPage());
            // Waits until the sale screen's ticket has a number above 0.
            AppStart.WaitFor(() => view.ViewModel.CurrentTicket?.Number > 0 ? view : null);
            System.Threading.Tasks.Task.Delay(500).Wait();
            return view;
        }

        /// <summary>Taps the sale screen's pay button: PaymentPage shown with its methods.</summary>
        internal static PaymentPage Pay(MaterialView view)
        {
            // The pay button is the first StackLayout whose tap recognizer has a CommandParameter
            // equal to false (compared with Equals, since the parameter is boxed).
            var button = Tree(view).OfType<StackLayout>().First(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => Equals(t.CommandParameter, false)));
            button.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(button);
            // If PaymentPage does not appear, the failure names whichever page is shown.
            var page = AppStart.WaitFor(() => Host.Launcher.ShownPage() as PaymentPage) ?? throw new Xunit.Sdk.XunitException("no PaymentPage: " + Host.Launcher.ShownPage());
            // Returns only once the payment methods are loaded.
            AppStart.WaitFor(() => page.ViewModel.PaymentMethods?.Count > 0 ? page : null);
            return page;
        }

        /// <summary>Taps the method in PaymentPage's list: its view shown, a copy of it bound.</summary>
        private static PaymentMethodView Method(PaymentPage page, Func<PaymentMethod, bool> which)
        {
            // The method list is the ListView bound to the view model's PaymentMethods.
            var list = Tree(page).OfType<ListView>().Single(l => l.ItemsSource == page.ViewModel.PaymentMethods);
            // Single throws when no method or more than one matches; the row is tapped by its
            // index.
            list.NotifyRowTapped(page.ViewModel.PaymentMethods.IndexOf(page.ViewModel.PaymentMethods.Single(which)), null);
            // The container holds one child: the view of the tapped method.
            return (PaymentMethodView)page.FindByName<StackLayout>("paymentMethodViewContainer").Children.Single();
        }

        /// <summary>
        /// Selects by type, so it fails when two methods share one. Bank cards are chosen by name
        /// in the tests, through the other overload.
        /// </summary>
        private static PaymentMethodView Method(PaymentPage page, PaymentMethods type) => Method(page, m => m.PaymentMethodType == type);

        /// <summary>Types the amount in the method's view and taps OK.</summary>
        private static void Enter(PaymentPage page, PaymentMethodView method, double amount)
        {
            // Invariant culture keeps the decimal point as "." whatever the machine's culture is,
            // so 2.5 is typed as "2.5".
            Tree(method).OfType<Entry>().First().Text = amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // The amount goes into the first Entry in the view's tree.
            Ok(page, method);
        }

        /// <summary>Taps OK in the method's view; the page checks the amount (a card's against the card) and shows the ticket again.</summary>
        private static void Ok(PaymentPage page, PaymentMethodView method)
        {
            ((IButtonController)Tree(method).OfType<Button>().Single(b => b.Text == AppResources.Ok)).SendClicked();
            // Waits until the ticket's view is shown again, which happens after the page has
            // accepted the amount.
            AppStart.WaitFor(() => page.ViewModel.IsTransactionViewVisible ? page : null);
        }

        /// <summary>Taps the label of the change (or the amount still due) in the method's view: it is added to the amount.</summary>
        private static void TapAmount(PaymentMethodView method, string text)
        {
            // Only a label that has a gesture recognizer and exactly this text is taken.
            var label = Tree(method).OfType<Label>().Single(l => l.GestureRecognizers.Any() && l.Text == text);
            label.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(label);
        }

        /// <summary>Taps Paid on PaymentPage, as its button does once nothing remains.</summary>
        private static void Paid(PaymentPage page) => page.OnPaidClicked(null, EventArgs.Empty);

        /// <summary>The ticket as the back office keeps it, once the sale screen has started the next one.</summary>
        private static TicketModel Saved(MaterialView view, TicketViewModel ticket)
        {
            // Waits until the screen shows a new numbered ticket and the sale screen is the shown
            // page.
            AppStart.WaitFor(() => view.ViewModel.CurrentTicket != ticket && view.ViewModel.CurrentTicket?.Number > 0 && Host.Launcher.ShownPage() == view ? view : null);
            // The new ticket starts with no items.
            Assert.Empty(view.ViewModel.CurrentTicket.TicketItems);
            // Read by the paid ticket's Guid.
            var saved = DataRepository.TicketsService.GetTicket(ticket.Guid).Result;
            // The state is stored as an int, so the enum is cast before comparing.
            Assert.Equal((int)TicketState.Paid, saved.State);
            return saved;
        }

        /// <summary>On PaymentPage, the customer icon of the ticket's view, the customer tapped in the list and OK.</summary>
        private static void ChooseCustomer(PaymentPage page, string name)
        {
            // The customer icon sits inside the single child of TransactionViewContainer.
            var image = page.FindByName<StackLayout>("TransactionViewContainer").Children.Single().FindByName<View>("addCustomerImg");
            image.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(image);
            var customers = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<Pages.Customer.CustomersPage>().LastOrDefault());
            // Waits until the customers list has been filtered and filled.
            AppStart.WaitFor(() => customers.ViewModel.FilterdCustomers?.Count > 0 ? customers : null);
            // Matched by LocalizedName; passing NoneCustomer takes the customer off the ticket.
            customers.FindByName<CustomListView>("customerListView").Tap(customers.ViewModel.FilterdCustomers.Single(c => c.LocalizedName == name));
            ((IButtonController)Tree(customers).OfType<Button>().First(b => b.Text == AppResources.Ok)).SendClicked();
            // Waits until the customers popup has left the popup stack.
            AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.Contains(customers) ? null : page);
        }

        /// <summary>Taps OK in the method's view and waits for the app's refusal: the view stays.</summary>
        private static void Refused(PaymentPage page, PaymentMethodView method, string message)
        {
            // Dialogs already shown are skipped, so only the refusal raised by this OK counts.
            int shown = UserDialogs.Shown.Count;
            ((IButtonController)Tree(method).OfType<Button>().Single(b => b.Text == AppResources.Ok)).SendClicked();
            Assert.NotNull(AppStart.WaitFor(() => UserDialogs.Shown.Skip(shown).FirstOrDefault(d => d.Message == message)));
            // The method's view stays open after the refusal.
            Assert.True(page.ViewModel.IsPaymentMethodViewVisible);
        }

        /// <summary>
        /// A card payment of the whole net of 10 is saved as one bank card entry.
        /// </summary>
        [Fact]
        public void ASaleIsPaidByBankCard()
        {
            using var backOffice = new BackOffice(seed.Value);
            var view = SaleScreen(backOffice);
            view.ViewModel.AddItem(Cake, qty: 2);
            var ticket = view.ViewModel.CurrentTicket;
            var page = Pay(view);
            Enter(page, Method(page, m => m.PaymentMethodName == "Visa"), 10);
            // Card 10 against net 10 leaves nothing due and no change.
            Assert.Equal(0, page.ViewModel.ExpectedChange);
            Paid(page);

            var saved = Saved(view, ticket);
            Assert.Equal((Visa, 10d), (saved.BankCardPaymentMethods.Single().BankCardGUID, saved.BankCardPaymentMethods.Single().Value));
            // The card amount counts as collected.
            Assert.Equal(10, saved.CollectedValue);
        }

        /// <summary>
        /// The cashier changes the dollar rate, and the change is taken off in dollars.
        /// </summary>
        [Fact]
        public void ASaleIsPaidInDollarsAtTheRateTheCashierSetsAndTheChangeIsShownInDollars()
        {
            using var backOffice = new BackOffice(seed.Value);
            var view = SaleScreen(backOffice);
            view.ViewModel.AddItem(Cake, qty: 2);
            var ticket = view.ViewModel.CurrentTicket;
            var page = Pay(view);
            var dollars = Method(page, PaymentMethods.Currencies);
            // The first currency method shown is the dollar.
            Assert.Equal("Dollar", dollars.ViewModel.CurrencyItem.LocalizedName);
            // The rate of the day: 4 instead of the synced 3.5.
            var rate = Tree(dollars).OfType<Entry>().ElementAt(1);
            // Typed into the second Entry of the view, the rate field.
            rate.Text = "4";
            // Completed applies the typed rate.
            rate.SendCompleted();
            // 5 dollars handed over for 10: worth 20, 2.5 dollars back; the change tapped takes them off.
            Tree(dollars).OfType<Entry>().First().Text = "5";
            // 5 × 4 = 20 against a net of 10 is 10 too much, or 10 / 4 = 2.5 dollars; Refund shows
            // it as −2.5.
            Assert.Equal((20d, -2.5), (dollars.ViewModel.Equivalent, dollars.ViewModel.Refund));
            // Tapping the refund adds −2.5 to the 5 typed, which leaves 2.5 dollars.
            TapAmount(dollars, dollars.ViewModel.RefundtText);
            Assert.Equal(2.5, dollars.ViewModel.PaymentValue, 6);
            Ok(page, dollars);
            Assert.Equal(0, page.ViewModel.ExpectedChange);
            Paid(page);

            var paid = Saved(view, ticket).CurrencyPaymentMethods.Single();
            // Saved as 2.5 dollars at the cashier's rate of 4, not the synced 3.5.
            Assert.Equal((Dollar, (int)PaymentMethods.Currencies, 2.5, 4d), (paid.CurrencyGUID, paid.PayType, paid.Value, paid.CurrencyVal));
        }

        /// <summary>
        /// With a customer chosen, the whole net goes on credit.
        /// </summary>
        [Fact]
        public void ASaleIsPaidOnTheCustomersCredit()
        {
            using var backOffice = new BackOffice(seed.Value);
            var view = SaleScreen(backOffice);
            view.ViewModel.AddItem(Cake, qty: 2);
            var ticket = view.ViewModel.CurrentTicket;
            var page = Pay(view);
            ChooseCustomer(page, "Customer");
            var credit = Method(page, PaymentMethods.StoreCredit);
            // The method's text is the customer's name, then the currency's name in brackets.
            Assert.Equal("Customer (" + credit.ViewModel.CurrencyItem.LocalizedName + ")", credit.ViewModel.PaymentMethodText);
            Enter(page, credit, 10);
            Paid(page);

            var saved = Saved(view, ticket);
            // On credit, all 10 is later value and nothing is collected.
            Assert.Equal((Customer, 10d, 0d), (saved.CustomerGUID, saved.LaterValue, saved.CollectedValue));
            // The back office counts what the customer owes.
            Assert.Equal(10, DataRepository.CustomersService.GetCustomerBalanceAsync(Customer).Result);
        }

        /// <summary>
        /// Card 4, 1 dollar at 3.5, and cash for the rest.
        /// </summary>
        [Fact]
        public void ASaleIsSplitBetweenACardDollarsAndCash()
        {
            using var backOffice = new BackOffice(seed.Value);
            var view = SaleScreen(backOffice);
            view.ViewModel.AddItem(Cake, qty: 2);
            var ticket = view.ViewModel.CurrentTicket;
            var page = Pay(view);
            Enter(page, Method(page, m => m.PaymentMethodName == "Visa"), 4);
            Enter(page, Method(page, PaymentMethods.Currencies), 1);
            // 10 − 4 − 1 × 3.5 = 2.5 still due.
            Assert.Equal(2.5, page.ViewModel.ExpectedChange, 6);
            // The cash view offers what remains; tapped, it is the amount.
            var cash = Method(page, PaymentMethods.Cash);
            // Tapping what remains puts 2.5 into the cash amount.
            TapAmount(cash, cash.ViewModel.ExpectedChangetText);
            Ok(page, cash);
            Assert.Equal(0, page.ViewModel.ExpectedChange);
            Paid(page);

            var saved = Saved(view, ticket);
            Assert.Equal(4, saved.BankCardPaymentMethods.Single().Value);
            // Cash is saved as a currency entry at rate 1. The entries are sorted by PayType
            // descending so they compare in a fixed order.
            Assert.Equal(new[] { ((int)PaymentMethods.Currencies, 1d, 3.5), ((int)PaymentMethods.Cash, 2.5, 1d) },
                saved.CurrencyPaymentMethods.Select(p => (p.PayType, p.Value, p.CurrencyVal)).OrderByDescending(p => p.PayType));
            // All three payments together are collected: 4 + 3.5 + 2.5 = 10.
            Assert.Equal(10, saved.CollectedValue);
        }

        [Fact]
        public void WhenTheReceiptAsksBeforePrintingThePrintViewPaysAndOpensTheDrawerUnlessAllIsOnCredit()
        {
            // One printer serves both runs of the loop, so its jobs from both runs are checked
            // together at the end.
            using var printer = new NetworkPrinter();
            // The credit sale runs first, then the card sale, each on a fresh back office and sale
            // screen.
            foreach (bool onCredit in new[] { true, false })
            {
                using var backOffice = new BackOffice(seed.Value);
                var view = SaleScreen(backOffice);
                // The station's main printer, and a receipt design that asks before printing.
                var repository = view.ViewModel.InMemoryDataRepository;
                // A network printer at the stub's local port, with socket printing on.
                repository.AddPrinter(new DeviceConnectionInformation { Name = "Counter", IpAddress = "127.0.0.1", PortNumber = printer.Port.ToString(), SocketPrintingEnabled = true, IntefaceType = DeviceConnectionType.CONNECTION_ETHERNET }).Wait();
                var setting = repository.PrinterSettings.Single();
                // Marked as the default, saved, then reloaded into the repository.
                setting.IsDefault = true;
                SqlLiteDataRepository.PrinterSettingService.UpdatePrintSettings(setting);
                repository.FetchAllPrinterSetting();
                // The station's one related print design asks before printing.
                repository.RelatedPrintDesigns.Single().AskBeforePrinting = true;

                view.ViewModel.AddItem(Cake, qty: 2);
                var ticket = view.ViewModel.CurrentTicket;
                var page = Pay(view);
                if (onCredit)
                {
                    ChooseCustomer(page, "Customer");
                    Enter(page, Method(page, PaymentMethods.StoreCredit), 10);
                }
                else
                    Enter(page, Method(page, m => m.PaymentMethodName == "Visa"), 10);
                Paid(page);
                // Paid shows the print view instead of starting the next ticket at once.
                Assert.True(page.ViewModel.IsPrintSettingViewVisible);
                // No printer chosen: the ticket is paid without a receipt.
                var print = page.FindByName<PrinterSettingView>("printSettingView").ViewModel;
                Assert.False(print.IsSelectPrinterName);
                // With no printer name chosen, NewTicketComand pays the ticket and starts the next
                // one without a receipt.
                print.NewTicketComand.Execute(null);
                // Both the credit sale and the card sale end up paid.
                Saved(view, ticket);
            }
            // Only the card sale opened the drawer.
            Assert.Equal(new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA }, AppStart.WaitFor(() => printer.Jobs().SingleOrDefault()));
        }

        /// <summary>
        /// Cash of 4 leaves 6 due, and cash of 15 is 5 over. Paid is refused in both cases.
        /// </summary>
        [Fact]
        public void AnAmountShortOrOverIsNotPaid()
        {
            using var backOffice = new BackOffice(seed.Value);
            var view = SaleScreen(backOffice);
            view.ViewModel.AddItem(Cake, qty: 2);
            var page = Pay(view);
            // The second header reads Refund 5, not 9, so the cash of 15 replaces the earlier 4
            // instead of adding to it.
            foreach (var (cash, header) in new[] { (4d, AppResources.Remain + ": " + 6d.ToPrice()), (15d, AppResources.Refund + ": " + 5d.ToPrice()) })
            {
                Enter(page, Method(page, PaymentMethods.Cash), cash);
                Assert.Equal(header, page.ViewModel.ExpectedLabelHeaderText);
                // The command cannot run; the direct call below must also leave the page shown.
                Assert.False(page.ViewModel.MarkAsPaidCommand.CanExecute(null));
                Paid(page);
                Assert.Same(page, Host.Launcher.ShownPage());
            }
            // No paid ticket is stored in the shift.
            Assert.Empty(DataRepository.TicketsService.GetShiftTickets(TicketState.Paid).Result);
        }

        /// <summary>
        /// Credit without a customer on the ticket is refused, both when choosing the method and
        /// when paying.
        /// </summary>
        [Fact]
        public void StoreCreditNeedsTheTicketsCustomer()
        {
            using var backOffice = new BackOffice(seed.Value);
            var view = SaleScreen(backOffice);
            view.ViewModel.AddItem(Cake, qty: 2);
            var page = Pay(view);
            int shown = UserDialogs.Shown.Count;
            // Tapping credit while the ticket has no customer raises MustSpecifyCustomer.
            Method(page, PaymentMethods.StoreCredit);
            Assert.Contains(UserDialogs.Shown.Skip(shown), d => d.Message == AppResources.MustSpecifyCustomer);
            // The ticket's view stays shown; the credit view does not open.
            Assert.True(page.ViewModel.IsTransactionViewVisible);

            // Given on credit to the customer, who is then taken off the ticket: Paid is refused.
            ChooseCustomer(page, "Customer");
            // 6 on credit plus 4 in cash covers the net of 10.
            Enter(page, Method(page, PaymentMethods.StoreCredit), 6);
            Enter(page, Method(page, PaymentMethods.Cash), 4);
            // The customer is removed after the credit was entered.
            ChooseCustomer(page, AppResources.NoneCustomer);
            shown = UserDialogs.Shown.Count;
            Paid(page);
            Assert.Contains(UserDialogs.Shown.Skip(shown), d => d.Message == AppResources.MustSpecifyCustomer);
            Assert.Same(page, Host.Launcher.ShownPage());
            Assert.Empty(DataRepository.TicketsService.GetShiftTickets(TicketState.Paid).Result);
        }

        /// <summary>
        /// The Master card checks its minimum, then its verification number; cards together may not
        /// pass the net.
        /// </summary>
        [Fact]
        public void ACardIsRefusedBelowItsMinimumWithoutItsVerificationNumberOrAboveTheNet()
        {
            using var backOffice = new BackOffice(seed.Value);
            var view = SaleScreen(backOffice);
            view.ViewModel.AddItem(Cake, qty: 2);
            var page = Pay(view);
            var master = Method(page, m => m.PaymentMethodName == "Master");
            var amount = Tree(master).OfType<Entry>().First();
            var number = Tree(master).OfType<Entry>().Single(e => e.Placeholder == AppResources.EnterBankCardVerificationNumber);
            // 3 is below the card's minimum of 5.
            amount.Text = "3";
            Refused(page, master, AppResources.PaymentAmountLessThanMinimumBalance + " \"" + 5d.ToPrice() + "\"");
            // 6 is above the minimum, but no verification number is entered yet.
            amount.Text = "6";
            Refused(page, master, AppResources.EnterBankCardVerificationNumber);
            // This number is refused as invalid; "123456" below is accepted.
            number.Text = "123";
            Refused(page, master, AppResources.InvalidBankCardVerificationNumber);
            number.Text = "123456";
            Ok(page, master);
            // 6 by card leaves 4 due.
            Assert.Equal(4, page.ViewModel.ExpectedChange);

            // Cards and credit together may not go above the ticket's net.
            var visa = Method(page, m => m.PaymentMethodName == "Visa");
            // Visa 5 on top of Master 6 makes 11, above the net of 10.
            Tree(visa).OfType<Entry>().First().Text = "5";
            Refused(page, visa, AppResources.DefferedAmountGreaterThanTicketNet);
            // The refused amount leaves 4 still due.
            Assert.Equal(4, page.ViewModel.ExpectedChange);
        }

        [Fact]
        public void WithoutTheCashiersPermissionsNeitherCreditNorForeignCurrencyIsOffered()
        {
            // The default seed, without the extra cashier permissions or the second card.
            using var backOffice = new BackOffice();
            AppStart.Wipe();
            PopupNavigation.Instance.PopAllAsync().Wait();
            // Synced through the app directly; no saved database copy is used here.
            var launch = Journey.SyncedStation(backOffice);
            Journey.ShiftOpenOnBackOffice(backOffice);
            Journey.LoggedIn(launch);
            var view = Assert.IsType<MaterialView>(Host.Launcher.ShownPage());
            AppStart.WaitFor(() => view.ViewModel.CurrentTicket?.Number > 0 ? view : null);
            view.ViewModel.AddItem(Cake, qty: 2);
            // Only cash, bank cards and read-only return coupons are offered, in that order.
            Assert.Equal(new[] { PaymentMethods.Cash, PaymentMethods.BankCards, PaymentMethods.ReadOnlyReturnCoupon }, Pay(view).ViewModel.PaymentMethods.Select(m => m.PaymentMethodType));
            System.Threading.Tasks.Task.Delay(500).Wait();
        }
    }
}
