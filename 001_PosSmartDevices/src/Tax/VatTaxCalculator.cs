/*
 * Computes one ticket item's tax and fills a TaxState with its breakdown. Calculate starts from
 * the taxable value and spreads the ticket-level discount and addition across items in proportion
 * to each item's net value. The bill type's before-discount and before-addition flags decide
 * whether those amounts leave or join the taxable base before the material's tax ratio is applied.
 * Private helpers supply the ticket-wide sums and the tax-inclusive net figures. The expiry
 * message reads the original sale date from the shared in-memory repository.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using PosSmartDevices.Resources;
using System;
using System.Linq;

namespace PosSmartDevices.Tax
{
    public class VatTaxCalculator : ITaxCalculator
    {
        /// <summary>
        /// Base VAT treats the stored price as tax-exclusive and returns it as is; TtcTaxCalculator
        /// overrides this.
        /// </summary>
        public virtual double GetPrice(TicketItemViewModel ticketItem)
        {
            return ticketItem.Price;
        }

        public virtual string GetTaxText(TicketItemViewModel ticketItem)
        {
            return "VAT " + ticketItem.Material.TaxRatio.ToPrice() + " %";
        }

        /// <summary>
        /// Calculate and the ticket-wide sums both go through this virtual method, so an override
        /// changes the base for every item consistently.
        /// </summary>
        public virtual double GetTaxableValue(TicketItemViewModel ticketItem)
        {
            return ticketItem.Qty * ticketItem.Price;
        }

        public virtual double Calculate(TicketItemViewModel ticketItem, BillType billType, TicketViewModel ticket, TaxState state)
        {
            if(ticketItem == null) throw new ArgumentNullException("ticketItem");
            if(ticketItem.Material == null) throw new ArgumentNullException("ticketItem.Material");
            if (billType == null) throw new ArgumentNullException("billType");
            if (ticket == null) throw new ArgumentNullException("ticket");
            if (state == null) throw new ArgumentNullException("state");

            // Items with a zero or negative total yield no tax and leave the state object
            // unchanged, so it keeps whatever values it held before.
            if (ticketItem.Total <= 0)
                return 0;
            double taxableValue, OriginalTaxableValue;
            // taxableValue is adjusted below, while OriginalTaxableValue keeps the undiscounted
            // base for the per-item net figures.
            taxableValue = OriginalTaxableValue = GetTaxableValue(ticketItem); //Quantity * Price

            state.ItemValue = ticketItem.Total;

            // Both sums run over every ticket item and serve as denominators for spreading the
            // ticket-level discount and addition.
            double totalItemDiscount = TicketTotalAfterItemDiscount(ticket); //Total Of Net Items Value After Item Discount
            double totalItemAddition = TicketTotalAfterItemAddition(ticket);

            double itemDiscount = ticketItem.ValueToDiscount;
            state.ItemDiscount = itemDiscount;
            double itemNet =  OriginalTaxableValue - itemDiscount; //Item Net Value = Item Value - Discount

            // Example: ticket discount 20, item nets 60 and 140 (sum 200), so this item gets 60 ×
            // 20 / 200 = 6; a zero sum gives a share of 0 instead of dividing by zero.
            double share = NumberFormatExtensions.IsEqual(totalItemDiscount, 0) ? 0 :  (itemNet * ticket.ValueToDiscount) / totalItemDiscount;
            state.ItemShareOfTotalDiscount = share;
            double originalTaxValue = 0;
            originalTaxValue = taxableValue;
            // When tax is calculated after discount, the item's own discount and its share of the
            // ticket discount both come off the taxable base; originalTaxValue never loses them.
            if (!billType.IsTaxCalculationBeforeDiscount)
            {
                taxableValue -= share;
                taxableValue -= itemDiscount;
            }


            double itemAddition = ticketItem.ValueToAdd;
            state.ItemAddition = itemAddition;
            double itemNetAddition = OriginalTaxableValue + itemAddition; //Item Net Value = Item Value + Addition

            // Spread like the discount share, but weighted by item value plus item addition over
            // the matching ticket sum.
            double shareAddition = NumberFormatExtensions.IsEqual(totalItemAddition, 0) ? 0 : (itemNetAddition * ticket.ValueToAdd) / totalItemAddition;
            state.ItemShareOfTotalAddition = shareAddition;
            // When tax is calculated after addition, additions raise both the taxable base and the
            // undiscounted base used for OriginalTaxValue.
            if (!billType.IsTaxCalculationBeforeAddition)
            {
                taxableValue += shareAddition;
                taxableValue += itemAddition;
                originalTaxValue += shareAddition;
                originalTaxValue += itemAddition;
            }


            state.TaxableValue = taxableValue;
            // Example: a taxable value of 94 at ratio 15 gives 14.1 tax.
            state.TaxValue = taxableValue * ticketItem.Material.TaxRatio / 100;
            state.OriginalTaxValue = originalTaxValue * ticketItem.Material.TaxRatio / 100;
            // True only for a taxed item on a return or exchange ticket from a sale whose tax was
            // not returned.
            state.IsReturnTaxExpire = (ticketItem.Material.TaxRatio != 0 && !ticket.IsTaxReturned 
                && (ticket.IsReturnTicketReturnedFromSale || ticket.IsReturnTicketForExchangeFromSale));
            state.TaxExpireDaysMsg = GetTaxExpireDaysMsg(ticket, state.IsReturnTaxExpire);
            state.ItemNetWithoutShareOfTotalDiscount = CalcItemNetWithoutShareOfTotalDiscount(billType, ticket, ticketItem, state);
            state.ItemNetWithoutShareOfTotalAddition = CalcItemNetWithoutShareOfTotalAddition(billType, ticket, ticketItem, state);
            // These are ratios, not amounts: (1 + rate/100) times the item's fraction of the
            // ticket value with item discount or addition. Example: rate 15, item 50 of 200 gives
            // 1.15 × 0.25 = 0.2875.
            state.ItemValueTaxWithDiscount = (1 + ticketItem.Material.TaxRatio / 100) * (ticketItem.ValueWithDiscount / ticket.TotalItemValueWithItemDiscount);
            state.ItemValueTaxWithAddition = (1 + ticketItem.Material.TaxRatio / 100) * (ticketItem.ValueWithAddition / ticket.TotalItemValueWithItemAddition);
            return state.TaxValue;
        }

        /// <summary>
        /// Tax-inclusive item net that adds the ticket-level addition share but leaves out the
        /// ticket-level discount share; each flag combination decides which pieces are taxed and
        /// which are added or subtracted after tax.
        /// </summary>
        private double CalcItemNetWithoutShareOfTotalDiscount(BillType billType, TicketViewModel ticket , TicketItemViewModel ticketItem, TaxState state)
        {
           
            if (billType.IsTaxCalculationBeforeDiscount == true && billType.IsTaxCalculationBeforeAddition == true)
            {
                return ticketItem.NetPriceWithTax + state.ItemShareOfTotalAddition;
            }
            else if (billType.IsTaxCalculationBeforeDiscount == false && billType.IsTaxCalculationBeforeAddition == false)
            {
                return (ticketItem.ValueWithDiscount + state.ItemAddition + state.ItemShareOfTotalAddition) * (1 + ticketItem.Material.TaxRatio / 100);
            }
            else if (billType.IsTaxCalculationBeforeDiscount == true && billType.IsTaxCalculationBeforeAddition == false)
            {
                // Tax before discount but after addition: additions are taxed, and the item
                // discount is taken off after tax.
                return (ticketItem.Value + state.ItemAddition + state.ItemShareOfTotalAddition) * (1 + ticketItem.Material.TaxRatio / 100) - ticketItem.ValueToDiscount;
            }
            else if (billType.IsTaxCalculationBeforeDiscount == false && billType.IsTaxCalculationBeforeAddition == true)
            {
                return ticketItem.ValueWithDiscount * (1 + ticketItem.Material.TaxRatio / 100) + state.ItemAddition + state.ItemShareOfTotalAddition;
            }
            return 0;
        }
        /// <summary>
        /// Mirror of the discount variant: it subtracts the ticket-level discount share, leaves out
        /// the ticket-level addition share, and again chooses per flag combination whether each
        /// piece is taxed.
        /// </summary>
        private double CalcItemNetWithoutShareOfTotalAddition(BillType billType, TicketViewModel ticket, TicketItemViewModel ticketItem, TaxState state)
        {

            if (billType.IsTaxCalculationBeforeAddition == true && billType.IsTaxCalculationBeforeDiscount == true)
            {
                return ticketItem.NetPriceWithTax - state.ItemShareOfTotalDiscount;
            }
            else if (billType.IsTaxCalculationBeforeAddition == false && billType.IsTaxCalculationBeforeDiscount == false)
            {
                return (ticketItem.ValueWithAddition - state.ItemDiscount - state.ItemShareOfTotalDiscount) * (1 + ticketItem.Material.TaxRatio / 100);
            }
            else if (billType.IsTaxCalculationBeforeAddition == false && billType.IsTaxCalculationBeforeDiscount == true)
            {
                return ticketItem.ValueWithAddition * (1 + ticketItem.Material.TaxRatio / 100) - state.ItemDiscount - state.ItemShareOfTotalDiscount;
            }
            else if (billType.IsTaxCalculationBeforeAddition == true && billType.IsTaxCalculationBeforeDiscount == false)
            {
                return (ticketItem.Value- state.ItemDiscount - state.ItemShareOfTotalDiscount) * (1 + ticketItem.Material.TaxRatio / 100) + ticketItem.ValueToAdd;
            }
            return 0;
        }
        /// <summary>
        /// Sum of each item's taxable value minus its own discount.
        /// </summary>
        private double TicketTotalAfterItemDiscount(TicketViewModel ticket)
        {
            return ticket.TicketItems.Sum(t => GetTaxableValue(t) - t.ValueToDiscount);
        }
        private double TicketTotalAfterItemAddition(TicketViewModel ticket)
        {
            return ticket.TicketItems.Sum(t => GetTaxableValue(t) + t.ValueToAdd);
        }
        /// <summary>
        /// Returns empty unless the flag is set and the repository holds an exchange transaction
        /// with its original sale and returned-sales options.
        /// </summary>
        private string GetTaxExpireDaysMsg(TicketViewModel ticket , bool IsReturnTaxExpire)
        {
            if (!IsReturnTaxExpire)
                return string.Empty;
            var inMemoryRepo = InMemoryDataRepository.GetInMemoryDataRepository();
            if (inMemoryRepo.ExchangeTransaction == null || inMemoryRepo.ExchangeTransaction.OriginalSaleTicket == null || inMemoryRepo.ReturenedSalesOptions==null )
                return string.Empty;
            // Whole days between today and the original sale's payment date, truncated by the int
            // cast; a sale paid three days ago gives 3.
            var taxExpireDays = (DateTime.Now.Date - inMemoryRepo.ExchangeTransaction.OriginalSaleTicket.PaymentDate.Value.Date).TotalDays;
            return string.Format(AppResources.TaxExpireDaysMsg, (int)taxExpireDays);
            
        }
    }
}
