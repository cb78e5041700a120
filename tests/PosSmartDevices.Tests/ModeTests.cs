using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using PosSmartDevices.Common;
using System.Reflection;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    public class ModeTests
    {
        private static readonly Guid Tea = new Guid("c1000000-0000-0000-0000-000000000001");

        /// <summary>The station's cashier logged in with the shift open at the back office: the sale screen.</summary>
        private static MaterialView SaleScreen(BackOffice backOffice, Guid station)
        {
            var launch = Journey.SyncedStation(backOffice, station);
            Journey.ShiftOpenOnBackOffice(backOffice, station);
            Journey.LoggedIn(launch);
            var view = Assert.IsType<MaterialView>(Host.Launcher.ShownPage());
            // The ticket shown has its number, and the calls the screen starts without awaiting them have come back.
            AppStart.WaitFor(() => view.ViewModel.CurrentTicket?.Number > 0 ? view : null);
            HttpRequests.WaitUntilQuiet();
            return view;
        }

        /// <summary>Adds tea and pays the ticket on the sale screen, without printing.</summary>
        private static TicketViewModel Paid(MaterialView view, bool onDevice = false)
        {
            view.ViewModel.AddItem(Tea, qty: 2);
            var ticket = view.ViewModel.CurrentTicket;
            // The sale screen writes the ticket and its item to the device as they change; Pay comes after.
            if (onDevice)
            {
                Assert.NotNull(AppStart.WaitFor(() => SqlLite.SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<TicketItemModel>().FirstOrDefault(i => i.TicketGUID == ticket.Guid)));
                Assert.NotNull(AppStart.WaitFor(() => SqlLiteDataRepository.TicketsService.GetTicketByTicketGuid(ticket.Guid)));
            }
            Assert.Equal(ReturnCouponResultStatus.Success, view.ViewModel.PayCurrentTicket(false).Result);
            return ticket;
        }

        /// <summary>
        /// An Offline sale is saved on the device with the shift's own numbering, not at the back
        /// office; the upload that closing the shift runs after the subscription check sends it.
        /// </summary>
        [Fact]
        public void OfflineASaleIsSavedOnTheDeviceAndUploadedAtCloseShift()
        {
            using var backOffice = new BackOffice();
            var view = SaleScreen(backOffice, Journey.OfflineStation);
            var ticket = Paid(view, onDevice: true);
            var saved = SqlLiteDataRepository.TicketsService.GetTicketByTicketGuid(ticket.Guid);
            Assert.Equal(((int?)TicketState.Paid, 1, (int)TransferTicketState.NotTransferred), (saved.State, saved.Number, saved.TransferState));
            Assert.Null(DataRepository.TicketsService.GetTicket(ticket.Guid).Result);

            Assert.Equal(string.Empty, DependencyService.Get<DataSynchronizer>().TransferData(false).Result);
            Assert.Equal(4d, DataRepository.TicketsService.GetTicket(ticket.Guid).Result.Net);
            Assert.Equal((int)TransferTicketState.Transferred, SqlLiteDataRepository.TicketsService.GetTicketByTicketGuid(ticket.Guid).TransferState);
        }

        /// <summary>
        /// Clearing a payment list of an Offline ticket leaves its items stored on the device: only
        /// clearing the item list deletes them.
        /// </summary>
        [Fact]
        public void OfflineClearingAPaymentListKeepsTheStoredItems()
        {
            using var backOffice = new BackOffice();
            var view = SaleScreen(backOffice, Journey.OfflineStation);
            view.ViewModel.AddItem(Tea, qty: 2);
            var ticket = view.ViewModel.CurrentTicket;
            var items = SqlLite.SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<TicketItemModel>();
            Assert.NotNull(AppStart.WaitFor(() => items.FirstOrDefault(i => i.TicketGUID == ticket.Guid)));

            ticket.TicketModel.CurrencyPaymentMethods.Clear();
            // The delete runs without being awaited: the row must not go within two seconds.
            Assert.Null(AppStart.WaitFor(() => items.Count(i => i.TicketGUID == ticket.Guid) == 1 ? null : "gone", 2));
        }

        /// <summary>
        /// A Mix sale goes to the back office while it is reachable; while it is not, the next one
        /// is saved on the device with the shift's next number, and when it is back the page
        /// model's check uploads it and marks it transferred.
        /// </summary>
        [Fact]
        public void MixASaleWhileTheBackOfficeIsDownIsUploadedWhenItIsBack()
        {
            using var backOffice = new BackOffice();
            var view = SaleScreen(backOffice, Journey.MixStation);
            var online = Paid(view);
            Assert.Equal(1, DataRepository.TicketsService.GetTicket(online.Guid).Result.Number);

            // The network to the back office drops: the app is pointed at a port nothing listens on.
            HttpRequests.WaitUntilQuiet();
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            Configuration.Port = ((IPEndPoint)closed.LocalEndpoint).Port.ToString();
            closed.Stop();
            var local = Paid(view, onDevice: true);
            var saved = SqlLiteDataRepository.TicketsService.GetTicketByTicketGuid(local.Guid);
            Assert.Equal(((int?)TicketState.Paid, 2, (int)TransferTicketState.NotTransferred), (saved.State, saved.Number, saved.TransferState));
            Assert.Equal(2, SqlLite.SqlLiteDatabase.GetSqlLiteDataBase().Connection.Find<MixModeInfo>(saved.ShiftGUID).MaxSalesTicketNumber);

            HttpRequests.WaitUntilQuiet();
            Configuration.Port = backOffice.Port.ToString();
            Assert.True(view.ViewModel.IsInternetConnected().Result);
            Assert.Equal(2, DataRepository.TicketsService.GetTicket(local.Guid).Result.Number);
            Assert.Equal((int)TransferTicketState.Transferred, SqlLiteDataRepository.TicketsService.GetTicketByTicketGuid(local.Guid).TransferState);
        }

        /// <summary>
        /// A Mix sale the back office refuses (its shift closed there) is not reported as paid.
        /// </summary>
        [Fact]
        public void MixASaleTheBackOfficeRefusesIsNotSuccess()
        {
            using var backOffice = new BackOffice();
            var view = SaleScreen(backOffice, Journey.MixStation);
            backOffice.Post("api/POSShifts/CloseShift", $"{{ \"GUID\": \"{InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID}\", \"IsForcedClose\": true, \"CurrencyItems\": [] }}");
            view.ViewModel.AddItem(Tea, qty: 2);
            Assert.NotEqual(ReturnCouponResultStatus.Success, view.ViewModel.PayCurrentTicket(false).Result);
        }
    }
}
