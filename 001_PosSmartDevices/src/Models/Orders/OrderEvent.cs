/*
 * Records one event in an order's history: which order, shift, driver and user, when it happened
 * and an optional reason. It also carries extra display fields and gives names in the current text
 * direction.
 */
namespace PosSmartDevices.Models.Orders
{
  using Newtonsoft.Json;
  using PosSmartDevices.Common;
  using PosSmartDevices.Enum;
  using SQLite;
  using System;

  public class OrderEvent
  {
    public Guid GUID { get; set; }

    public int Number { get; set; }

    public Guid OrderGUID { get; set; }

    public Guid ShiftGUID { get; set; }

    public Guid DriverGUID { get; set; }

    public Guid UserGUID { get; set; }

    public DateTime Date { get; set; }

    public OrderEventType Event { get; set; }

    /// <summary>
    /// ReturnReason | CancelReason
    /// </summary>
    public string Reason { get; set; }

    #region Extra Properties

    /// <summary>
    /// These display fields are separate from the DrivName/EmpName pairs below. The two name
    /// getters read only those pairs, so filling DriverName or EmployeeName does not change what
    /// they return.
    /// </summary>
    public string ShiftCode { get; set; }
    public string DriverName { get; set; }
    public string EmployeeName { get; set; }
    public string EventTime { get; set; }

    public long Rank { get; set; }

    public string DrivName { get; set; }
    public string DrivLatinName { get; set; }
    public string EmpName { get; set; }
    public string EmpLatinName { get; set; }

    #endregion Extra Properties

    #region UI

    public string GetEmployeeName()
    {
      bool isRtl = Configuration.IsRtl();

      // With IsRtl false and EmpLatinName empty, this falls back to EmpName; with IsRtl true, it
      // returns EmpName even when EmpLatinName is set.
      return isRtl ? EmpName : string.IsNullOrWhiteSpace(EmpLatinName) ? EmpName : EmpLatinName;
    }

    public string GetDriverName()
    {
      bool isRtl = Configuration.IsRtl();

      return isRtl ? DrivName : string.IsNullOrWhiteSpace(DrivLatinName) ? DrivName : DrivLatinName;
    }

    #endregion UI
  }
}
