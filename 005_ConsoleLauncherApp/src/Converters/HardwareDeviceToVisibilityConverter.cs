/*
 * Maps a hardware device type to element visibility, where only Touchscreen gives Visible.
 */
using System;
using System.Windows;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace Console_Launcher_App.Converters
{
    internal static class HardwareDeviceToVisibilityConverter
    {
        public static Visibility Convert(HardwareDeviceType hardwareDeviceType)
        {
            switch (hardwareDeviceType)
            {
                case HardwareDeviceType.Touchscreen:
                    return Visibility.Visible;
                default:
                    // Hidden rather than Collapsed, so the element still takes up its layout
                    // space.
                    return Visibility.Hidden;
            }
        }
    }
}
