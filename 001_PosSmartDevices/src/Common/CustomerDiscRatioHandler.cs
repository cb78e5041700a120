/*
 * Decides whether a ticket should get, keep or lose the customer's discount ratio, then applies
 * that decision. HandelCustomerDisc loads the ticket's customer, classifies the ticket into a
 * validation state, maps that state to an action and runs the matching helper. The helpers write
 * to ticket.CustomerDiscount, which records the ticket, the customer, the percentage and the
 * amount. Some helpers also change the ticket's own discount through SetDiscountValue.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using PosSmartDevices.Resources;
using System;

namespace PosSmartDevices.Common
{
    public static class CustomerDiscRatioHandler
    {
        public static void HandelCustomerDisc(TicketViewModel ticket)
        {
            if (ticket == null)
                return;

            // Every later step reads or writes CustomerDiscount, and the state checks read
            // DiscPercentage first, so the model must exist before classification.
            ticket.CustomerDiscount = ticket.CustomerDiscount ?? new TicketCustomerDiscount();
            // The customer may be null, and the state checks treat null as "no customer selected".
            Customer customer = SqlLiteDataRepository.CustomersService.GetCustomer(ticket.CustomerGuid);
            CustomerDiscValidationState customerDiscValidationState = GetCustomerDiscValidationState(ticket, customer);
            CustomerDiscAction action = GetDiscAction(customerDiscValidationState);

            switch (action)
            {
                case CustomerDiscAction.None:
                    break;
                case CustomerDiscAction.ApplyCustomerDisc:
                    SetCustomerDisc(ticket, customer);
                    break;
                case CustomerDiscAction.RemoveCustomerDisc:
                    RemoveCustomerDisc(ticket);
                    break;
                case CustomerDiscAction.ClearCustomerDiscModel:
                    ClearCustomerDiscModel(ticket);
                    break;
                // Reapplies the percentage already stored on the ticket, not the customer's
                // current ratio. For example, a stored 10 becomes a 10 percent ticket discount.
                case CustomerDiscAction.ApplyOriginalOrderCustomerDisc:
                    ticket.IsDiscountPercentage = true;
                    ticket.SetDiscountValue(ticket.CustomerDiscount.DiscPercentage);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Unlike ClearCustomerDiscModel alone, this also zeroes the ticket's discount value, so an
        /// applied customer discount is taken off the ticket.
        /// </summary>
        private static void RemoveCustomerDisc(TicketViewModel ticket)
        {
            ClearCustomerDiscModel(ticket);
            ticket.SetDiscountValue(0);
        }

        private static void ClearCustomerDiscModel(TicketViewModel ticket)
        {
            // TicketGUID still points at the ticket after clearing; only the customer link and the
            // amounts are reset.
            ticket.CustomerDiscount.TicketGUID = ticket.Guid;
            ticket.CustomerDiscount.CustomerGUID = Guid.Empty;
            ticket.CustomerDiscount.DiscValue = 0d;
            ticket.CustomerDiscount.DiscPercentage = 0d;
        }

        /// <summary>
        /// The percentage flag is set before SetDiscountValue so that DiscRatio is applied as a
        /// percentage. DiscValue is read from ValueToDiscount only after SetDiscountValue runs.
        /// </summary>
        private static void SetCustomerDisc(TicketViewModel ticket, Customer customer)
        {
            ticket.IsDiscountPercentage = true;
            FillCustomerDiscModel(ticket, customer);
            ticket.SetDiscountValue(customer.DiscRatio);
            ticket.CustomerDiscount.DiscValue = ticket.ValueToDiscount;
        }


        /// <summary>
        /// DiscPercentage stored here is the value that later calls compare against zero when they
        /// classify the ticket.
        /// </summary>
        private static void FillCustomerDiscModel(TicketViewModel ticket, Customer customer)
        {
            ticket.CustomerDiscount.TicketGUID = ticket.Guid;
            ticket.CustomerDiscount.CustomerGUID = customer.GUID;
            ticket.CustomerDiscount.DiscPercentage = customer.DiscRatio;
        }

        /// <summary>
        /// The first matching check wins. Return tickets come first. Existing orders (OrderType not
        /// None, State not -1) come next, so a stored order discount is reapplied even when the POS
        /// disallows customer discounts. For example, with the POS disallowing them, State 1 and a
        /// stored 5, the state is OpenTicketWithCustDiscAndPosNotAllowCustomerDisc and the discount
        /// is removed. With a stored 0, the state is PosNotAllowCustomerDisc and only the model is
        /// cleared.
        /// </summary>
        private static CustomerDiscValidationState GetCustomerDiscValidationState(TicketViewModel ticket, Customer customer)
        {
            bool posAllowCustomerDisc = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.AllowCustomerDiscRatio;
            if (ticket.IsReturnTicketReturnedFromSale || ticket.IsReturnTicketForExchangeFromSale)
                return CustomerDiscValidationState.ReturnFromSaleTicket;
            else if (ticket.OrderType != OrderType.None && ticket.State != -1 && ticket.CustomerDiscount.DiscPercentage > 0)
                return CustomerDiscValidationState.ModifyOrderWithCustomerDisc;
            else if (ticket.OrderType != OrderType.None && ticket.State != -1 && ticket.CustomerDiscount.DiscPercentage == 0)
                return CustomerDiscValidationState.ModifyOrderWithOutCustomerDisc;
            else if (!posAllowCustomerDisc && ticket.State == 1 && ticket.CustomerDiscount.DiscPercentage > 0)
                return CustomerDiscValidationState.OpenTicketWithCustDiscAndPosNotAllowCustomerDisc;
            else if (!posAllowCustomerDisc)
                return CustomerDiscValidationState.PosNotAllowCustomerDisc;
            else if (ticket.SpecialOfferType == Enum.SpecialOfferType.SXGD)
                return CustomerDiscValidationState.TicketWithSXGDSpecialOffer;
            else if (customer == null && ticket.CustomerDiscount.DiscPercentage == 0)
                return CustomerDiscValidationState.NoCustomerSelected;
            else if ((customer == null && ticket.CustomerDiscount.DiscPercentage > 0) ||
                    (customer != null && customer.DiscRatio == 0 && ticket.CustomerDiscount.DiscPercentage > 0))
                return CustomerDiscValidationState.ChangedToCustomerWithoutDiscRatio;
            else if (customer != null && customer.DiscRatio > 0)
                return CustomerDiscValidationState.ChangedToCustomerWithDiscRatio;
            else
                return CustomerDiscValidationState.None;
        }

        /// <summary>
        /// Several states share an action. Unmatched states fall to None, which leaves the ticket
        /// untouched.
        /// </summary>
        private static CustomerDiscAction GetDiscAction(CustomerDiscValidationState discValidationState)
        {
            switch (discValidationState)
            {
                case CustomerDiscValidationState.None:
                case CustomerDiscValidationState.NoCustomerSelected:
                case CustomerDiscValidationState.ModifyOrderWithOutCustomerDisc:
                    // Do nothing
                    return CustomerDiscAction.None;
                // These states only reset the model, so any discount value already set on the
                // ticket stays as it is.
                case CustomerDiscValidationState.PosNotAllowCustomerDisc:
                case CustomerDiscValidationState.TicketWithSXGDSpecialOffer:
                case CustomerDiscValidationState.ReturnFromSaleTicket:
                    return CustomerDiscAction.ClearCustomerDiscModel;
                case CustomerDiscValidationState.ChangedToCustomerWithoutDiscRatio:
                case CustomerDiscValidationState.OpenTicketWithCustDiscAndPosNotAllowCustomerDisc:
                    return CustomerDiscAction.RemoveCustomerDisc;
                case CustomerDiscValidationState.ChangedToCustomerWithDiscRatio:
                    return CustomerDiscAction.ApplyCustomerDisc;
                case CustomerDiscValidationState.ModifyOrderWithCustomerDisc:
                    return CustomerDiscAction.ApplyOriginalOrderCustomerDisc;
                default:
                    return CustomerDiscAction.None;
            }
        }
    }
}
