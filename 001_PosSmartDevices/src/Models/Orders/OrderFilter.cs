namespace PosSmartDevices.Models.Orders
{
  using PosSmartDevices.Enum;
  using System;

  /// <summary>
  /// State and Type are bit masks built by adding flag values. A new filter matches waiting and
  /// assigned orders of the delivery and pickup types.
  /// </summary>
  public class OrderFilter
  {
    public OrderFilter()
    {
      CustomerGuid = Guid.Empty;
      CustomerName = string.Empty;
      EDD = null;
      Number = 0;

      // Adding flags only acts as OR if each enum value is a distinct bit, so the same flag must
      // not be added twice.
      State = 0;
      State += (int)FilterOrderState.Waiting;
      State += (int)FilterOrderState.Assigned;

      Type = 0;
      Type += (int)FilterOrderType.Delivery;
      Type += (int)FilterOrderType.Pickup;
    }

    public Guid CustomerGuid { get; set; }

    public string CustomerName { get; set; }

    public DateTime? EDD { get; set; }

    public int Number { get; set; }

    public int Type { get; set; }

    public int State { get; set; }
  }
}
