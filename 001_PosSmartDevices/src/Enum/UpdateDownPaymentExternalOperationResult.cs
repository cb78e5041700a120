/*
 * Down payment external operation update outcome; NoChange is 0.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum UpdateDownPaymentExternalOperationResult
    {
        NoChange,
        Inserted,
        Deleted,
        Updated
    }
}
