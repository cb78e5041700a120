/*
 * Reports how many orders a driver has on one trip, identified by TripGuid and TripNumber.
 */
namespace PosSmartDevices.Models.Orders
{
  using System;

  public class DeliveryTripCount
  {
    public Guid DriverGuid { get; set; }

    public string DriverName { get; set; }

    public Guid TripGuid { get; set; }

    public int TripNumber { get; set; }

    public int OrdersCount { get; set; }
  }
}
