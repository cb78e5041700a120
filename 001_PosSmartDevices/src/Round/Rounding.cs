/*
 * Rounds a ticket's net to the precision set on the current POS card. All the work happens in the
 * constructor, and its order matters: it reads the precision, then computes the target net, then
 * decides whether rounding is needed. When rounding is needed, it loads the net of any sale-return
 * ticket and sets the ticket's NetIsRounded flag. The flag is set before a subclass applies its
 * discount or addition, so the subclasses only read these protected fields.
 */
using System;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.PageModels;
using PosSmartDevices.Data;

namespace PosSmartDevices.Round
{
    public class Rounding
    {
        protected TicketViewModel orginalTicket;
        /// <summary>
        /// The net the ticket should reach. For example, a net of 12.37 at precision 0.05 gives
        /// 247.4 steps, so 12.35 when rounding down and 12.40 when rounding up.
        /// </summary>
        protected double targetvalue;
        protected double roundingPrecision;
        /// <summary>
        /// Stays 0 unless the ticket is a general-exchange sale and a sale-return ticket exists.
        /// </summary>
        protected double returnsValue = 0;
        protected bool ticketNetNeedRounding;

        private RoundingType roundingType;

        protected Rounding(TicketViewModel ticket, RoundingType type)
        {
            orginalTicket = ticket;
            roundingType = type;
            roundingPrecision = GetRoundingPrecision();
            // Precision must already be set here, because CalcTargetValue divides by it.
            targetvalue = (CalcTargetValue(orginalTicket.Net));
            ticketNetNeedRounding = CheckTicketNetIsNeedRounding();

            if (!ticketNetNeedRounding)
                return;
            GetReturnsValue();
            SetTicketNetIsRounded();
        }

        private double CalcTargetValue(double ticketNet)
        {
            // The quotient is rounded first: 12.35 / 0.05 gives 246.99999999999997 in doubles,
            // which would floor a net already on the precision down a whole step.
            if (roundingType == RoundingType.RoundingDown)
                return (Math.Floor(Math.Round(ticketNet / roundingPrecision, 9)) * roundingPrecision);
            else if (roundingType == RoundingType.RoundingUp)
                return (Math.Ceiling(Math.Round(ticketNet / roundingPrecision, 9)) * roundingPrecision);
            else
                return ticketNet; 
        }

        private bool TicketNetIsRounded()
        {
            return orginalTicket.NetIsRounded;
        }

        /// <summary>
        /// Compares the two values after ToPrice formatting, so a gap the price format drops never
        /// triggers rounding. If either string fails to parse, no rounding happens.
        /// </summary>
        private bool CheckTicketNetIsNeedRounding()
        {
            // A ticket already marked rounded is skipped until CancelRounding clears the flag.
            if (TicketNetIsRounded())
                return false;

            string converted = targetvalue.ToPrice();
            string converted2 = orginalTicket.Net.ToPrice();

            if (!converted.CanConvertToDouble())
                return false;
            if (!converted2.CanConvertToDouble())
                return false;
    
            double convert1 = converted.ConvertToDouble();
            double convert2 = converted2.ConvertToDouble();

            if (convert1 != convert2)
                return true;
            else
                return false;
        }

        private double GetRoundingPrecision()
        {
            return InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.RoundingPrecision;
        }

        private void SetTicketNetIsRounded()
        {
            orginalTicket.NetIsRounded = true;
        }

        private void GetReturnsValue()
        {
            if (!orginalTicket.IsSaleTicketForGeneralExchange)
                return;

            ExchangeTransactionViewModel exchangeTransaction = InMemoryDataRepository.GetInMemoryDataRepository().ExchangeTransaction;
            returnsValue = exchangeTransaction != null && exchangeTransaction.SaleReturnTicket != null ? exchangeTransaction.SaleReturnTicket.Net : 0;
        }
    }
}
