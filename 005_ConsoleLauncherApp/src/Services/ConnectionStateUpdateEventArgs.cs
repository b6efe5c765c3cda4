/*
 * Carries which subscribed target's connection changed and the state it changed to.
 */
using System;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace Console_Launcher_App.Services
{
    public class ConnectionStateUpdateEventArgs: EventArgs
    {
        public ConnectionStateSubscriptionTarget Target { get; set; }
        public ConnectionState State { get; set; }
    }
}
