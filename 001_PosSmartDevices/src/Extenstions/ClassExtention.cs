/*
 * ITapLock exposes a TapLockVars struct with one Locked flag; change the flag by assigning a whole
 * struct.
 */
using Xamarin.Forms;
using System.Runtime.CompilerServices;

namespace PosSmartDevices.Extenstions
{
    public interface ITapLock
    {
        TapLockVars TapLockVars { get; set; }
    }
    public struct TapLockVars
    {
        public bool Locked;
    }
}
