/*
 * Carries the user names returned for a role to UserListReceived subscribers.
 */
using System;
using System.Collections.Generic;

namespace Console_Launcher_App.Services
{
    public class UserListEventArgs : EventArgs
    {
        public List<string> Users { get; set; }
    }
}
