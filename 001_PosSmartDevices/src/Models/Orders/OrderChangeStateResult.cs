/*
 * Carries the outcome of an order state change, with the station and driver involved, and gives
 * each name in the current text direction.
 */
namespace PosSmartDevices.Models.Orders
{
  using PosSmartDevices.Common;
  using System;

  public class OrderChangeStateResult
  {
    public int Result { get; set; }

    public int Event { get; set; }

    public string StationName { get; set; }

    public string StationLatinName { get; set; }

    public int TicketState { get; set; }

    public Guid DriverGuid { get; set; }

    public string DriverName { get; set; }

    public string DriverLatinName { get; set; }

    public string GetStationName()
    {
      bool isRtl = Configuration.IsRtl();

      // Right-to-left gives StationName. Otherwise it gives StationLatinName, unless that is null
      // or whitespace, in which case StationName is used.
      return isRtl ? StationName : string.IsNullOrWhiteSpace(StationLatinName) ? StationName : StationLatinName;
    }

    public string GetDriverName()
    {
      bool isRtl = Configuration.IsRtl();

      // Follows the same fallback with the driver pair, so a blank DriverLatinName yields
      // DriverName.
      return isRtl ? DriverName : string.IsNullOrWhiteSpace(DriverLatinName) ? DriverName : DriverLatinName;
    }
  }
}
