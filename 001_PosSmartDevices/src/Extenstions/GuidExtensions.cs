/*
 * Treats Guid.Empty like null, so a null nullable Guid, an empty nullable Guid and an empty plain
 * Guid all count as empty; the NotNullOrEmpty forms negate these results.
 */
namespace PosSmartDevices.Extenstions
{
    using System;

    public static class GuidExtensions
    {
        public static bool IsNullOrEmpty(this Guid? value)
        {
            return value == null || value == Guid.Empty;
        }

        public static bool IsNullOrEmpty(this Guid value)
        {
            return value == Guid.Empty;
        }

        public static bool IsNotNullOrEmpty(this Guid? value) => !value.IsNullOrEmpty();

        public static bool IsNotNullOrEmpty(this Guid value) => !value.IsNullOrEmpty();
    }
}
