/*
 * Rounds the net up, mirroring RoundingDown. A pay ticket that is an exchange sale gets a fixed
 * discount; any other ticket gets a fixed addition. Either value is sized so the net rises to the
 * target.
 */
using System;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;

namespace PosSmartDevices.Round
{
    public class RoundingUp : Rounding
    {
     
        public RoundingUp(TicketViewModel ticket) : base(ticket, RoundingType.RoundingUp)
        {
        }

        public void SetRoundingUp()
        {
            if (!ticketNetNeedRounding)
                return;

            if (orginalTicket.IsPayTicket && orginalTicket.IsExchangeSaleTicket)
                SetDiscount(); 
            else
                SetAddition();
        }

        private void SetAddition()
        {
            orginalTicket.IsAdditionPercentage = false;
            orginalTicket.SetAddedValue(GetCalculatedAdditionValue(), true);
        }

        private void SetDiscount()
        {
            orginalTicket.IsDiscountPercentage = false;
            orginalTicket.SetDiscountValue(GetCalculatedDiscountValue());
        }
 
        private double GetCalculatedAdditionValue()
        {
            // For example, a target of 12.40, a total of 12.37, no returns and a divisor of 1 give
            // an addition of 0.03.
            return (targetvalue -(orginalTicket.TotalWithoutShareOfTotalAddition - returnsValue)) / orginalTicket.TotalItemValueTaxWithAddition;
        }

        private double GetCalculatedDiscountValue()
        {
            // The absolute value applies to the discount total minus returns.
            return (targetvalue - (Math.Abs(orginalTicket.TotalWithoutShareOfTotalDiscount - returnsValue))) / orginalTicket.TotalItemValueTaxWithDiscount;
        }
    }
}
