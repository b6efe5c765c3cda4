using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace ConsoleAdministratorService.Network
{
    internal static class SocketUtility
    {
        public static void SetSocketKeepAlive(Socket s)
        {
            if (!OperatingSystem.IsWindows())
            {
                // The keep-alive control code below is Windows-only; elsewhere the same times (in
                // seconds) are set as socket options.
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                s.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, 5);
                s.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, 1);
                return;
            }
            uint dummy = 0;
            // use these values to make the keep alive message at which it will force a timeout
            byte[] inOptionValues = new byte[Marshal.SizeOf(dummy) * 3];
            BitConverter.GetBytes((uint)1).CopyTo(inOptionValues, 0); //keepalive
            BitConverter.GetBytes((uint)5000).CopyTo(inOptionValues, Marshal.SizeOf(dummy)); //time
            BitConverter.GetBytes((uint)1000).CopyTo(inOptionValues, Marshal.SizeOf(dummy) * 2);//interval

            s.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);
        }
    }
}
