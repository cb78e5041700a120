namespace PosSmartDevices.Models.Orders
{
  using PosSmartDevices.Enum;
  using System;

  /// <summary>
  /// State and Type are bit masks built by adding flag values. A new filter matches in-progress and
  /// ready orders of the delivery and walk-in types.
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
      State += (int)OrderState.InProgress;
      State += (int)OrderState.Ready;

      Type = 0;
      Type += (int)OrderType.Delivery;
      Type += (int)OrderType.WalkIn;
    }

    public Guid CustomerGuid { get; set; }

    public string CustomerName { get; set; }

    public DateTime? EDD { get; set; }

    public int Number { get; set; }

    public int Type { get; set; }

    public int State { get; set; }
  }
}
