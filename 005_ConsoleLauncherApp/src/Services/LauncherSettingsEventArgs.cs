/*
 * Carries the launcher configuration model from a configuration reply to LauncherSettingsReceived
 * subscribers; the constructor stores it as given.
 */
using System;
using Cyvavex.CAS.Common.Messages.Client.Model;

namespace Console_Launcher_App.Services
{
    public class LauncherSettingsEventArgs : EventArgs
    {
        public LauncherConfigurationModel UpdatedSettings { get; set; }

        public LauncherSettingsEventArgs(LauncherConfigurationModel newSettings)
        {
            UpdatedSettings = newSettings;
        }
    }
}
