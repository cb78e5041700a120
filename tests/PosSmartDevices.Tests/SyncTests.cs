using System;
using System.Linq;
using PosSmartDevices.Models;
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Models.ShopModels;
using PosSmartDevices.Models.SpecialOffers;
using PosSmartDevices.PageModels;
using PosSmartDevices.SqlLite;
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
            Journey.Synced(backOffice, Journey.OnlineStation);

            Assert.Equal(Journey.OnlineStation, SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<PosCard>().Single().Guid);
            // Each patch group, with the seed's rows for station 1.
            Assert.Equal(new[] { 1, 3 }, new[] { Count<ShopInfo>(), Count<Options>() });
            Assert.Equal(new[] { 2, 4 }, new[] { Count<PosEmployee>(), Count<EmployeePermission>() });
            Assert.Equal(new[] { 2, 1, 1 }, new[] { Count<BillType>(), Count<ReturenedSalesOptions>(), Count<StationReturnCouponSetting>() });
            Assert.Equal(new[] { 1, 1, 1 }, new[] { Count<OrdersOptions>(), Count<Driver>(), Count<DeliveryArea>() });
            Assert.Equal(new[] { 1, 1, 1 }, new[] { Count<CodingInfoModel>(), Count<BankCard>(), Count<Salesman>() });
            Assert.Equal(new[] { 2, 2, 14, 1 }, new[] { Count<Customer>(), Count<CustomerAddressModel>(), Count<LocalTableField>(), Count<AreaModel>() });
            Assert.Equal(new[] { 2, 3, 2 }, new[] { Count<Group>(), Count<Material>(), Count<MatExBarcode>() });
            Assert.Equal(2, Count<CurrencyItem>());
            Assert.Equal(new[] { 1, 1 }, new[] { Count<RelatedPrintDesign>(), Count<PrintDesign>() });
            Assert.Equal(1, Count<SpecialOffer>());
            Assert.All(SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<SynchronizationPatch>().ToList(), p => Assert.True(p.IsSuccess, p.PatchName));
        }
    }
}
