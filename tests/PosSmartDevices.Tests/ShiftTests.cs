using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Acr.UserDialogs;
using PosSmartDevices.Common;
using PosSmartDevices.Controls.CustomControls;
using PosSmartDevices.Controls.CustomControls.CustomRadioButton;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Pages;
using PosSmartDevices.Pages.ExternalOperations;
using PosSmartDevices.Resources;
using PosSmartDevices.Services.SqlLiteServices;
using PosSmartDevices.SqlLite;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    public class ShiftTests
    {
        private static readonly Guid Local = new Guid("c4000000-0000-0000-0000-000000000001");

        private static T Popup<T>() where T : class => AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<T>().LastOrDefault());

        private static IEnumerable<Element> Tree(Element element) => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        private static void Tap(RegisterPage page, string name)
        {
            var view = page.FindByName<View>(name);
            view.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(view);
        }

        private static void Click(Element page, string text) => ((IButtonController)Tree(page).OfType<Button>().First(b => b.Text == text)).SendClicked();

        private static ShownDialog Dialog(int from, string message) => AppStart.WaitFor(() => UserDialogs.Shown.Skip(from).FirstOrDefault(d => d.Message == message))
            ?? throw new Xunit.Sdk.XunitException("not shown: " + message + "; shown: " + string.Join(" | ", UserDialogs.Shown.Skip(from).Select(d => d.Message)));

        /// <summary>Runs one of a page model's own steps (private in the app) and waits for it.</summary>
        private static object Step(object model, string method) => ((dynamic)Declaring(model, method).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(model, null)).Result;

        /// <summary>The page model's class, or the base class of its mode's model, that declares the member.</summary>
        private static Type Declaring(object model, string member)
        {
            var type = model.GetType();
            while (type.GetMember(member, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Length == 0)
                type = type.BaseType;
            return type;
        }

        /// <summary>Raises a page model's Done, as the model itself does once its work is done.</summary>
        private static void RaiseDone(object model) => ((Action)Declaring(model, "Done").GetField("Done", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(model)).Invoke();

        /// <summary>The tests' seed with some of its text replaced, for a back office of one test's own.</summary>
        private static string Seed(string from, string to)
        {
            string seed = Path.Combine(Path.GetTempPath(), "pos-tests", "seed-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(seed, File.ReadAllText("seed.json").Replace(from, to));
            return seed;
        }

        /// <summary>
        /// Logged in with no shift: RegisterPage; open shift tapped, its opening cash loaded, Done
        /// refused by the subscription service; then the steps the page model takes once the
        /// device is authenticated, with the open path the service's reply would name.
        /// </summary>
        private static (RootPage, RegisterPage) OpenShift(BackOffice backOffice, bool freshSync = false, Guid? station = null, double openingCash = 100)
        {
            AppStart.Wipe();
            var root = Journey.LoggedIn(freshSync ? Journey.Synced(backOffice, Journey.OnlineStation) : Journey.SyncedStation(backOffice, station));
            var register = Assert.IsType<RegisterPage>(Host.Launcher.ShownPage());
            // A service that keeps the repository it first met, as a new process would meet the new one.
            typeof(SqlLiteShiftService).GetField("_inMemoryDataRepository", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(SqlLiteDataRepository.ShiftService, InMemoryDataRepository.GetInMemoryDataRepository());
            Tap(register, "openShiftButton");
            var open = Popup<OpenShiftPage>();
            Assert.NotNull(AppStart.WaitFor(() => open.ViewModel.OpeningCashList?.Count == 2 ? open.ViewModel.OpeningCashList : null));
            Assert.Equal(openingCash, open.ViewModel.OpeningCashList.Single(c => c.CurrenceyGUID == Local).OpeningCash);

            int shown = UserDialogs.Shown.Count;
            Constants.ShiftOpenURL = "";
            open.ViewModel.DoneCommand.Execute(null);
            Assert.NotNull(Dialog(shown, AppResources.DeviceAuthenticateMsgError));
            Assert.Null(InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift);

            Constants.ShiftOpenURL = "api/POSShifts/OpenShift";
            Assert.True((bool)Step(open.ViewModel, "SyncStationInfo"));
            Assert.True((bool)Step(open.ViewModel, "OpenShift"), string.Join(" | ", UserDialogs.Shown.Skip(shown).Select(d => d.Message)));
            RaiseDone(open.ViewModel);
            Assert.NotNull(AppStart.WaitFor(() => register.ViewModel.ExternalOperationsListItems?.Count == (openingCash == 0 ? 0 : 1) ? register : null));
            return (root, register);
        }

        [Fact]
        public void OpenShiftBehindTheSubscriptionCheckOpensItOnTheBackOffice()
        {
            using var backOffice = new BackOffice();
            var (root, register) = OpenShift(backOffice);

            var shift = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift;
            Assert.True(shift.IsOpenedShift);
            Assert.Same(shift, register.ViewModel.CurrentShift);
            Assert.Empty(PopupNavigation.Instance.PopupStack.OfType<OpenShiftPage>());
            Assert.Contains("\"" + shift.GUID + "\"", backOffice.Post("api/POSShifts/GetOpenShift/?stationGUID=" + Journey.OnlineStation, ""));
            var sale = Assert.IsType<MaterialView>(Journey.Menu(root, MenuType.Products));
            Assert.NotNull(AppStart.WaitFor(() => sale.ViewModel.CurrentTicket?.Number > 0 ? sale : null));
        }

        /// <summary>The station's main printer as the printer settings leave it: a network printer at 127.0.0.1.</summary>
        private static void MainNetworkPrinter(int port)
        {
            var repository = InMemoryDataRepository.GetInMemoryDataRepository();
            repository.AddPrinter(new DeviceConnectionInformation { Name = "Counter", IpAddress = "127.0.0.1", PortNumber = port.ToString(), SocketPrintingEnabled = true, IntefaceType = DeviceConnectionType.CONNECTION_ETHERNET }).Wait();
            var setting = repository.PrinterSettings.Single();
            setting.IsDefault = true;
            SqlLiteDataRepository.PrinterSettingService.UpdatePrintSettings(setting);
            repository.FetchAllPrinterSetting();
        }

        /// <summary>
        /// A new cash move with the central box from RegisterPage (direction 1 out, 0 in): it and
        /// the type chosen on its info page, whose closing brings back the operation page; the
        /// currency picked, which sets the central account; the amount typed. Returns the page,
        /// Done not yet pressed.
        /// </summary>
        private static ExternalOperationPage2 NewCashMove(RegisterPage register, string amount, int direction = 1)
        {
            Tap(register, "NewOperationImage");
            var page = Popup<ExternalOperationPage2>();
            Click(page, page.ViewModel.TransactionText);
            var info = Popup<ExternalOperationInfoPage>();
            Tree(info).OfType<CustomSfSegmentControl>().Single().SelectedIndex = direction;
            Tree(info).OfType<SFCustomRadioButton>().Single(r => Convert.ToInt32(r.Value) == 4).IsChecked = true;
            PopupNavigation.Instance.PopAsync().Wait();
            page = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<ExternalOperationPage2>().LastOrDefault());
            // The dollar picked, then the local currency again: the central account follows it.
            foreach (var currency in new[] { "USD", "LC" })
            {
                Click(page, page.ViewModel.CurrencyText);
                var currencies = Popup<ExternalOperationCurrencies>();
                Tree(currencies).OfType<SFCustomRadioButton>().Single(r => ((CurrencyItem)r.Value).Code == currency).IsChecked = true;
                AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.Contains(currencies) ? null : page);
            }
            page.ViewModel.CurrentExternalOperation.AmountValueText = amount;
            return page;
        }

        private static string Operation(BackOffice backOffice, Guid guid) =>
            backOffice.Post("api/ExternalOperation/GetAllExternalOperations?shiftGuid=" + InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID, "")
                .Split("},{").SingleOrDefault(o => o.Contains(guid.ToString()));

        [Fact]
        public void CashOutIsSavedListedEditedAndCancelledAndTheDrawerOpens()
        {
            using var backOffice = new BackOffice();
            using var printer = new NetworkPrinter();
            var (_, register) = OpenShift(backOffice);
            MainNetworkPrinter(printer.Port);

            // An empty amount is refused with the app's message; the page stays.
            var page = NewCashMove(register, "");
            int shown = UserDialogs.Shown.Count;
            page.ViewModel.DoneCommand.Execute(null);
            Assert.NotNull(Dialog(shown, AppResources.AmountMustBeGreaterThanZero));
            Assert.Contains(page, PopupNavigation.Instance.PopupStack);

            page.ViewModel.CurrentExternalOperation.AmountValueText = "30";
            page.ViewModel.DoneCommand.Execute(null);
            var listed = AppStart.WaitFor(() => register.ViewModel.ExternalOperationsListItems.FirstOrDefault(o => o.Type == ExternalOperationType.CentralCash));
            Assert.Equal((30, true, Local), (listed.Amount, listed.IsPayment, listed.Currency.CurGUID));
            Assert.Equal(new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA }, printer.Jobs().Single());
            Assert.Contains("\"Amount\":30", Operation(backOffice, listed.Guid));
            Assert.Contains("\"DebitAccountGUID\":\"a0000000-0000-0000-0000-000000000001\"", Operation(backOffice, listed.Guid));

            // Edited from the list.
            var list = register.FindByName<ListView>("ExternalOperationListView");
            list.NotifyRowTapped(register.ViewModel.ExternalOperationsListItems.IndexOf(listed), null);
            page = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<ExternalOperationPage2>().LastOrDefault());
            page.ViewModel.CurrentExternalOperation.AmountValueText = "40";
            page.ViewModel.DoneCommand.Execute(null);
            Assert.NotNull(AppStart.WaitFor(() => register.ViewModel.ExternalOperationsListItems.FirstOrDefault(o => o.Guid == listed.Guid && o.Amount == 40)));
            Assert.Contains("\"Amount\":40", Operation(backOffice, listed.Guid));

            // Cancelled from its row, confirmed.
            shown = UserDialogs.Shown.Count;
            register.ViewModel.ExternalOperationsListItems.Single(o => o.Guid == listed.Guid).OnDeleteCommand.Execute(null);
            Dialog(shown, AppResources.DeleteMsg).Press(AppResources.Delete);
            Assert.NotNull(AppStart.WaitFor(() => register.ViewModel.ExternalOperationsListItems.Count == 1 ? register : null));
            Assert.Contains("\"State\":1", Operation(backOffice, listed.Guid));
        }

        private static Shift CurrentShift => InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift;

        /// <summary>A ticket of this shift stored at the back office as the sale screen saves it: held (state 1) or paid in local cash (state 0).</summary>
        private static void Ticket(BackOffice backOffice, int state, int cash) => Assert.Equal("2", backOffice.Post("api/Tickets/Save",
            $"{{ \"Guid\": \"{Guid.NewGuid()}\", \"ShiftGUID\": \"{CurrentShift.GUID}\", \"State\": {state}, \"Type\": 0, \"Number\": 1, \"Net\": {cash}, " +
            $"\"CurrencyPaymentMethods\": [{{ \"CurrencyGUID\": \"{Local}\", \"PayType\": 1, \"Value\": {cash}, \"CurrencyVal\": 1 }}] }}"));

        private static bool OpenOnBackOffice(BackOffice backOffice) => backOffice.Post("api/POSShifts/GetOpenShift/?stationGUID=" + InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid, "").Contains(CurrentShift.GUID.ToString());

        [Fact]
        public void ShiftDigestTotalsTheShiftsTicketsAndOperations()
        {
            using var backOffice = new BackOffice();
            var (_, register) = OpenShift(backOffice);
            Ticket(backOffice, 0, 50);
            NewCashMove(register, "30").ViewModel.DoneCommand.Execute(null);
            Assert.NotNull(AppStart.WaitFor(() => register.ViewModel.ExternalOperationsListItems.FirstOrDefault(o => o.Type == ExternalOperationType.CentralCash)));

            Tap(register, "ShiftDigestImage");
            var digest = AppStart.WaitFor(() => Host.Launcher.ShownPage() as ShiftDigestPage);
            var groups = AppStart.WaitFor(() => digest.viewModel.ExpandedGroups);
            // Each line as shown, by its note: the local-currency amount; the cash balance's total.
            double Amount(string note) => groups.Single(g => g.Note == note).ListOfCurrency.Single(c => c.CurrencyGUID == Local).AmountValue;
            Assert.Equal(100, Amount(AppResources.OpeningCash));
            Assert.Equal(50, Amount(AppResources.SalesTicketTotal));
            Assert.Equal(-30, Amount(AppResources.CentralCashPayment));
            Assert.Equal(120, groups.Single(g => g.Note == AppResources.CurrentCashBalance).SumTransactionTotal);
        }

        /// <summary>
        /// Close shift tapped with a held ticket: the app asks, then cancels it; the close page
        /// loads the expected cash; the cash counted as expected; Done refused by the
        /// subscription service. Then the steps the page model takes once the device is
        /// authenticated, with the close path the reply would name (they stand in one private
        /// method with the check, so they are taken here as it takes them).
        /// </summary>
        private static void CloseShift(BackOffice backOffice, RegisterPage register, double expected = 100, bool heldTicket = true)
        {
            int shown = UserDialogs.Shown.Count;
            if (heldTicket)
                Ticket(backOffice, 1, 0);
            Tap(register, "closeShiftButton");
            if (heldTicket)
            {
                Dialog(shown, string.Format(AppResources.ThereIsOpenedTicket, 1)).PressOk();
                Dialog(shown, AppResources.DeleteConfirmation).PressOk();
            }
            var close = Popup<CloseShiftPage>();
            var cash = AppStart.WaitFor(() => close.ViewModel.CurrencyItemsList?.SingleOrDefault());
            Assert.Equal((Local, expected), (cash.CurrGUID, cash.ExpectedCash));
            Assert.Equal("0", backOffice.Post("api/Tickets/GetOpenedTicketsCount?shiftGuid=" + CurrentShift.GUID, ""));
            // Counted as expected, all of it left as float: nothing withdrawn to the central box.
            cash.CountedCash = expected;
            cash.FloatCash = expected;

            shown = UserDialogs.Shown.Count;
            Constants.ShiftCloseURL = "";
            close.ViewModel.DoneCommand.Execute(null);
            Assert.NotNull(Dialog(shown, AppResources.DeviceAuthenticateMsgError));
            // Refused: the close button is enabled again, so the user can retry.
            Assert.NotNull(AppStart.WaitFor(() => close.ViewModel.IsCloseShiftButtonEnable ? close : null));
            Assert.True(OpenOnBackOffice(backOffice));

            Constants.ShiftCloseURL = "api/POSShifts/CloseShift";
            Assert.True((bool)Step(close.ViewModel, "TransferData"));
            var shift = close.ViewModel.CurrentShift;
            shift.CurrencyItems = close.ViewModel.CurrencyItemsList.Select(c => new POSSDShiftCashCurrency { ShiftGUID = shift.GUID, CurrencyGUID = c.CurrGUID, FloatCash = c.FloatCash, FloatCashCurVal = c.ExchangeAverage, CountedCash = c.CountedCash, CentralBoxReceiptId = "" }).ToList();
            var closed = DataRepository.ShiftService.CloseShiftsAsync(shift).Result;
            Assert.Equal(1, closed.Result);
            shift.CloseDate = closed.CloseDate;
            RaiseDone(close.ViewModel);
            Assert.NotNull(AppStart.WaitFor(() => register.ViewModel.CurrentShift.IsClosedShift ? register : null));
        }

        [Fact]
        public void CloseShiftCancelsHeldTicketsAndClosesItBehindTheSubscriptionCheck()
        {
            using var backOffice = new BackOffice();
            var (_, register) = OpenShift(backOffice);
            CloseShift(backOffice, register);
            Assert.False(OpenOnBackOffice(backOffice));
            Assert.Contains("\"CountedCash\":100", backOffice.Post("api/POSShifts/GetCurrentShift/?posGuid=" + Journey.OnlineStation + "&employeeId=" + Journey.Cashier, ""));
            Assert.True(register.ViewModel.IsUncloseShiftEnabled);
        }

        /// <summary>The cashier may un-close shifts at this back office.</summary>
        private static string UnClosing() => Seed("01\", \"Name\": \"ClosingShift\", \"HasPermission\": true }",
            "01\", \"Name\": \"ClosingShift\", \"HasPermission\": true }, { \"GUID\": \"f0000000-0000-0000-0000-0000000000a1\", \"EmployeeGUID\": \"e0000000-0000-0000-0000-000000000001\", \"Name\": \"UnClosingShift\", \"HasPermission\": true }");

        [Fact]
        public void UnCloseReopensTheShiftWhereThePermissionAllows()
        {
            using var backOffice = new BackOffice(UnClosing());
            var (_, register) = OpenShift(backOffice, true);
            CloseShift(backOffice, register);

            int shown = UserDialogs.Shown.Count;
            Tap(register, "UnCloseShiftImage");
            Dialog(shown, AppResources.UnCloseShiftMsg).PressOk();
            Assert.NotNull(AppStart.WaitFor(() => register.ViewModel.CurrentShift.IsOpenedShift ? register : null));
            Assert.True(OpenOnBackOffice(backOffice));
        }

        [Fact]
        public void UnCloseIsRefusedWhenItsPermissionCannotBeAsked()
        {
            var backOffice = new BackOffice(UnClosing());
            var (_, register) = OpenShift(backOffice, true);
            CloseShift(backOffice, register);

            int shown = UserDialogs.Shown.Count;
            Tap(register, "UnCloseShiftImage");
            var prompt = Dialog(shown, AppResources.UnCloseShiftMsg);
            backOffice.Dispose();
            prompt.PressOk();
            Assert.NotNull(Dialog(shown, AppResources.UnableToUnCloseShiftMsg));
            Assert.False(register.ViewModel.CurrentShift.IsOpenedShift);
        }

        [Fact]
        public void ExchangeRatesRefreshOnTheAdvancedTimerWhenTheOptionIsOn()
        {
            using var backOffice = new BackOffice(Seed("01\", \"StationGUID\": \"11111111-0000-0000-0000-000000000001\", \"Name\": \"POSSD_ExchangeRate_Enabled\", \"Value\": \"0\" },",
                "01\", \"StationGUID\": \"11111111-0000-0000-0000-000000000001\", \"Name\": \"POSSD_ExchangeRate_Enabled\", \"Value\": \"1\" }, { \"GUID\": \"d0000000-0000-0000-0000-0000000000a1\", \"StationGUID\": \"11111111-0000-0000-0000-000000000001\", \"Name\": \"POSSD_ExchangeRate_Duration\", \"Value\": \"5\" },"));
            OpenShift(backOffice, true);
            try
            {
                // Every five minutes, from the open shift on.
                Assert.True(App.Timer.IsTimerEnabled);
                Assert.Equal(5 * 60000, App.Timer.Interval);
                var connection = SqlLiteDatabase.GetSqlLiteDataBase().Connection;
                connection.Execute("UPDATE CurrencyItem SET CurrencyVal = 9 WHERE Code = 'USD'");
                App.Timer.Interval = 200;
                Assert.NotNull(AppStart.WaitFor(() => connection.Table<CurrencyItem>().ToList().SingleOrDefault(c => c.Code == "USD" && c.CurrencyVal == 3.5)));
            }
            finally
            {
                App.Timer.StopTimer();
            }
        }

        /// <summary>
        /// The Offline station keeps its cash-in locally and sends it at the close; the Mix
        /// station, its server reachable, saves it on the back office at once. Both digest it and
        /// close through their own page models.
        /// </summary>
        [Theory]
        [InlineData(2, false)]
        [InlineData(3, true)]
        public void OfflineAndMixStationsTakeACashInDigestItAndClose(int station, bool savedAtOnce)
        {
            using var backOffice = new BackOffice();
            var (_, register) = OpenShift(backOffice, station: new Guid("11111111-0000-0000-0000-00000000000" + station), openingCash: 0);
            NewCashMove(register, "30", 0).ViewModel.DoneCommand.Execute(null);
            var listed = AppStart.WaitFor(() => register.ViewModel.ExternalOperationsListItems.FirstOrDefault(o => o.Type == ExternalOperationType.CentralCash));
            Assert.Equal((30, false), (listed.Amount, listed.IsPayment));
            Assert.Equal(savedAtOnce, Operation(backOffice, listed.Guid) != null);
            Assert.Equal(!savedAtOnce, SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<ExternalOperationModel>().ToList().Any(o => o.GUID == listed.Guid));

            Tap(register, "ShiftDigestImage");
            var digest = AppStart.WaitFor(() => Host.Launcher.ShownPage() as ShiftDigestPage);
            var groups = AppStart.WaitFor(() => digest.viewModel.ExpandedGroups);
            Assert.Equal(30, groups.Single(g => g.Note == AppResources.CurrentCashBalance).SumTransactionTotal);
            Click(digest, AppResources.Close);
            Assert.NotNull(AppStart.WaitFor(() => Host.Launcher.ShownPage() as RegisterPage));

            // An Offline close sends the shift's local operations to the back office first.
            CloseShift(backOffice, register, 30, false);
            Assert.Contains("\"Amount\":30", Operation(backOffice, listed.Guid));
            Assert.False(OpenOnBackOffice(backOffice));
        }
    }
}
