using System;
using System.Linq;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.PageModels;
using PosSmartDevices.Round;
using PosSmartDevices.Utilities;
using Plugin.Toasts;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    /// <summary>
    /// The rules a ticket's value rests on: rounding to the POS card's precision, the tax
    /// calculators, discounts and additions, number texts and the print mapping.
    /// </summary>
    public class TicketRulesTests
    {
        /// <summary>
        /// A registered station whose POS card, stored as the sync stores it, carries the rounding.
        /// </summary>
        internal static InMemoryDataRepository Station(RoundingType rounding = RoundingType.NoRounding, double precision = 0, bool gcc = false)
        {
            AppStart.Wipe();
            AppStart.Start();
            AppStart.StoreRegistration(5080);
            AppStart.Start();
            SqlLiteDataRepository.TypesService.Add(new PosCard { Guid = Guid.NewGuid(), Code = "7", RoundingType = (int)rounding, RoundingPrecision = precision, IsGCCTaxSystemEnable = gcc }).Wait();
            var repository = InMemoryDataRepository.GetInMemoryDataRepository();
            repository.FetchPosCard();
            repository.FetchBillType();
            repository.FetchProperties();
            return repository;
        }

        internal static BillType Bill(TaxType taxType, bool taxBeforeDiscount = false) => new BillType { TaxType = taxType, IsTaxCalculationBeforeDiscount = taxBeforeDiscount };

        /// <summary>
        /// A ticket built as MaterialViewModel.AddItem builds it: each line a material at a manual
        /// price.
        /// </summary>
        internal static TicketViewModel Ticket(BillType bill, TicketType type = TicketType.Sales, params (double price, float qty, double tax)[] lines)
        {
            var ticket = new TicketViewModel(ToastNotification.GetToastNotificator(), DependencyService.Get<IRuntimePlatformChecker>(), bill, type, null);
            foreach (var line in lines)
                Add(ticket, bill, new Material { GUID = Guid.NewGuid(), TaxRatio = line.tax }, line.price, line.qty);
            return ticket;
        }

        internal static TicketItemViewModel Add(TicketViewModel ticket, BillType bill, Material material, double price, float qty)
        {
            var item = TicketItemViewModel.Create(ticket, material, bill, ticket.toastNotificator, ticket.runtimePlatformChecker);
            item.Qty = qty;
            item.IsManualPrice = 1;
            item.Price = price;
            ticket.TicketItems.Add(item);
            ticket.CalculateSubTotal();
            ticket.UpdateTicketItemsNet();
            return item;
        }

        [Fact]
        public void RoundingUpAddsTheGapOnceAndCancellingRestoresTheDiscount()
        {
            Station(RoundingType.RoundingUp, 0.05);
            var ticket = Ticket(Bill(TaxType.VAT), TicketType.Sales, (10.76, 1, 15));
            ticket.IsDiscountPercentage = true;
            ticket.SetDiscountValue(0);
            Assert.Equal(12.374, ticket.Net, 3);

            RoundingFactory.Rounding(ticket);
            Assert.Equal(12.40, ticket.Net, 3);
            RoundingFactory.Rounding(ticket);
            Assert.Equal(12.40, ticket.Net, 3);

            RoundingFactory.CancelRounding(ticket);
            Assert.Equal(12.374, ticket.Net, 3);
            Assert.False(ticket.NetIsRounded);
            Assert.True(ticket.IsAdditionPercentage);
        }

        [Fact]
        public void RoundingDownTakesADiscountAndLeavesReturnsAndAnAlignedNetAlone()
        {
            Station(RoundingType.RoundingDown, 0.05);
            var ticket = Ticket(Bill(TaxType.None), TicketType.Sales, (12.37, 1, 0));
            RoundingFactory.Rounding(ticket);
            Assert.Equal(12.35, ticket.Net, 3);
            Assert.Equal(0.02, ticket.ValueToDiscount, 3);

            var aligned = Ticket(Bill(TaxType.None), TicketType.Sales, (12.35, 1, 0));
            RoundingFactory.Rounding(aligned);
            Assert.False(aligned.NetIsRounded);

            var returned = Ticket(Bill(TaxType.None), TicketType.ReturnedSales, (12.37, 1, 0));
            returned.RelationType = TicketRelationType.ReturnFromSale;
            RoundingFactory.Rounding(returned);
            Assert.Equal(12.37, returned.Net, 3);
        }

        [Fact]
        public void RoundingAnExchangeSaleCountsTheReturnedNet()
        {
            var repository = Station(RoundingType.RoundingUp, 0.05);
            var returned = Ticket(Bill(TaxType.None), TicketType.ReturnedSales, (8, 1, 0));
            var sale = Ticket(Bill(TaxType.None), TicketType.Sales, (20.37, 1, 0));
            returned.RelationType = sale.RelationType = TicketRelationType.GeneralExchange;
            repository.ExchangeTransaction = new ExchangeTransactionViewModel { SaleTicket = sale, SaleReturnTicket = returned };
            sale.ExchangeSaleTicketNet = repository.ExchangeTransaction.GetSaleTicketNet();
            Assert.Equal(12.37, sale.Net, 3);

            RoundingFactory.Rounding(sale);
            sale.ExchangeSaleTicketNet = repository.ExchangeTransaction.GetSaleTicketNet();
            Assert.Equal(12.40, sale.Net, 3);
            Assert.Equal(0.03, sale.ValueToAdd, 3);
        }
    }
}
