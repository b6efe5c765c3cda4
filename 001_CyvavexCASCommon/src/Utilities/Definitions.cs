/*
 * Enumerations shared by the service, its client applications and the device and licence parts.
 */
namespace Cyvavex.CAS.Common.Utilities.Definitions
{
    /// <summary>Physical console hardware that the device interface detects.</summary>
    public enum HardwareDeviceType
    {
        Unknown,
        Venus,
        Tipro,
        // one device core each under its TIPro, module, licence and position name
        TWB505,
        Tipro_Telephone_BF07 = TWB505,
        TLC3008 = TWB505,
        IP300X = TWB505,
        TWB510,
        Tipro_Telephone_BF22 = TWB510,
        TRD3018P = TWB510,
        IP3018 = TWB510,
        Touchscreen,
        EliteDeskKeyboard,
        EliteDeskTouchscreen,
        DL_PLUS,
        DR_LOW,
        DS_HIGH
    }

    /// <summary>Device model that the licence grants.</summary>
    public enum DeviceType
    {
        Unknown,
        NONE,
        IP024,
        IVP3016,
        TLC3008,
        TRD3018P,
        TVP3002
    }

    /// <summary>Kind of application connected to the service's client port.</summary>
    public enum ClientApplication
    {
        Unknown,
        CSoft,
        VisualConnect,
        ConsoleLauncher,
        ConsoleConfiguration,
        RuntimeManipulationTool
    }

    /// <summary>How the console application is to be stopped or restarted.</summary>
    public enum CsoftRestartBehavior
    {
        ForceRestart,
        Restart,
        RestartConsole,
        CsoftRuntime,
        CsoftGui,
        StopServiceAndExit,
        WaitForEmergencyOcuseCallCompletion
    }

    /// <summary>Outcome of a design read or write requested over TSM.</summary>
    public enum TsmTdaStatus
    {
        Success,
        AlreadyDownloaded,
        BadAuthorization,
        DefaultUsernameAndPassword,
        DesignFileNotFound,
        LicenseInvalid,
        Unsupported
    }

    public enum ConnectionStateSubscriptionTarget
    {
        None,
        Atlas
    }

    public enum ConnectionState
    {
        NotConfigured,
        Disconnected,
        Connecting,
        Connected,
        LoggedIn,
        LoggedOut
    }

    public enum LoginOption
    {
        None,
        AutoLogin,
        ManualLogin,
        TouchLogin
    }

    public enum FailoverBehaviorSetting
    {
        Invalid,
        FailOverToLast,
        FailOverToRecent
    }

    /// <summary>State of a socket's receive loop.</summary>
    public enum ClientConnectionState
    {
        CONNECTED,
        LOCAL_CLOSED,
        REMOTE_CLOSED,
        SocketOpen,
        SocketClosedByRemoteHost,
        IsConnected,
        Disconnected,
        CancelledByUser,
        NotClosing,
        ConnectionClosingConnectionAcceptClosed
    }
}
