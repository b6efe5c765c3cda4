/*
 * Reports whether the socket is now connected (true) or disconnected (false); the value is set
 * through the constructor.
 */
using System;

namespace Console_Launcher_App.Services
{
    public class ClientConnectionStateChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }

        public ClientConnectionStateChangedEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }
    }
}
