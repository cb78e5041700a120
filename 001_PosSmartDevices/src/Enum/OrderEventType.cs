/*
 * Events in an order's life, from adding it through payments, driver assignment, delivery and
 * settlement. They are numbered 0 to 14 with None at zero.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum OrderEventType
    {
        None = 0,
        AddOrder = 1,
        GetDownPayment = 2,
        DownPaymentBack = 3,
        GetDriverPayment = 4,
        DriverPaymetnBack = 5,
        AssignToDriver=6,
        ToWaiting = 7,
        StartDelivery = 8,
        CancelOrder = 9,
        Delivered = 10,
        ClosingOut = 11,
        CollectFromDriver = 12,
        SettlementDriverPayment = 13,
        SettlementDownPayment = 14,

    }
}
