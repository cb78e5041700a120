/*
 * Declares a private nested enum in the partial printer controller with three options for where
 * padding goes around label and value text.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Helper;
using PosSmartDevices.Interfaces;
using System.Dynamic;

namespace PosSmartDevices.PageModels
{
    public partial class PrinterController
    {
        #region Enums
        enum TextPaddPosition
        {
            AfterLabel,
            AfterValue,
            AfterLabelAndValue
        }
        #endregion
    }
}
