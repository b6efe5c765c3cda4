/*
 * Validates IP settings and lists MAC addresses of physical network adapters on Windows. The
 * validators work on address bytes. A subnet mask must be a contiguous run of leading 1 bits, a
 * gateway must be non-zero, and a multicast address needs a first octet from 224 to 239.
 * IsInSameSubnet ANDs both addresses with the mask and compares the results. The MAC functions
 * select adapters with a WMI query, order them by Index, and read each address by opening the
 * device by GUID and calling DeviceIoControl in SafeNativeMethods. An adapter whose address cannot
 * be read is briefly enabled, read again and disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using NLog;

namespace Cyvavex.CAS.Common.Utilities
{
    /// <summary>
    /// a library class for network tasks
    /// </summary>
    public class Network
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// validates a subnet mask
        /// </summary>
        /// <param name="ip">subnet mask address containing the array of bytes of the address</param>
        /// <returns>true for valid subnet mask</returns>
        public static bool ValidateSubnet(IPAddress ip)
        {
            if(ip.Equals(IPAddress.Parse("0.0.0.0")))
            {
                return false;
            }

            //check that subnet mask is one contiguous set of of 1s
            byte[] splitIp = ip.GetAddressBytes();
            bool zerosReached = false;

            for(int i=0; i<splitIp.Length; i++)
            {
                int numShifts = 0;
                while((splitIp[i] & 128) > 0 && zerosReached == false) //&128 compares the first bit with 0 - if 1 then go on
                {
                    splitIp[i] = (byte)(splitIp[i] << 1); //can't shift a byte value - only an int so need to cast the result
                    numShifts++;
                }
                if(numShifts < 8)
                {
                    zerosReached = true;
                }
                if(splitIp[i] > 0)
                {
                    return false;
                }
            }

            return zerosReached;
        }

        /// <summary>
        /// validates a gateway containing the array of bytes of the gateway address
        /// </summary>
        /// <param name="ip">ipv4 address</param>
        /// <returns>true for valid gateway</returns>
        public static bool ValidateGateway(IPAddress ip)
        {
            bool valid = true;

            if (ip.Equals(IPAddress.Parse("0.0.0.0")))
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Calculates the network address for an IP (IPv4) and subnet mask.
        /// </summary>
        /// <param name="address">The IP address, typically starts with 192.168.1</param>
        /// <param name="subnetMask">The subnet mask, typically 255.255.255.0</param>
        /// <returns>The network address as an IPAddress, e.g. 192.168.1.0 in the above example</returns>
        private static IPAddress GetNetworkAddress(IPAddress address, IPAddress subnetMask)
        {
            byte[] ipAddressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            // An IPv4 address paired with an IPv6 one has 4 against 16 bytes and throws here;
            // IsInSameSubnet passes that exception on to its caller.
            if (ipAddressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] networkAddress = new byte[ipAddressBytes.Length];
            for (int i = 0; i < networkAddress.Length; i++)
            {
                networkAddress[i] = (byte)(ipAddressBytes[i] & (subnetMaskBytes[i]));
            }
            return new IPAddress(networkAddress);
        }
        /// <summary>
        /// Uses 2 ip addresses and 1 subnet mask to decides if the ip addresses are in the same subnet; 
        /// in our case address2 is the unit ip and addresss is the CS ip address with 255.255.255.0 as the subnet mask.
        /// </summary>
        /// <param name="address2"></param>
        /// <param name="address"></param>
        /// <param name="subnetMask"></param>
        /// <returns></returns>
        public static bool IsInSameSubnet(IPAddress address2, IPAddress address, IPAddress subnetMask)
        {
            var network1 = GetNetworkAddress(address, subnetMask);
            var network2 = GetNetworkAddress(address2, subnetMask);

            return (network1.Equals(network2));
        }

        /// <summary>
        /// Will return true (valid) if the IP address multicast is between 224.0.0.0 and 239.255.255.255.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static bool ValidateMulticastIp(IPAddress address)
        {
            byte[] bytes = address.GetAddressBytes();

            // Only the first byte is checked, so any 224.x.x.x through 239.x.x.x passes, and an
            // IPv6 address is judged by its first byte as well.
            if ((bytes[0] <= 239) && (bytes[0] >= 224))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get list of MACs of all physical network devices for STE server that are enabled
        /// </summary>
        /// <returns></returns>
        public static List<string> GetRealMACListForEnabledAdapters()
        {
            string[] queryProperties = new string []
            {
                "Manufacturer",
                "PNPDeviceID",
                "PhysicalAdapter",
                "NetEnabled",
                "GUID",
                "Index"
            };
            // The filter keeps enabled physical adapters whose manufacturer is not Microsoft and
            // whose PNPDeviceID does not start with ROOT\. The four C# backslashes become two in
            // the query text, which WQL reads as one literal backslash.
            var query = new SelectQuery
            (
                "Win32_NetworkAdapter",
                "Manufacturer != 'Microsoft'\r\n" +
                "                AND NOT PNPDeviceID LIKE 'ROOT\\\\%'\r\n" +
                "                AND PhysicalAdapter = 'True'\r\n" +
                "                AND NetEnabled = 'True'",
                queryProperties
            );

            return GetRealMACList(query);
        }

        /// <summary>
        /// Get list of MACs of all physical network devices for STE server that are disabled
        /// </summary>
        /// <returns></returns>
        public static List<string> GetRealMACListForDisabledAdapters()
        {
            string[] queryProperties = new string[]
            {
                "PhysicalAdapter",
                "NetEnabled",
                "GUID",
                "Index"
            };
            // The same filter as the enabled list except for NetEnabled = 'False', so the two
            // lists do not overlap.
            var query = new SelectQuery
            (
                "Win32_NetworkAdapter",
                "Manufacturer != 'Microsoft'\r\n" +
                "                AND NOT PNPDeviceID LIKE 'ROOT\\\\%'\r\n" +
                "                AND PhysicalAdapter = 'True'\r\n" +
                "                AND NetEnabled = 'False'",
                queryProperties
            );

            return GetRealMACList(query);
        }

        private static List<string> GetRealMACList(SelectQuery query)
        {
            List<string> retVal = new List<string>();

            // Get runs the WMI query here. Sorting by Index fixes the order of the returned MACs,
            // and a null Index converts to 0.
            using var searcher = new ManagementObjectSearcher(query);
            using var results = searcher.Get();
            var adapters = results.Cast<ManagementObject>().OrderBy(p => Convert.ToUInt32(p.Properties["Index"].Value)).ToList();

            foreach (ManagementObject mo in adapters)
            {
                string guid = mo.Properties["GUID"].Value.ToString();
                string netAddress = SafeNativeMethods.GetRealMACAddress(guid);

                // An empty string means the device could not be opened or queried, so the adapter
                // is enabled, read and disabled again. Only InvalidOperationException is caught
                // and logged; other exceptions propagate. If Disable fails after a successful
                // read, the address is still kept.
                if (netAddress == "")
                {
                    try
                    {
                        mo.InvokeMethod("Enable", null);
                        netAddress = SafeNativeMethods.GetRealMACAddress(guid);
                        mo.InvokeMethod("Disable", null);
                    }
                    catch (InvalidOperationException ioe)
                    {
                        Logger.Error(ioe.Message);
                        Logger.Error("Unable to retrieve MAC for adapter " + mo.Properties["Index"].Value?.ToString());
                    }
                }

                // Adapters whose MAC still cannot be read are left out, so the list can be shorter
                // than the set of adapters found.
                if (netAddress != "")
                {
                    retVal.Add(netAddress);
                }
                mo.Dispose();
            }

            return retVal;
        }
    }

    #region SafeNativeMethods

    /// <summary>
    /// Internal wrapper around native win32 methods that doesn't perform any security checks
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurity]
    static internal class SafeNativeMethods
    {
        /// <summary>
        /// Win32 access-rights bits passed to CreateFile; the generic rights occupy the top four
        /// bits.
        /// </summary>
        [Flags]
        internal enum EFileAccess : uint
        {
            //
            // Standard Section
            //

            AccessSystemSecurity = 0x1000000,   // AccessSystemAcl access type
            MaximumAllowed = 0x2000000,     // MaximumAllowed access type

            Delete = 0x10000,
            ReadControl = 0x20000,
            WriteDAC = 0x40000,
            WriteOwner = 0x80000,
            Synchronize = 0x100000,

            StandardRightsRequired = 0xF0000,
            StandardRightsRead = 0x20000,
            StandardRightsWrite = 0x20000,
            StandardRightsExecute = 0x20000,
            StandardRightsAll = 0x1F0000,
            SpecificRightsAll = 0xFFFF,

            //
            // Generic Section
            //

            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000,
        }

        /// <summary>
        /// Win32 creation-disposition values; only OpenExisting is used here.
        /// </summary>
        internal enum ECreationDisposition : uint
        {
            CreateAlways = 2,
            CreateNew = 1,
            OpenAlways = 4,
            OpenExisting = 3,
            TruncateExisting = 5
        }

        /// <summary>
        /// Win32 share-mode bits; 0 denies other opens of the device while the handle is held.
        /// </summary>
        internal enum EFileShare : uint
        {
            PreventOtherProcesses = 0x00000000,
            FILE_SHARE_DELETE = 0x00000004,
            FILE_SHARE_READ = 0x00000001,
            FILE_SHARE_WRITE = 0x00000002,
        }

        internal enum EFileAttributes : uint
        {
            FILE_ATTRIBUTE_ARCHIVE = 0x20,
            FILE_ATTRIBUTE_ENCRYPTED = 0x4000,
            FILE_ATTRIBUTE_HIDDEN = 0x2,
            FILE_ATTRIBUTE_NORMAL = 0x80,
            FILE_ATTRIBUTE_OFFLINE = 0x1000,
            FILE_ATTRIBUTE_READONLY = 0x1,
            FILE_ATTRIBUTE_SYSTEM = 0x4,
            FILE_ATTRIBUTE_TEMPORARY = 0x100,
        }

        internal enum EFileFlags : uint
        {
            FILE_FLAG_BACKUP_SEMANTICS = 0x2000000,
            FILE_FLAG_DELETE_ON_CLOSE = 0x4000000,
            FILE_FLAG_NO_BUFFERING = 0x20000000,
            FILE_FLAG_OPEN_NO_RECALL = 0x100000,
            FILE_FLAG_OPEN_REPARSE_POINT = 0x200000,
            FILE_FLAG_OVERLAPPED = 0x40000000,
            FILE_FLAG_POSIX_SEMANTICS = 0x1000000,
            FILE_FLAG_RANDOM_ACCESS = 0x10000000,
            FILE_FLAG_SESSION_AWARE = 0x800000,
            FILE_FLAG_SEQUENTIAL_SCAN = 0x8000000,
            FILE_FLAG_WRITE_THROUGH = 0x80000000,
        }

        const UInt32 IOCTL_NDIS_QUERY_GLOBAL_STATS = 0x170002;

        /// <summary>
        /// Sends a control code to an open device with one 4-byte input value and fills the output
        /// array.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern Boolean DeviceIoControl(SafeFileHandle hDevice, UInt32 dwIoControlCode,
          ref Int32 InBuffer, Int32 nInBufferSize,
          Byte[] OutBuffer, Int32 nOutBufferSize,
          out Int32 pBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern SafeFileHandle CreateFile([MarshalAs(UnmanagedType.LPWStr)] string lpFileName, EFileAccess dwDesiredAccess,
          EFileShare dwShareMode, IntPtr lpSecurityAttributes, ECreationDisposition dwCreationDisposition,
          EFileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// Opens the device under \\?\GLOBALROOT\DEVICE\ using the adapter GUID as its name, with
        /// read access and no sharing. The using releases the handle on every path.
        /// </summary>
        internal static string GetRealMACAddress(string deviceId)
        {
            using
            (SafeFileHandle deviceHandle = CreateFile(@"\\?\GLOBALROOT\DEVICE\" + deviceId, SafeNativeMethods.EFileAccess.GenericRead,
                SafeNativeMethods.EFileShare.PreventOtherProcesses, IntPtr.Zero, ECreationDisposition.OpenExisting, 0, IntPtr.Zero))
            {

                // A failed open gives an invalid handle, and the method falls through to return an
                // empty string, which callers treat as no address.
                if (!deviceHandle.IsInvalid)
                {
                    Int32 inBuffer = 0x01010101;
                    Byte[] outBuffer = new Byte[6];
                    Int32 bytesReturned;

                    bool success = DeviceIoControl(deviceHandle, IOCTL_NDIS_QUERY_GLOBAL_STATS, ref inBuffer, 4, outBuffer, 6, out bytesReturned, IntPtr.Zero);

                    if (success)
                    {
                        // Formats the 6 bytes as 12 uppercase hex digits with the dashes removed,
                        // so 00-1A-2B-3C-4D-5E becomes 001A2B3C4D5E.
                        return BitConverter.ToString(outBuffer, 0, 6).Replace("-", "");
                    }
                }
            }
            return "";
        }
    }

    #endregion
}
