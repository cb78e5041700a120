/*
 * Price kinds as bits 4 to 128. AnyPrice is 252, all six bits together, and None is -1.
 */
namespace PosSmartDevices.Enum
{
    public enum MaterialPrice
    {
        None = -1,
        Whole = 4,
        Half = 8,
        Export = 16,
        Vendor = 32,
        Retail = 64,
        EndUser = 128,
        AnyPrice = 252
    }
}
