using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Acr.UserDialogs;
using PosSmartDevices.Controls.Progress;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Models.ShopModels;
using PosSmartDevices.Models.SpecialOffers;
using PosSmartDevices.PageModels;
using PosSmartDevices.Resources;
using PosSmartDevices.SqlLite;
using Rg.Plugins.Popup.Services;
using Xunit;

namespace PosSmartDevices.Tests
{
    public class SyncTests
    {
        private static int Count<T>() where T : new() => SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<T>().Count();

        [Fact]
        public void FullSyncStoresEachGroupOfTheStation()
        {
            using var backOffice = new BackOffice();
            Journey.ChooseStationAndSync(Journey.ConnectionSettings(backOffice), Journey.OnlineStation);
            Assert.NotNull(AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<SyncProgress>().FirstOrDefault()));
            Assert.NotNull(AppStart.WaitFor(() => Host.Launcher.ShownPage() as LaunchPage, 60));
            // Closed on completion with no group failed.
            Assert.Empty(PopupNavigation.Instance.PopupStack);

            Assert.Equal(Journey.OnlineStation, SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<PosCard>().Single().Guid);
            // Each patch group, with the seed's rows for station 1.
            Assert.Equal(new[] { 1, 3 }, new[] { Count<ShopInfo>(), Count<Options>() });
            Assert.Equal(new[] { 2, 6 }, new[] { Count<PosEmployee>(), Count<EmployeePermission>() });
            Assert.Equal(new[] { 2, 1, 1 }, new[] { Count<BillType>(), Count<ReturenedSalesOptions>(), Count<StationReturnCouponSetting>() });
            Assert.Equal(new[] { 1, 1, 1 }, new[] { Count<OrdersOptions>(), Count<Driver>(), Count<DeliveryArea>() });
            Assert.Equal(new[] { 1, 1, 1 }, new[] { Count<CodingInfoModel>(), Count<BankCard>(), Count<Salesman>() });
            Assert.Equal(new[] { 2, 2, 14, 1 }, new[] { Count<Customer>(), Count<CustomerAddressModel>(), Count<LocalTableField>(), Count<AreaModel>() });
            Assert.Equal(new[] { 2, 3, 2 }, new[] { Count<Group>(), Count<Material>(), Count<MatExBarcode>() });
            Assert.Equal(2, Count<CurrencyItem>());
            Assert.Equal(new[] { 1, 1 }, new[] { Count<RelatedPrintDesign>(), Count<PrintDesign>() });
            Assert.Equal(1, Count<SpecialOffer>());
            Assert.All(Patches(), p => Assert.True(p.IsSuccess, p.PatchName));
        }

        private static readonly string Customer = JsonNode.Parse(File.ReadAllText("seed.json"))["Customer"][0].ToJsonString();

        /// <summary>The back office's customer 1 changed there, as its own users change it.</summary>
        private static void ChangeCustomer(BackOffice backOffice, string name)
        {
            var customer = JsonNode.Parse(Customer);
            customer["CustomerName"] = name;
            Assert.Equal("1", backOffice.Post("api/Customers/AddOrUpdateCustomer", new JsonObject { ["Customer"] = customer, ["StationGuid"] = Journey.OnlineStation.ToString() }.ToJsonString()));
        }

        private static string StoredCustomerName() => SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<Customer>().Single(c => c.CustomerName != null && c.GUID == new Guid("70000000-0000-0000-0000-000000000001")).CustomerName;

        private static List<SynchronizationPatch> Patches() => SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<SynchronizationPatch>().ToList();

        [Fact]
        public void CheckedGroupSyncsAgainFromSettings()
        {
            using var backOffice = new BackOffice();
            var root = Journey.LoggedIn(backOffice);
            ChangeCustomer(backOffice, "Customer B");
            Journey.SyncFromSettings(root, "SynchronizeCustomers");
            Assert.Equal("Customer B", StoredCustomerName());
            Assert.True(Patches().All(p => p.IsSuccess));
        }

        [Fact]
        public void FailedGroupLogsOutAndSyncsAgainAtTheNextLogin()
        {
            // The back office holds a customer the app can't read: the Customer group fails.
            string seed = Path.GetTempFileName();
            File.WriteAllText(seed, File.ReadAllText("seed.json").Replace("\"Debit\": 0, \"Credit\": 0", "\"DiscRatio\": \"none\""));
            using var backOffice = new BackOffice(seed);
            File.Delete(seed);
            Journey.Synced(backOffice, Journey.OnlineStation);
            var customerPatch = Patches().Single(p => !p.IsSuccess);
            Assert.Equal((int)SyncPatchType.Customer, customerPatch.PatchType);
            var progress = (SyncProgressViewModel)PopupNavigation.Instance.PopupStack.OfType<SyncProgress>().Single().BindingContext;
            Assert.Equal(1, progress.TotalFailedSyncCount);

            // Mended at the back office; the app started again: the login syncs the failed group first.
            ChangeCustomer(backOffice, "Customer");
            var launch = Assert.IsType<LaunchPage>(AppStart.Start());
            Journey.LoggedIn(launch);
            Assert.Equal("Customer", StoredCustomerName());
            Assert.True(Patches().All(p => p.IsSuccess));
        }

        [Fact]
        public void UnreachableServerGivesTheMessageAndWritesNoSyncState()
        {
            var backOffice = new BackOffice();
            var page = Journey.ConnectionSettings(backOffice);
            backOffice.Dispose();
            int shown = UserDialogs.Shown.Count;
            Journey.ChooseStationAndSync(page, Journey.OnlineStation);

            Assert.NotNull(AppStart.WaitFor(() => UserDialogs.Shown.Skip(shown).FirstOrDefault(d => d.Message == AppResources.NoInternetConnectionMsg)));
            Assert.Same(page, Host.Launcher.ShownPage());
            var connection = SqlLiteDatabase.GetSqlLiteDataBase().Connection;
            Assert.False(SqlLiteDataRepository.DeviceInfoService.Get().IsDataSyncCompleted);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { Count<PosCard>(), Count<PosEmployee>(), Count<Material>() });
            Assert.Empty(connection.Table<SynchronizationPatch>().ToList());
        }
    }
}
