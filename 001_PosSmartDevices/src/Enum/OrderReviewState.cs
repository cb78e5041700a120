/*
 * Modes for reviewing an order, numbered 1 to 6; zero matches none.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum OrderReviewState
    {
        ReadOnly = 1,
        Delivery = 2,
        PickupClosingOut = 3,
        TripClosingOut = 4,
        DeliveryFromOrdersTab = 5,
        DeliveryFromSearchCustomerPage = 6,
    }
}
