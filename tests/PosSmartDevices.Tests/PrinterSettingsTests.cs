/*
 * Tests that drive the printer settings screen the way a user would, against an app state rebuilt
 * for each test by Station. Station resets storage, stores a registration, seeds a POS card and
 * its sales bill type through the sync's data services, then loads the in-memory repository. The
 * other helpers walk the logical element tree to reach controls: Fill types into the add-printer
 * popup and presses Done, OpenAddPrinter opens that popup, and SwipeAndTap taps the action
 * revealed by swiping the only printer row. The first test adds a printer that points at a local
 * NetworkPrinter, saves settings, opens the drawer, then edits the printer and deletes it; the
 * second checks that a printer with no IP is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.PageModels.Printing;
using PosSmartDevices.Pages.SettingViews;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using SwipeDirection = Syncfusion.ListView.XForms.SwipeDirection;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    public class PrinterSettingsTests
    {
        /// <summary>
        /// A registered station whose data the sync has stored (its POS card, its sales bill type
        /// and the given print designs, through the sync's own calls), loaded as the login loads it.
        /// </summary>
        internal static InMemoryDataRepository Station(PosCard posCard = null, List<RelatedPrintDesign> printDesigns = null, int backOfficePort = 5080)
        {
            // The app is started once on wiped storage and again after the registration is stored,
            // so the second start runs on a registered station with the given back office port.
            AppStart.Wipe();
            AppStart.Start();
            AppStart.StoreRegistration(backOfficePort);
            AppStart.Start();
            // A caller's card must have SaleBillTypeGUID set: the next steps read .Value, which
            // throws on a null GUID.
            posCard = posCard ?? new PosCard { Guid = Guid.NewGuid(), SaleBillTypeGUID = Guid.NewGuid() };
            // Each write is waited on, so the data is stored before the repository reads it.
            SqlLiteDataRepository.TypesService.Add(posCard).Wait();
            SqlLiteDataRepository.BillTypeService.AddAll(new[] { new BillType { GUID = posCard.SaleBillTypeGUID.Value } }).Wait();
            if (printDesigns != null)
                SqlLiteDataRepository.RelatedPrintDesignService.AddRelatedPrintDesign(printDesigns).Wait();
            var repository = InMemoryDataRepository.GetInMemoryDataRepository();
            repository.FetchPosCard();
            repository.KeepProprtiesInMemory();
            return repository;
        }

        private static IEnumerable<Element> Tree(Element element)
        {
            // Pre-order walk: the element itself, then each logical child's subtree in order;
            // visual-only parts are not reached.
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));
        }

        private static AddPrinterPage Shown()
        {
            // The top-most AddPrinterPage on the popup stack, or null when none is shown.
            return PopupNavigation.Instance.PopupStack.OfType<AddPrinterPage>().LastOrDefault();
        }

        /// <summary>
        /// Types into the page's fields as a user does, then presses Done.
        /// </summary>
        private static void Fill(AddPrinterPage page, string name, string ip, string port)
        {
            // A null value leaves its field untouched, so Fill(Shown(), null, null, "9101")
            // changes only the port. The Entry is looked up inside each LabelEntry, and Single
            // fails unless there is exactly one.
            foreach (var field in new[] { ("printerName", name), ("printerIp", ip), ("printerPort", port) })
                if (field.Item2 != null)
                    Tree(page.FindByName<LabelEntry>(field.Item1)).OfType<Entry>().Single().Text = field.Item2;
            ((IButtonController)page.FindByName<Button>("addPrinterBtn")).SendClicked();
        }

        private static AddPrinterPage OpenAddPrinter(PrintSettingsView view)
        {
            ((IButtonController)Tree(view).OfType<Button>().First(b => b.Text == AppResources.AddPrinterTitle)).SendClicked();
            return Shown();
        }

        /// <summary>
        /// Swipes the printer's row and taps the action the swipe shows.
        /// </summary>
        private static void SwipeAndTap(PrintSettingsView view, SwipeDirection direction)
        {
            var list = view.FindByName<CustomListView>("printersListView");
            // Single requires the list to hold exactly one printer.
            list.Swipe(view.ViewModel.Printers.Single(), direction, 100);
            // The swiped row must show exactly one BoxView; in the tests a right swipe leads to
            // editing and a left swipe to deleting.
            var action = Tree(list.SwipedView).OfType<BoxView>().Single();
            action.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(action);
        }

        [Fact]
        public void ANetworkPrinterIsAddedTestPrintedUpdatedAndDeleted()
        {
            var repository = Station();
            using (var printer = new NetworkPrinter())
            {
                var view = new PrintSettingsView();
                // The local printer's port is entered, so the stored printer points at the test
                // listener.
                Fill(OpenAddPrinter(view), "Counter", "127.0.0.1", printer.Port.ToString());
                var stored = SqlLiteDataRepository.PrinterService.GetAllModels().Single();
                Assert.Equal(("Counter", "127.0.0.1", printer.Port.ToString(), true), (stored.Name, stored.IpAddress, stored.PortNumber, stored.SocketPrintingEnabled));

                // Made the station's default printer, with two sales copies, on its settings
                // panel; then the drawer test.
                view.FindByName<CustomListView>("printersListView").Tap(view.ViewModel.Printers.Single());
                Assert.True(view.ViewModel.IsPrinterInfoVisible);
                view.ViewModel.CurrentPrinter.IsDefault = true;
                view.ViewModel.CurrentPrinter.SalesMainCopyCount = 2;
                view.SavePrintingSettings();
                // With ?. a timeout yields a null-versus-2 mismatch in the assertion rather than a
                // NullReferenceException.
                Assert.Equal(2, AppStart.WaitFor(() => repository.MainPrinter)?.SalesMainCopyCount);
                view.ViewModel.OpenCashDrawerCommand.Execute(null);
                // Exactly one job reached the printer, so saving the settings sent nothing to it
                // and the drawer command sent these bytes.
                Assert.Equal(new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA }, printer.Jobs().Single());

                SwipeAndTap(view, SwipeDirection.Right);
                Fill(Shown(), null, null, "9101");
                Assert.Equal("9101", AppStart.WaitFor(() => SqlLiteDataRepository.PrinterService.GetAllModels().SingleOrDefault(p => p.PortNumber == "9101"))?.PortNumber);
                // The name survives the edit because Fill left the name field alone.
                Assert.Equal("Counter", view.ViewModel.Printers.Single().deviceConnectionInfo.Name);

                SwipeAndTap(view, SwipeDirection.Left);
                // The delete clears both the stored rows and the view model's list.
                Assert.Empty(SqlLiteDataRepository.PrinterService.GetAllModels());
                Assert.Empty(view.ViewModel.Printers);
            }
        }

        [Fact]
        public void APrinterWithoutAnAddressIsRefused()
        {
            Station();
            var page = OpenAddPrinter(new PrintSettingsView());
            // The count is taken first, so Skip(shown) sees only the dialogs this fill raised.
            int shown = UserDialogs.Shown.Count;
            Fill(page, "Counter", null, "9100");
            Assert.Equal(AppResources.PrinterSettingPrinterIPIsRequired, UserDialogs.Shown.Skip(shown).Single().Message);
            // The refused page stays on top instead of closing.
            Assert.Same(page, Shown());
            Assert.Empty(SqlLiteDataRepository.PrinterService.GetAllModels());
        }
    }
}
