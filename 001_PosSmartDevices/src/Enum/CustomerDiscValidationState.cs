/*
 * Customer discount validation outcomes for a ticket or order; None is zero.
 */
namespace PosSmartDevices.Enum
{
    public enum CustomerDiscValidationState
    {
        None = 0,
        InvalidTicket = 1,
        NoCustomerSelected = 2,
        ChangedToCustomerWithDiscRatio = 3,
        ChangedToCustomerWithoutDiscRatio = 4,
        PosNotAllowCustomerDisc = 5,
        TicketWithSXGDSpecialOffer = 6,
        ReturnFromSaleTicket = 7,
        OpenTicketWithCustDiscAndPosNotAllowCustomerDisc = 8,
        /// <summary>
        /// Without explicit values, these two follow 8 and take 9 and 10.
        /// </summary>
        ModifyOrderWithCustomerDisc,
        ModifyOrderWithOutCustomerDisc
    }
}
