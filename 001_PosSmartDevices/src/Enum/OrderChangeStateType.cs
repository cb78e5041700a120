/*
 * Order state transitions, with None at zero.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum OrderChangeStateType
    {
        None = 0,
        WaitingToAssigned = 1,
        AssignedToWaiting = 2,
        AssignedToInDelivery = 3,
    }
}
