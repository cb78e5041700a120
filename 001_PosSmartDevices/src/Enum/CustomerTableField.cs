/*
 * Customer fields numbered 0 to 14, with State at zero. Because the values are explicit,
 * reordering members keeps their numbers.
 */
namespace PosSmartDevices.Enum
{
    public enum CustomerTableField
    {
        State = 0,
        Country = 1,
        City = 2,
        Street = 3,
        Area = 4,
        Details = 5,
        Phone1 = 6,
        Phone2 = 7,
        Fax = 8,
        Telex = 9,
        Mobile = 10,
        Pager = 11,
        Nationality = 12,
        Box = 13,
        ZipCode = 14
    }
}
