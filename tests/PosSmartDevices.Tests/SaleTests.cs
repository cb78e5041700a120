using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Acr.UserDialogs;
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using PosSmartDevices.Controls.CustomControls.ExtendEntry;
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.GridViewModels;
using PosSmartDevices.Pages;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    public class SaleTests
    {
        private static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// The cashier logged in on the Online station with the shift open: the sale screen. The
        /// station's sales bill type is VAT and Cake is taxed 10%, as the back office would have them.
        /// </summary>
        private static MaterialView SaleScreen(BackOffice backOffice)
        {
            // A fresh install first, so that the app's data folder is the test run's own; no popup
            // of an earlier test stays open on the new start.
            AppStart.Wipe();
            PopupNavigation.Instance.PopAllAsync().Wait();
            var launch = Journey.SyncedStation(backOffice);
            var connection = SqlLite.SqlLiteDatabase.GetSqlLiteDataBase().Connection;
            connection.Execute("UPDATE BillType SET TaxType = ? WHERE GUID = ?", (int)TaxType.VAT, new Guid("b0000000-0000-0000-0000-000000000001"));
            connection.Execute("UPDATE Material SET TaxRatio = ? WHERE LatinName = ?", 10, "Cake");
            Journey.ShiftOpenOnBackOffice(backOffice);
            Journey.LoggedIn(launch);
            var view = Assert.IsType<MaterialView>(Host.Launcher.ShownPage());
            Numbered(view);
            return view;
        }

        /// <summary>
        /// Waits until the ticket shown has its number from the back office, then lets the calls
        /// the sale screen starts without awaiting them (the ticket number again, the held
        /// tickets' count) come back, so that none is cut when the back office stops.
        /// </summary>
        private static void Numbered(MaterialView view)
        {
            AppStart.WaitFor(() => view.ViewModel.CurrentTicket?.Number > 0 ? view : null);
            System.Threading.Tasks.Task.Delay(500).Wait();
        }

        /// <summary>Taps the material's tile among those the sale screen shows.</summary>
        private static void TapTile(MaterialView view, string name) =>
            view.listView.Tap(((IEnumerable<MaterialCellViewModel>)view.listView.ItemsSource).Single(m => m.LocalizedName == name));

        /// <summary>Taps the ticket discount icon, types the percentage and presses Done.</summary>
        private static void TicketDiscount(MaterialView view, double percentage)
        {
            typeof(MaterialView).GetMethod("TapGestureTicketDiscount_Tapped", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { null, EventArgs.Empty });
            var page = Assert.IsType<DiscountTicketPage>(PopupNavigation.Instance.PopupStack.Last());
            page.DiscountTicketViewModel.IsDiscountPercentage = true;
            page.FindByName<Entry>("discountEntry").Text = percentage.ToString();
            page.DiscountTicketViewModel.DoneCommand.Execute(null);
        }

        /// <summary>The station's main printer: the network printer stand-in.</summary>
        private static void MainPrinter(NetworkPrinter printer)
        {
            var repository = InMemoryDataRepository.GetInMemoryDataRepository();
            repository.AddPrinter(new DeviceConnectionInformation { Name = "Counter", IpAddress = "127.0.0.1", PortNumber = printer.Port.ToString(), SocketPrintingEnabled = true, IntefaceType = DeviceConnectionType.CONNECTION_ETHERNET }).Wait();
            var setting = repository.PrinterSettings.Single();
            setting.IsDefault = true;
            SqlLiteDataRepository.PrinterSettingService.UpdatePrintSettings(setting);
            repository.FetchAllPrinterSetting();
        }

        /// <summary>Scans a barcode into the sale screen's barcode entry.</summary>
        private static void Scan(MaterialView view, string barcode)
        {
            var entry = Tree(view).OfType<ExtendedEntry>().First();
            entry.Text = barcode;
            entry.SendCompleted();
        }

        /// <summary>The sale screen's cash button: the cash page shown, the amount typed on its pad and Enter pressed.</summary>
        private static CashPage CashPaid(MaterialView view, params string[] keys)
        {
            ((System.Threading.Tasks.Task)typeof(MaterialView).GetMethod("OnPayment", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { true })).Wait();
            var cash = Assert.IsType<CashPage>(Host.Launcher.ShownPage());
            var pad = cash.FindByName<KeyboardNumbersPad>("NumbersPad");
            foreach (string key in keys.Append(AppResources.Enter))
                ((IButtonController)Tree(pad).OfType<Button>().First(b => b.Text == key)).SendClicked();
            return cash;
        }

        [Fact]
        public void ATicketOfSeveralItemsIsPaidSavedAndPrinted()
        {
            using var backOffice = new BackOffice();
            using var printer = new NetworkPrinter();
            var view = SaleScreen(backOffice);
            MainPrinter(printer);

            // By search (within the station's default group, Drinks).
            var search = Tree(view).Single(e => e.GetType().Name == "CustomSearchBar");
            Tree(search).OfType<Entry>().Single().Text = "Coffee";
            ((IButtonController)Tree(search).OfType<Button>().Single()).SendClicked();
            TapTile(view, "Coffee");
            // By group tile: the group button opens the groups, Food's tile shows its materials.
            ((IButtonController)Tree(view).OfType<Button>().Single(b => b.Text == view.ViewModel.GroupName)).SendClicked();
            var groups = Assert.IsType<GroupPage>(PopupNavigation.Instance.PopupStack.Last());
            var groupList = Tree(groups).OfType<SfListView>().Single();
            groupList.Tap(((IEnumerable<CellViewModel>)groupList.ItemsSource).Single(g => g.LocalizedName == "Food"));
            TapTile(view, "Cake");
            TapTile(view, "Cake");
            // By barcode.
            Scan(view, "2000000000001");
            TicketDiscount(view, 10);

            // Coffee 3 + Cake 2 x 5 + Tea 2 = 15, less 10% = 13.5; Cake's VAT is 10% of its 10
            // less its share of the discount (1): 0.9.
            var ticket = view.ViewModel.CurrentTicket;
            Assert.Equal(new[] { ("Coffee", 1f), ("Cake", 2f), ("Tea", 1f) }, ticket.TicketItems.Select(i => (i.Material.LatinName, i.Qty)));
            Assert.Equal(1.5, ticket.ValueToDiscount, 6);
            Assert.Equal(0.9, ticket.TicketItems.Sum(i => i.Tax), 6);
            Assert.Equal(14.4, ticket.Net, 6);

            // Cash: 20 typed on the pad and Enter give the change; the print view's button pays.
            var cash = CashPaid(view, "2", "0");
            Assert.Equal(5.6.ToPrice(), cash.ViewModel.ChangeDueStr);
            Journey.BackOnScreen(view, () => cash.FindByName<PrinterSettingView>("printSettingView").ViewModel.NewTicketComand.Execute(null), () => Host.Launcher.ShownPage() == view);
            Numbered(view);
            Assert.NotSame(ticket, view.ViewModel.CurrentTicket);
            Assert.Empty(view.ViewModel.CurrentTicket.TicketItems);
            var saved = DataRepository.TicketsService.GetShiftTickets(TicketState.Paid).Result.Single();
            Assert.Equal(ticket.Guid, saved.Guid);
            Assert.Equal(14.4, saved.Net, 6);
            // The receipt: raster rows with ink in them.
            byte[] job = printer.Jobs().Single();
            Assert.Contains(job.Places(0x1B, 0x2A, 33), at => job.Skip(at + 5).Take((job[at + 3] + 256 * job[at + 4]) * 3).Any(b => b != 0));

            // A second sale on the same screen, with Show zero off: a cash page of its own, whose
            // 0 key still types 0; 10 for Tea's 2 gives 8 back.
            view.ViewModel.InMemoryDataRepository.Properties.Update(Constants.IsShowZero, false.ToString());
            Scan(view, "2000000000001");
            var second = view.ViewModel.CurrentTicket;
            var secondCash = CashPaid(view, "1", "0");
            Assert.NotSame(cash, secondCash);
            Assert.Equal(8d.ToPrice(), secondCash.ViewModel.ChangeDueStr);
            Journey.BackOnScreen(view, () => secondCash.FindByName<PrinterSettingView>("printSettingView").ViewModel.NewTicketComand.Execute(null), () => view.ViewModel.CurrentTicket != second);
            Numbered(view);
            Assert.Equal(2, DataRepository.TicketsService.GetTicket(second.Guid).Result.Net, 6);
            Assert.Equal(2, DataRepository.TicketsService.GetShiftTickets(TicketState.Paid).Result.Count);
        }

        [Fact]
        public void BarcodesThatMatchNothingOrSeveralMaterials()
        {
            using var backOffice = new BackOffice();
            var view = SaleScreen(backOffice);
            Scan(view, "9999999999999");
            var alert = Assert.IsType<AlertPage>(PopupNavigation.Instance.PopupStack.Last());
            Assert.Contains(Tree(alert).OfType<Label>(), l => l.Text == AppResources.NoResultFound);
            Assert.Empty(view.ViewModel.CurrentTicket.TicketItems);
            PopupNavigation.Instance.PopAllAsync().Wait();

            // Tea and Coffee share a barcode, as the back office may have them: the list asks
            // which, the cashier takes two Coffees.
            SqlLiteDataRepository.MaterialBarcodesService.AddAll(new[] { new MatExBarcode { Guid = Guid.NewGuid(), MatGuid = new Guid("c1000000-0000-0000-0000-000000000002"), MatUnit = 0, Barcode = "2000000000001" } }).Wait();
            Scan(view, "2000000000001");
            var common = Assert.IsType<CommonBarcodeMaterialsPage>(PopupNavigation.Instance.PopupStack.Last());
            var coffee = common.ViewModel.Materials.Single(m => m.LocalizedName == "Coffee");
            Assert.Equal(2, common.ViewModel.Materials.Count);
            coffee.Quantity = 2;
            coffee.OnNumberChanged.Execute(null);
            ((IButtonController)common.FindByName<MaterialsListView>("materialsList").FindByName<Button>("doneButton")).SendClicked();
            Assert.Equal(new[] { ("Coffee", 2f) }, view.ViewModel.CurrentTicket.TicketItems.Select(i => (i.Material.LatinName, i.Qty)));
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Numbered(view);
        }

        /// <summary>
        /// Additions on their pages: the line's operations open its addition, 5% typed there;
        /// the ticket addition icon opens the ticket's, 5% typed there; Done adds each to the net.
        /// </summary>
        [Fact]
        public void AdditionsTypedOnTheirPagesAreAddedToTheNet()
        {
            using var backOffice = new BackOffice();
            var view = SaleScreen(backOffice);
            TapTile(view, "Coffee");
            var list = Tree(view).OfType<ListView>().Single(l => l.ItemsSource == view.ViewModel.CurrentTicket.TicketItems);
            var row = Tree(((ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[0]).View).OfType<FFImageLoading.Forms.CachedImage>().Single(i => i.GestureRecognizers.Count > 0 && !i.IsSet(FFImageLoading.Forms.CachedImage.SourceProperty));
            row.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(row);
            var operations = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<Pages.TicketItemsOperations.TicketItemOperations>().LastOrDefault());
            operations.FindByName<View>("AdditionView").GestureRecognizers.OfType<TapGestureRecognizer>().Single().Command.Execute(null);
            var item = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<Pages.TicketItemsOperations.AdditionPage>().LastOrDefault());
            item.FindByName<Entry>("additionEntry").Text = "5";
            ((IButtonController)Tree(item).OfType<Button>().Single()).SendClicked();
            Assert.Equal(3.15, AppStart.WaitFor(() => view.ViewModel.CurrentTicket.Net == 3 ? null : (object)view.ViewModel.CurrentTicket.Net));

            typeof(MaterialView).GetMethod("TapGestureTicketAddition_Tapped", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { null, EventArgs.Empty });
            var page = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<AdditionTicketPage>().LastOrDefault());
            Tree(page).OfType<Syncfusion.XForms.Buttons.SfSegmentedControl>().Single().SelectedIndex = 1;
            page.FindByName<Entry>("additionEntry").Text = "5";
            ((IButtonController)Tree(page).OfType<Button>().Single()).SendClicked();

            var ticket = view.ViewModel.CurrentTicket;
            Assert.True(ticket.IsAdditionPercentage);
            Assert.Equal(3.3075, ticket.Net, 6);
        }

        [Fact]
        public void ADiscountAboveTheCashiersLimitNeedsTheSupervisorsPin()
        {
            using var backOffice = new BackOffice();
            var view = SaleScreen(backOffice);
            TapTile(view, "Tea");
            var ticket = view.ViewModel.CurrentTicket;
            foreach (string pin in new[] { "1111", Journey.SupervisorPassword })
            {
                int shown = UserDialogs.Shown.Count;
                // 20% is above the cashier's 10%: the supervisor's approval is asked for.
                TicketDiscount(view, 20);
                var approval = Assert.IsType<SuperVisorApprovalPage>(PopupNavigation.Instance.PopupStack.Last());
                foreach (var (box, digit) in new[] { "firstPinEntry", "secondPinEntry", "thirdPinEntry", "fourthPinEntry" }.Zip(pin, (b, d) => (b, d)))
                    approval.FindByName<Entry>(box).Text = digit.ToString();
                approval.ViewModel.DoneCommand.Execute(null);
                if (pin != Journey.SupervisorPassword)
                {
                    // Refused: the app says so and the discount is not set.
                    string refusal = string.Format(AppResources.SupervisorApprovalText, approval.ViewModel.GetCommandText(), string.Empty);
                    Assert.NotNull(AppStart.WaitFor(() => UserDialogs.Shown.Skip(shown).FirstOrDefault(d => d.Message == refusal)));
                    Assert.Equal(0, ticket.ValueToDiscount);
                    PopupNavigation.Instance.PopAllAsync().Wait();
                }
            }
            Assert.Equal(0.4, ticket.ValueToDiscount, 6);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Numbered(view);
        }
    }
}
