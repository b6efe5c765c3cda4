/*
 * Carries the role names from a role list reply to RoleListReceived subscribers.
 */
using System;
using System.Collections.Generic;

namespace Console_Launcher_App.Services
{
    public class RoleListEventArgs : EventArgs
    {
        public List<string> Roles { get; set; }
    }
}
