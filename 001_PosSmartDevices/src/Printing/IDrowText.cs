/*
 * Renders text, or a line, as an image for printing, either as a byte array or as a bitmap typed
 * as object, synchronously or async; one overload takes a whole PrintItem.
 */
using PosSmartDevices.PageModels.Printing;
using System.Threading.Tasks;

namespace PosSmartDevices.Printing
{
    public interface IDrowText
    {
        byte[] DrowTextAsImage(string Text, bool Bold, int Align);
        Task<byte[]> DrowTextAsImageByteArray(string Text, bool Bold, int Align);
        Task<byte[]> DrowLineAsImageByteArray(string Text, bool Bold, int Align);
        Task<object> DrowTextAsBitmap(string Text, bool Bold, int Align);
        Task<object> DrowLineAsBitmap(string Text, bool Bold, int Align);
        Task<object> DrowTextAsBitmap(PrintItem printItem);
    }


}
