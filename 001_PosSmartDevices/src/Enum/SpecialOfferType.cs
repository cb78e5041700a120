/*
 * Offer kinds; None is 0, and the rest follow implicitly from 1 to 7.
 */
namespace PosSmartDevices.Enum
{
    public enum SpecialOfferType
    {
        None = 0,
        Discount,
        BOGO,
        Slides,
        BOGSE,
        Bundle,
        SXGD,
        SGP
    }
}
