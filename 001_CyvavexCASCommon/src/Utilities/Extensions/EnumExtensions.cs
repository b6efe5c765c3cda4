/*
 * Extension form of the enum helpers in General, as device code calls them on its enum values.
 */
using System;

namespace Cyvavex.CAS.Common.Utilities.Extensions
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum value)
        {
            return General.GetDescription(value);
        }
    }
}
