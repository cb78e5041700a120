/*
 * Offer grouping kinds numbered 1 to 3; no member is 0.
 */
namespace PosSmartDevices.Enum
{
    public enum SpecialOfferGroupType
    {
        Group = 1,
        Material=2,
        Compound=3
    }
}
