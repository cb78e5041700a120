/*
 * Exception with no message or extra data, recognised only by its type.
 */
using System;

namespace PosSmartDevices.Exceptions
{
    public class IncompatibleVersionException : Exception
    {
        public IncompatibleVersionException()
        {
        }
    }
}
