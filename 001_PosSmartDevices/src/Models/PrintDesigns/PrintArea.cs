/*
 * Defines a rectangle by position and size in integer units.
 */
using System;

namespace PosSmartDevices.Models.PrintDesigns
{
    public class PrintArea
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public PrintArea() { }
        /// <summary>
        /// Rejects any negative coordinate or size with ArgumentOutOfRangeException before
        /// assigning anything, so zero is allowed; the parameterless constructor and the setters
        /// make no such check.
        /// </summary>
        public PrintArea(int X, int Y, int W, int H)
        {
            if (X < 0) throw new ArgumentOutOfRangeException("X can not be negative number.");
            if (Y < 0) throw new ArgumentOutOfRangeException("Y can not be negative number.");
            if (W < 0) throw new ArgumentOutOfRangeException("W can not be negative number.");
            if (H < 0) throw new ArgumentOutOfRangeException("H can not be negative number.");
            this.X = X;
            this.Y = Y;
            Width = W;
            Height = H;
        }
    }
}
