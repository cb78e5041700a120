// Stand-in for the Bixolon mPOS SDK's enums. The project converts its own enums to these by
// numeric value (DeviceConnectionType, PrintItemAlignment, FontHeight, FontWidth,
// PageModeDirection), so the values follow those.
namespace Plugin.BxlMpXamarinSDK.Abstractions
{
    public enum MPosInterfaceType
    {
        Wifi = 1,
        MPOS_INTERFACE_WIFI = 1,
        Ethernet = 2,
        Lan = 2,
        MPOS_INTERFACE_ETHERNET = 2,
        Bluetooth = 4,
        MPOS_INTERFACE_BLUETOOTH = 4,
        AndroidAccessory = 8
    }

    public enum MPosDeviceType
    {
        Printer
    }

    public enum MPosAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    /// <summary>
    /// Character height magnification: Height1 is normal height.
    /// </summary>
    public enum MPosFontSizeHeight
    {
        Height1 = 0,
        Height2 = 1,
        Height3 = 2,
        Height4 = 3,
        Height5 = 4,
        Height6 = 5,
        Height7 = 6,
        Height8 = 7
    }

    /// <summary>
    /// Character width magnification: Width1 is normal width.
    /// </summary>
    public enum MPosFontSizeWidth
    {
        Width1 = 0x00,
        Width2 = 0x10,
        Width3 = 0x20,
        Width4 = 0x30,
        Width5 = 0x40,
        Width6 = 0x50,
        Width7 = 0x60,
        Width8 = 0x70
    }

    /// <summary>
    /// Page mode print direction, turned by quarter turns.
    /// </summary>
    public enum MPosPageModeDirection
    {
        Direction0 = 0,
        Left90 = 1,
        Direction180 = 2,
        Right90 = 3
    }

    /// <summary>
    /// International character set.
    /// </summary>
    public enum MPosICS
    {
    }
}
