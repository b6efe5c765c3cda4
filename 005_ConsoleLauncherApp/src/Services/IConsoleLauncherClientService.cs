/*
 * Contract for the launcher's link to the local service: the events report socket state and each
 * kind of reply, and the methods send requests whose answers arrive later through those events
 * rather than as return values.
 */
using System;
using Cyvavex.CAS.Common.Messages.Client;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace Console_Launcher_App.Services
{
    public interface IConsoleLauncherClientService
    {
        event EventHandler<ClientConnectionStateChangedEventArgs> ClientConnectionStateChanged;

        event EventHandler<ConnectionStateUpdateEventArgs> ConnectionStateUpdateReceived;

        event EventHandler<LauncherSettingsEventArgs> LauncherSettingsReceived;

        event EventHandler UpdatedConfigurationNotificationReceived;

        event EventHandler<RoleListEventArgs> RoleListReceived;

        event EventHandler<UserListEventArgs> UserListReceived;

        event EventHandler<LoginResponseEventArgs> LoginResponseReceived;

        event EventHandler<DesignListEventArgs> DesignListReceived;

        event EventHandler<DesignResponseEventArgs> DesignResponseReceived;

        event EventHandler<HardwareKeyEventArgs> HardwareKeyEventReceived;

        void GetLauncherConfiguration();

        /// <summary>
        /// The second parameter is sent as the login message's authorization token.
        /// </summary>
        void SendLoginRequest(string username, string password);

        void SendRequestDesignRequest(DesignResponseEntry targetDesign);

        /// <summary>
        /// Callers that pass no argument through this interface send an empty file name.
        /// </summary>
        void SendRequestDesignRequest(string design = "");

        void Stop();

        void GetRoleRequest();

        void GetUsersByRoleRequest(string role);

        void SendStartConsoleConfigurationRequest();
    }
}
