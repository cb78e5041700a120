/*
 * Return ticket validation states; None is 0 and the default, Valid is 1.
 */
namespace PosSmartDevices.Enum
{
    public enum ReturnTicketValidationState
    {
        None,
        Valid,
        UnKnownMaterial,
        UnKnownCustomer,
        DifferentTaxType,
        HasOfferWithNotAllowedReturnFromOffers
    }
}
