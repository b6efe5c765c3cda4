using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace ConsoleAdministratorService.Network
{
    internal static class SocketUtility
    {
        public static void SetSocketKeepAlive(Socket s)
        {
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
