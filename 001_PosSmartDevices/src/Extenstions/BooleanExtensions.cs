/*
 * Gives nullable booleans explicit checks where null counts as neither true nor false.
 */
namespace PosSmartDevices.Extenstions
{
    public static class BooleanExtensions
    {
        public static bool IsTrue(this bool? value)
        {
            return value != null && (bool)value;
        }

        /// <summary>
        /// Null returns false here too, so IsFalse is not the negation of IsTrue.
        /// </summary>
        public static bool IsFalse(this bool? value)
        {
            return value != null && !(bool)value;
        }
    }
}
