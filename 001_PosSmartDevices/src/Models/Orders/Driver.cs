/*
 * Holds a delivery driver with three linked accounts (extra, minus and receive), each kept as a
 * GUID, a name, a latin name and a code, plus contact details, a limit and order counters.
 */
namespace PosSmartDevices.Models.Orders
{
  using Newtonsoft.Json;
  using System;

  public class Driver
  {
    public Guid GUID { get; set; }

    public int Number { get; set; }

    public string Name { get; set; }

    public string LatinName { get; set; }

    public Guid ExtraAccGUID { get; set; }

    public string ExtraAccName { get; set; }

    public string ExtraAccLatinName { get; set; }

    public string ExtraAccCode { get; set; }

    public Guid MinusAccGUID { get; set; }

    public string MinusAccName { get; set; }

    public string MinusAccLatinName { get; set; }

    public string MinusAccCode { get; set; }

    public string Mobile { get; set; }

    public string Email { get; set; }

    public string Address { get; set; }

    public double MinusLimitValue { get; set; }

    public Guid ReceiveAccGUID { get; set; }

    public string ReceiveAccName { get; set; }

    public string ReceiveAccLatinName { get; set; }

    public string ReceiveAccCode { get; set; }

    public int OrderState { get; set; }

    public int OrderCount { get; set; }

    public bool? IsTransient { get; set; }

    public int LastTripNumber { get; set; }

    /// <summary>
    /// Ignored by both JSON and SQLite, so this property and DriverCommissionValue exist only in
    /// memory and must be set again after each load.
    /// </summary>
    [JsonIgnore, SQLite.Ignore]
    public string TransientDriverName { get; set; }

    [JsonIgnore, SQLite.Ignore]
    public double DriverCommissionValue { get; set; }

    #region UI

    public override string ToString()
    {
      bool isRtl = PosSmartDevices.Common.Configuration.IsRtl();

      // Same rule as the address models: Name in right-to-left, otherwise LatinName unless it is
      // null or whitespace.
      return isRtl ? Name : string.IsNullOrWhiteSpace(LatinName) ? Name : LatinName;
    }

    #endregion UI

    /// <summary>
    /// Returns true only when ReceiveAccGUID is not Guid.Empty; a driver with no receive account
    /// set gives false.
    /// </summary>
    public bool IsCollectOrderValueBeforeStartDelivery()
    {
      return !(ReceiveAccGUID == Guid.Empty);
    }
  }
}
