/*
 * Rounds the net down. A pay ticket that is an exchange sale gets a fixed addition; any other
 * ticket gets a fixed discount. Either value is sized so the net lands on the base class's target.
 */
using System;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;

namespace PosSmartDevices.Round
{
    public class RoundingDown : Rounding
    {
        public RoundingDown(TicketViewModel ticket) : base(ticket, RoundingType.RoundingDown)
        {
        }

        public void SetRoundingDown()
        {
            if (!ticketNetNeedRounding)
                return;
            if (orginalTicket.IsPayTicket && orginalTicket.IsExchangeSaleTicket)
                SetAddition();
            else
                SetDiscount(); 
        }

        public void SetDiscount()
        {
            orginalTicket.IsDiscountPercentage = false;
            orginalTicket.SetDiscountValue(GetCalculatedDiscount());
        }

        public void SetAddition()
        {
            orginalTicket.IsAdditionPercentage = false;
            orginalTicket.SetAddedValue(GetCalculatedAddition(), true);
        }

        /// <summary>
        /// For example, with a divisor of 1, a total of 12.37, no returns and a target of 12.35,
        /// the discount is 0.02.
        /// </summary>
        private double GetCalculatedDiscount()
        {
            return (orginalTicket.TotalWithoutShareOfTotalDiscount -(returnsValue) - targetvalue) / orginalTicket.TotalItemValueTaxWithDiscount;
        }

        private double GetCalculatedAddition()
        {
            // The absolute value is taken of the total minus returns before the target is
            // subtracted.
            return (Math.Abs(orginalTicket.TotalWithoutShareOfTotalAddition - returnsValue)-targetvalue) / orginalTicket.TotalItemValueTaxWithAddition;
        }

    }
}
