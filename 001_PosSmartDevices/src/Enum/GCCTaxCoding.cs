/*
 * Tax codings with None at zero; no member has the value 2.
 */
namespace PosSmartDevices.Enum
{
    public enum GCCTaxCoding
    {
        None = 0,
        SR = 1,
        ZR = 3,
        EX = 4,



    }
}
