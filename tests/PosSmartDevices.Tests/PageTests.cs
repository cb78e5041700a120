using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xunit;

namespace PosSmartDevices.Tests
{
    /// <summary>
    /// The back office the pages ask, with its sample data, on 127.0.0.1; stopped once the
    /// pages' own calls to it have ended with their tests.
    /// </summary>
    public sealed class BackOfficeServer : IDisposable
    {
        private readonly BackOffice backOffice = new BackOffice(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(BackOfficeServer).Assembly.Location), "../../../../../stubs/BackOffice/seed.sample.json")));

        public int Port => backOffice.Port;

        public void Dispose() => backOffice.Dispose();
    }

    public class PageTests : IClassFixture<BackOfficeServer>
    {
        private readonly BackOfficeServer backOffice;

        public PageTests(BackOfficeServer backOffice)
        {
            this.backOffice = backOffice;
        }

        [Fact]
        public void EveryViewWithXamlIsBuilt()
        {
            BuildEveryView(backOffice.Port);
        }

        private static void BuildEveryView(int port)
        {
            // A station with a user on an open shift and a ticket of one item, as a login leaves it.
            var repository = TicketRulesTests.Station(port: port);
            repository.CurrentUser = new PosEmployee { Guid = Guid.NewGuid(), Name = "User", Permissions = new List<EmployeePermissionType>() };
            repository.CurrentShift = new Shift { GUID = Guid.NewGuid(), Code = "1", OpenDate = DateTime.Now };
            // The options and currencies a sync stores.
            SqlLiteDataRepository.ReturnedSalesOptionsService.Add(new ReturenedSalesOptions { StationGUID = repository.CurrentPosCard.Guid, bCash = true }).Wait();
            SqlLiteDataRepository.OptionsService.AddOrdersOptions(new OrdersOptions { GUID = Guid.NewGuid(), StationGUID = repository.CurrentPosCard.Guid }).Wait();
            SqlLiteDataRepository.CurrenciesService.AddAll(new List<CurrencyItem> { new CurrencyItem { CurGUID = Guid.NewGuid(), Name = "Currency", Code = "CUR", CurrencyVal = 1, IsDefault = true } }).Wait();
            repository.KeepProprtiesInMemory();
            var bill = repository.CurrentSalesBillType;
            var ticket = TicketRulesTests.Ticket(bill, TicketType.Sales, (10, 1, 0));
            repository.CurrentTicket = ticket;

            var given = new Dictionary<Type, object>
            {
                { typeof(TicketViewModel), ticket },
                { typeof(TicketItemViewModel), ticket.TicketItems[0] },
                { typeof(Material), ticket.TicketItems[0].Material },
                { typeof(Shift), repository.CurrentShift },
                { typeof(string), string.Empty },
                { typeof(object), ticket.TicketItems[0] },
                { typeof(Models.Orders.Driver), new Models.Orders.Driver { GUID = Guid.NewGuid(), Name = "Driver", IsTransient = false } },
                // The duplicates a coupon number finds.
                { typeof(List<POSSDReturnCoupon>), new List<POSSDReturnCoupon> { new POSSDReturnCoupon { TransactionDate = DateTime.Today, ExpiryDays = 30 }, new POSSDReturnCoupon { TransactionDate = DateTime.Today, ExpiryDays = 30, Type = 1 } } },
            };
            var sale = new Pages.MaterialView();
            sale.ViewModel.CurrentTicket = ticket;
            given[typeof(MaterialViewModel)] = sale.ViewModel;
            string error = null;
            object Build(Type type, int depth)
            {
                if (given.TryGetValue(type, out var value))
                    return value;
                if (type.IsValueType)
                    return Activator.CreateInstance(type);
                if (typeof(Delegate).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || depth > 3)
                    return null;
                foreach (var constructor in type.GetConstructors().OrderBy(c => c.GetParameters().Length))
                {
                    try
                    {
                        return constructor.Invoke(constructor.GetParameters().Select(p => Build(p.ParameterType, depth + 1)).ToArray());
                    }
                    catch (TargetInvocationException e) when (depth == 0)
                    {
                        Exception inner = e;
                        while (inner.InnerException != null)
                            inner = inner.InnerException;
                        error = inner.GetType().Name + " " + inner.Message + " " + inner.StackTrace?.Split('\n').FirstOrDefault(l => l.Contains("/src/"))?.Trim();
                    }
                    catch (TargetInvocationException)
                    {
                    }
                }
                return null;
            }

            // Views that open only in a state a job builds, left to the job tests: the close shift's
            // receipt numbers (expected cash from the back office), the special offer discounts (an
            // offer applied to the ticket or item), the order pages (a delivery order with the
            // station's shops and delivery areas; its events from the back office), a driver's trip
            // settlement (a driver with orders in delivery).
            var leftToJobs = new[] { "CentralBoxReceiptNumberPage", "SpecialOfferDiscountTicketPage", "SpecialOfferDiscountPage", "OrderPage", "OrderReviewPage", "DeliveryTripClosingOutOrdersPage" };
            var views = typeof(App).Assembly.GetTypes().Where(t => t.GetCustomAttribute<XamlFilePathAttribute>() != null && !t.IsAbstract && t.GetConstructors().Length > 0).ToList();
            Assert.True(views.Count > 100);
            var failed = views.Where(view => !leftToJobs.Contains(view.Name) && Build(view, 0) == null).Select(view => view.FullName + ": " + error).ToList();
            // The settings view started the auto-lock: the user logs off as the app does.
            App.CurrentApp.LogOff();
            Assert.Empty(failed);
        }
    }
}
