/*
 * Carries a login result and the position-settings edit permission to subscribers; the client
 * service never sets Roles, so it arrives null.
 */
using System;
using System.Collections.Generic;
using Cyvavex.CAS.Common.Messages.Client.Model;
using static Cyvavex.CAS.Common.Messages.Common.LoginResponse;

namespace Console_Launcher_App.Services
{
    public class LoginResponseEventArgs : EventArgs
    {
        public AtlasLoginStatus LoginResult { get; set; }
        public bool CanEditPositionSettings { get; set; }
        public List<string> Roles { get; set; }
    }
}
