/*
 * Reasons a ticket can't be edited; Ok is zero.
 */
namespace PosSmartDevices.Enum
{
    public enum CanEditTicketResult
    {
        Ok = 0,
        MaterialGCCTaxNotAssigned = 1,
        CustomerGCCTaxLocationNotAssigned = 2
    }
}
