/*
 * Prints a list of print item rows as rich text.
 */
using PosSmartDevices.Models.PrintDesigns;
using System.Collections.Generic;

namespace PosSmartDevices.Printing
{
    public interface IPrintRichText
    {
        void Print(List<PrintItemRowModel> printItems);
    }
}
