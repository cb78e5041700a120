/*
 * Gates repeated taps. The first acquire on an unlocked object sets Locked, writes the vars back
 * and returns true; while locked, a call returns true only if more than period seconds passed
 * since the previous call on any object, as the timestamp is one static field reset in finally on
 * every call.
 */
using System;

namespace PosSmartDevices.Extenstions
{
    public static class TapLockExtensions
    {
        private static DateTime _lastTappedTime = DateTime.Now;
        public static bool AcquireTapLock(this ITapLock obj, int period = 3)
        {
            try
            {
                var vars = obj.TapLockVars;
                // The assignment inside the if sets Locked and the branch is always taken.
                if (!vars.Locked)
                    if (vars.Locked = true)
                    { obj.TapLockVars = vars; return vars.Locked; }
                return _lastTappedTime.AddSeconds(period) < DateTime.Now;
            }
            finally
            {
                _lastTappedTime = DateTime.Now;
            }
        }

        public static void ReleaseTapLock(this ITapLock obj)
        {
            var vars = obj.TapLockVars;
            vars.Locked = false;
            obj.TapLockVars = vars;
        }
    }
}
