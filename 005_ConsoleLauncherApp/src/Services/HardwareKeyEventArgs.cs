/*
 * Carries a hardware key name and whether it went down or up, in a local enum mapped from the
 * service message.
 */
using System;

namespace Console_Launcher_App.Services
{
    public class HardwareKeyEventArgs : EventArgs
    {
        public enum KeyState
        {
            Down,
            Up
        }

        public KeyState State { get; set; } 
        public string Key { get; set; }
    }
}
