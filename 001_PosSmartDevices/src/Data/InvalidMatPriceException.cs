/*
 * Exception type with the three standard constructors, adding no fields or behaviour beyond
 * System.Exception, so it carries only a message and an optional inner exception.
 */
using Acr.UserDialogs;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using System;

namespace PosSmartDevices.Data
{
    public class InvalidMatPriceException : Exception
    {
        public InvalidMatPriceException() { }
        public InvalidMatPriceException(string message) : base(message) { }
        public InvalidMatPriceException(string message, Exception inner) : base(message, inner) { }
    }
}
