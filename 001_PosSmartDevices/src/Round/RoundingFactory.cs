/*
 * Rounding is the entry point. It skips exchange-from-sale and return-from-sale tickets, reads the
 * rounding type from the current POS card and builds RoundingUp or RoundingDown. Building the
 * object computes the target and sets the flag, and the Set call then applies the value.
 * CancelRounding undoes this: it restores the percentage flags and values saved before rounding,
 * clears NetIsRounded so Rounding can act again, and recalculates the subtotal.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;
using PosSmartDevices.Data;

namespace PosSmartDevices.Round
{
    public class RoundingFactory
    {
        public static void Rounding(TicketViewModel ticket)
        {
            if (!CheckTicketType(ticket))
                return;

       
            // NoRounding, or any value without a case, leaves the ticket unchanged.
            switch (GetRoundingType())
            {
                case RoundingType.RoundingUp:
                    RoundingUp roundingUp = new RoundingUp(ticket);
                    roundingUp.SetRoundingUp();
                    break;
                case RoundingType.RoundingDown:
                    RoundingDown roundingDown = new RoundingDown(ticket);
                    roundingDown.SetRoundingDown();
                    break;
            }
        }

        private static RoundingType GetRoundingType()
        {
            // Precision is checked first because the Rounding constructor divides the net by it.
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.RoundingPrecision == 0)
                return RoundingType.NoRounding;
            else
            {
           int roundingType = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.RoundingType;
            return
                    (RoundingType)roundingType;
            }
        }

        public static void CancelRounding(TicketViewModel ticket)
        {
            // Only a rounded ticket has values to restore.
            if (!ticket.NetIsRounded)
                return;

            ticket.IsAdditionPercentage = ticket.IsAdditionPercentageBeforRounding;
            ticket.IsDiscountPercentage = ticket.IsDiscountPercentageBeforRounding;
            // A setter is called only when the current value differs from the saved one.
            if (ticket.DiscValue != ticket.DiscountValueBeforRounding)
                ticket.SetDiscountValue(ticket.DiscountValueBeforRounding);
            if (ticket.AddedValue != ticket.AdditionValueBeforRounding)
                ticket.SetAddedValue(ticket.AdditionValueBeforRounding, true);
            ticket.NetIsRounded = false;
            // Recalculates the subtotal after the discount and addition have been restored.
            ticket.CalculateSubTotal();
        }

        private static bool CheckTicketType(TicketViewModel ticket)
        {
            if (ticket.RelationType == TicketRelationType.ExchangeFromSale)
                return false;
            else if (ticket.RelationType == TicketRelationType.ReturnFromSale)
                return false;
            else
                return true;
        }
    }

}
