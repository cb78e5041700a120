/*
 * Progress of a sync option: not started, in progress, success or failed.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum SyncOptionStatus
    {
        NotStarted,
        InProgress,
        Success,
        Failed
    }
}
