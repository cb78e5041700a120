/*
 * Checks the rules that set a ticket's value: rounding the net to the POS card's precision,
 * picking a tax calculator from the bill type and GCC switch, spreading and bounding discounts and
 * additions, formatting number texts, composing bill codes and mapping customer fields for print.
 * Each test first calls Station, which wipes and re-registers the app so the card's settings hold
 * for that test. It then builds tickets with Ticket and Add and asserts on their totals. Tickets
 * read the shared repository, for example ExchangeTransaction and CurrentShift, so each test sets
 * those before it builds the tickets that use them.
 */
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
        internal static InMemoryDataRepository Station(RoundingType rounding = RoundingType.NoRounding, double precision = 0, bool gcc = false, int port = 5080)
        {
            // Registration is stored between two Start calls, and only then is the card added and
            // fetched into the repository; the rounding tests rely on the card's type and
            // precision being in the repository.
            AppStart.Wipe();
            AppStart.Start();
            AppStart.StoreRegistration(port);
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
            // The last constructor argument is null for every ticket built here.
            var ticket = new TicketViewModel(ToastNotification.GetToastNotificator(), DependencyService.Get<IRuntimePlatformChecker>(), bill, type, null);
            foreach (var line in lines)
                Add(ticket, bill, new Material { GUID = Guid.NewGuid(), TaxRatio = line.tax }, line.price, line.qty);
            return ticket;
        }

        /// <summary>
        /// Sets the quantity, the manual-price flag and the price on a new item, then recalculates
        /// the subtotal and the item nets; tests read Net and item Tax straight after Add.
        /// </summary>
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
            // 10.76 at 15 % VAT gives 12.374; rounding up to 0.05 gives 12.40, a gap of 0.026.
            Station(RoundingType.RoundingUp, 0.05);
            var ticket = Ticket(Bill(TaxType.VAT), TicketType.Sales, (10.76, 1, 15));
            ticket.IsDiscountPercentage = true;
            ticket.SetDiscountValue(0);
            Assert.Equal(12.374, ticket.Net, 3);

            RoundingFactory.Rounding(ticket);
            Assert.Equal(12.40, ticket.Net, 3);
            // A second Rounding leaves 12.40, so the gap is added only once.
            RoundingFactory.Rounding(ticket);
            Assert.Equal(12.40, ticket.Net, 3);

            // Cancelling brings back the unrounded 12.374 and leaves the addition in percentage
            // mode.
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
            // 12.37 rounded down to 0.05 gives 12.35, and the 0.02 becomes a discount.
            RoundingFactory.Rounding(ticket);
            Assert.Equal(12.35, ticket.Net, 3);
            Assert.Equal(0.02, ticket.ValueToDiscount, 3);

            var aligned = Ticket(Bill(TaxType.None), TicketType.Sales, (12.35, 1, 0));
            // 12.35 is already a multiple of 0.05, so the net is not marked as rounded.
            RoundingFactory.Rounding(aligned);
            Assert.False(aligned.NetIsRounded);

            var returned = Ticket(Bill(TaxType.None), TicketType.ReturnedSales, (12.37, 1, 0));
            returned.RelationType = TicketRelationType.ReturnFromSale;
            // A return from a sale keeps its 12.37 net.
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
            // The sale's exchange net is 20.37 − 8 = 12.37. It is set again after each change to
            // either ticket, because Net is read from it.
            sale.ExchangeSaleTicketNet = repository.ExchangeTransaction.GetSaleTicketNet();
            Assert.Equal(12.37, sale.Net, 3);

            RoundingFactory.Rounding(sale);
            sale.ExchangeSaleTicketNet = repository.ExchangeTransaction.GetSaleTicketNet();
            Assert.Equal(12.40, sale.Net, 3);
            Assert.Equal(0.03, sale.ValueToAdd, 3);

            // Returns worth more than the sale: the customer is paid, so rounding up is a discount.
            RoundingFactory.CancelRounding(sale);
            // Now the returns are 8 + 20 = 28 against a sale of 20.37, so 7.63 is owed to the
            // customer.
            Add(returned, Bill(TaxType.None), new Material { GUID = Guid.NewGuid() }, 20, 1);
            sale.ExchangeSaleTicketNet = repository.ExchangeTransaction.GetSaleTicketNet();
            Assert.True(sale.IsPayTicket);
            RoundingFactory.Rounding(sale);
            sale.ExchangeSaleTicketNet = repository.ExchangeTransaction.GetSaleTicketNet();
            // The 0.02 discount lowers the sale to 20.35, so the payout is 28 − 20.35 = 7.65.
            Assert.Equal(7.65, sale.Net, 3);
            Assert.Equal(0.02, sale.ValueToDiscount, 3);
        }

        [Fact]
        public void TheBillTypeAndTheGccSwitchPickTheTaxCalculator()
        {
            Station();
            // VAT adds tax on top of the price: 100 × 2 = 200, tax 30, total 230.
            var vat = Ticket(Bill(TaxType.VAT), TicketType.Sales, (100, 2, 15)).TicketItems[0];
            Assert.Equal(30, vat.Tax, 3);
            Assert.Equal(230, vat.NetPriceWithTax, 3);
            // TTC prices include the tax: 115 / 1.15 = 100, so the tax is 15.
            var ttc = Ticket(Bill(TaxType.TTC), TicketType.Sales, (115, 1, 15)).TicketItems[0];
            Assert.Equal(100, ttc.Value, 3);
            Assert.Equal(115, ttc.NetPriceWithTax, 3);
            Assert.Equal(0, Ticket(Bill(TaxType.None), TicketType.Sales, (100, 1, 15)).TicketItems[0].Tax);

            // Station is called again to wipe the app and re-register it with the GCC switch on.
            Station(gcc: true);
            var bill = Bill(TaxType.VAT);
            bill.GCCIsPriceIncludeTax = true;
            var gcc = Ticket(bill, TicketType.Sales, (115, 1, 15));
            Assert.Equal(15, gcc.TicketItems[0].Tax, 3);
            // A GCC bill whose prices include tax switches the ticket to TTC.
            Assert.Equal(TaxType.TTC, gcc.TaxType);
        }

        [Fact]
        public void TheTicketDiscountIsSharedOverItemsAndLowersTheirTaxUnlessTaxComesFirst()
        {
            Station();
            // The two cases are whether tax is calculated after the discount or before it.
            foreach (var (taxFirst, net) in new[] { (false, 218.5), (true, 220.0) })
            {
                var ticket = Ticket(Bill(TaxType.VAT, taxFirst), TicketType.Sales, (60, 1, 15), (140, 1, 15));
                ticket.IsDiscountPercentage = false;
                ticket.SetDiscountValue(10);
                // The 10 discount is shared by value: 10 × 60 / 200 = 3 for the first line.
                Assert.Equal(3, ticket.TicketItems[0].TaxState.ItemShareOfTotalDiscount, 3);
                // Tax after the discount gives (200 − 10) × 1.15 = 218.5. Tax first gives 200 ×
                // 1.15 − 10 = 220.
                Assert.Equal(net, ticket.Net, 3);
            }
        }

        [Fact]
        public void AGccReturnFromASaleGivesBackTheOriginalTaxByQuantity()
        {
            var repository = Station(gcc: true);
            var bill = Bill(TaxType.VAT);
            var material = new Material { GUID = Guid.NewGuid(), TaxRatio = 15, TaxCoding = 1 };
            var original = Ticket(bill);
            // The original line's tax is set directly to 15 for a quantity of 3.
            Add(original, bill, material, 33, 3).Tax = 15;
            repository.ExchangeTransaction = new ExchangeTransactionViewModel { OriginalSaleTicket = original };
            var returned = Ticket(bill, TicketType.ReturnedSales);
            returned.RelationType = TicketRelationType.ReturnFromSale;
            // Returning 2 of the 3 units gives back 15 × 2 / 3 = 10 of the original tax.
            var item = Add(returned, bill, material, 33, 2);
            Assert.Equal(10, item.Tax, 3);
            Assert.True(item.TaxState.IsGCCEnableWithReturnTicketOrExchangeFromSale);
            Assert.Equal("SR", item.GCCTaxCode);
        }

        [Fact]
        public void DiscountsAndAdditionsOutsideTheirBoundsBecomeZero()
        {
            Station();
            var ticket = Ticket(Bill(TaxType.None), TicketType.Sales, (20, 5, 0), (100, 1, 0));
            var item = ticket.TicketItems[0];
            item.DiscountType = DiscountType.Value;
            // The line is 20 × 5 = 100, so a value discount of 150 exceeds it and is reset to 0.
            item.DiscountValue = 150;
            Assert.Equal(0, item.DiscountValue);
            // One of five given free: the percentage applies to the paid part, the gift is added.
            item.PresentQty = 1;
            item.DiscountType = DiscountType.Percentage;
            item.DiscountValue = 10;
            // 10 % of the 4 paid units is 8, plus the gift unit's 20, which makes 28.
            Assert.Equal(28, item.ValueToDiscount, 3);
            item.AdditionValue = -5;
            Assert.Equal(0, item.AdditionValue);
            item.AdditionType = DiscountType.Percentage;
            item.AdditionValue = 5;
            // 5 % of the 100 line is 5.
            Assert.Equal(5, item.ValueToAdd, 3);

            // 150 % is beyond the percentage bound, so it is reset to 0.
            ticket.SetDiscountValue(150);
            Assert.Equal(0, ticket.DiscValue);
            ticket.SetDiscountValue(10);
            // The lines after the item discount total 72 + 100 = 172, and 10 % of that is 17.2;
            // the item addition is not in this base.
            Assert.Equal(17.2, ticket.ValueToDiscount, 3);
            ticket.IsAdditionPercentage = false;
            ticket.AddedValue = 4;
            Assert.Equal(4, ticket.ValueToAdd, 3);

            ticket.IsDiscountPercentage = false;
            ticket.SetDiscountValue(150);
            Assert.Equal(150, ticket.DiscValue);
            // Removing the 100 line drops the subtotal below the 150 value discount. The
            // recalculation resets the discount to 0 and shows the discount message toast.
            ticket.TicketItems.RemoveAt(1);
            ticket.CalculateSubTotal();
            Assert.Equal(0, ticket.DiscValue);
            Assert.Contains(Plugin.Toasts.ToastNotificatorImplementation.Shown, t => t.Description == Resources.AppResources.TicketDiscountMsg);
        }

        [Fact]
        public void PricesAreWrittenAndReadInTheChosenDigits()
        {
            var repository = Station(RoundingType.RoundingUp, 0.05);
            string code = Configuration.PlatformCultureLangCode;
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // The culture and language code are changed here, so finally puts them back for the
            // tests that follow.
            try
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                Assert.Equal("1,234.50", 1234.5.ToPrice());
                Assert.True("12.5".CanConvertToDouble());
                Assert.False("12a".CanConvertToDouble());
                Configuration.PlatformCultureLangCode = "ar";
                repository.Properties.Update(Constants.IsArabicNumbers, false.ToString());
                // With the language code "ar", prices are written in Arabic-Indic digits and read
                // back to 12.37.
                Assert.Equal("\u0661\u0662.\u0663\u0667", 12.37.ToPrice());
                Assert.Equal(12.37, "\u0661\u0662.\u0663\u0667".ConvertToDouble(), 3);
                var ticket = Ticket(Bill(TaxType.None), TicketType.Sales, (12.37, 1, 0));
                RoundingFactory.Rounding(ticket);
                Assert.Equal(12.40, ticket.Net, 3);
            }
            finally
            {
                Configuration.PlatformCultureLangCode = code;
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
            repository.Properties.Update(Constants.IsShowZero, false.ToString());
            // With zero display off, 0.004, which rounds to zero, prints as an empty string.
            Assert.Equal(string.Empty, 0.004.ToPrice());
        }

        [Fact]
        public void TheTicketTypeGivesTheBillCodeAndThePrintFindsTheCustomer()
        {
            var repository = Station();
            repository.CurrentShift = new Shift { Code = "12" };
            var returned = Ticket(Bill(TaxType.None), TicketType.ReturnedSales);
            returned.Number = 5;
            returned.TicketModel.ComposeTicketCode();
            // The expected code pads the card code 7 to three digits, the shift 12 to four and the
            // number 5 to four, with a type digit before the number.
            Assert.Equal("007" + "0012" + "2" + "0005", returned.Code);
            var order = Ticket(Bill(TaxType.None));
            order.Number = 5;
            order.OrderType = OrderType.Delivery;
            order.TicketModel.ComposeTicketCode();
            // For a delivery order the expected code has no card or shift part.
            Assert.Equal("5" + "2" + "0005", order.Code);

            Assert.Null(PrintItemMapping.GetValue(PrintSectionItemKey.CustomerName, order, false, false));
            order.CustomerModel = new Customer { CustomerName = "Customer", Street = "Home street" };
            Assert.Equal("Customer", PrintItemMapping.GetValue(PrintSectionItemKey.CustomerName, order, false, false));
            Assert.Equal("Home street", PrintItemMapping.GetValue(PrintSectionItemKey.CustomerStreet, order, false, false));
            order.CustomerModel.CustomerAddressModel = new Models.AddressModels.CustomerAddressModel { Street = "Delivery street", Name = "Name", LatinName = "Latin" };
            // A customer address overrides the customer's own street.
            Assert.Equal("Delivery street", PrintItemMapping.GetValue(PrintSectionItemKey.CustomerStreet, order, false, false));
            // With the third argument false the address name is read from LatinName, and with true
            // from Name.
            Assert.Equal("Latin", PrintItemMapping.GetValue(PrintSectionItemKey.CustomerAddressName, order, false, false));
            Assert.Equal("Name", PrintItemMapping.GetValue(PrintSectionItemKey.CustomerAddressName, order, true, false));
        }
    }
}
