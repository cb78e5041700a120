/*
 * Results of checking assigned orders, numbered 1 to 5; zero is undefined.
 */
namespace PosSmartDevices.Enum
{
    public enum CheckAssignedOrdersResult
    {
        UpToDate = 1,
        NotUpToDate =2,
        NoInternetConnection =3,
        NoOrdersFounded =4,
        UnknownError = 5,
    }
}
