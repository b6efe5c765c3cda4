using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceProcess;
using Cyvavex.CAS.Common.Network;

namespace ConsoleAdministratorService.Utilities
{
    internal class NetworkManagement
    {
        /// <summary>
        /// Counts Ethernet and Wireless80211 adapters whatever their operational status, so
        /// adapters that are down are counted too.
        /// </summary>
        public int GetEnabledAdaptersCount()
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            int count = 0;

            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    count++;
                }
            }

            return count;
        }

        public List<AdapterInterface> GetAdapterIPSettings()
        {
            var adapterSettings = new List<AdapterInterface>();
            NetworkInterface[] networkInterface = NetworkInterface.GetAllNetworkInterfaces();

            // Sorting by name with string.CompareTo gives a repeatable order; the index pairing in
            // UtilityManager depends on it.
            Array.Sort(networkInterface, CompareAdapterName);

            foreach (NetworkInterface ni in networkInterface)
            {
                AdapterInterface ai = new AdapterInterface();
                IPInterfaceProperties adapterProperties = ni.GetIPProperties();

                if (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet || ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    GatewayIPAddressInformationCollection gateway = adapterProperties.GatewayAddresses;
                    IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
                    IPv4InterfaceProperties ipProperties = adapterProperties.GetIPv4Properties();
                    IPAddressCollection dnsAddresses = adapterProperties.DnsAddresses;
                    IPHostEntry addr = Dns.GetHostEntry(Dns.GetHostName());
                    UnicastIPAddressInformationCollection unicast = ni.GetIPProperties().UnicastAddresses;
                    string strMAC = ni.GetPhysicalAddress()?.ToString();

                    // The MAC is written as dash-separated uppercase hex pairs, for example bytes
                    // 00 1A 2B 3C 4D 5E become "00-1A-2B-3C-4D-5E". When the adapter reports no
                    // physical address, MACAddress is left unset.
                    if (!string.IsNullOrEmpty(strMAC))
                    {
                        strMAC = string.Join("-", ni.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
                        ai.MACAddress = strMAC;
                    }

                    // The DHCP state is known only on Windows.
                    ai.IPv4Interface.DHCPEnable = OperatingSystem.IsWindows() && ipProperties.IsDhcpEnabled;

                    // If the adapter has several IPv4 addresses, the last one in the collection
                    // wins.
                    foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ai.IPv4Interface.UnitIpAddress = ip.Address.ToString();
                        }
                    }

                    foreach (UnicastIPAddressInformation subnet in unicast)
                    {
                        if (subnet.IPv4Mask.ToString() != "0.0.0.0")
                        {
                            ai.IPv4Interface.SubnetMask = subnet.IPv4Mask.ToString();
                        }
                    }

                    if (gateway.Count == 0)
                    {
                        ai.IPv4Interface.DefaultGateway = "0.0.0.0";
                    }

                    foreach (GatewayIPAddressInformation address in gateway)
                    {
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ai.IPv4Interface.DefaultGateway = address.Address.ToString();
                        }
                    }
                    if (dnsAddresses.Count > 0)
                    {
                        int count = 1;
                        foreach (IPAddress address in dnsAddresses)
                        {
                            if (address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                if (count == 1)
                                {
                                    ai.IPv4Interface.DNS1 = address.ToString();
                                }
                                else if (count == 2)
                                {
                                    ai.IPv4Interface.DNS2 = address.ToString();
                                }
                                else
                                {
                                    ai.IPv4Interface.DNS3 = address.ToString();
                                }
                            }
                            else if (count == 1)
                            {
                                ai.IPv4Interface.DNS1 = "0.0.0.0";
                            }
                            else if (count == 2)
                            {
                                ai.IPv4Interface.DNS2 = "0.0.0.0";
                            }
                            else
                            {
                                ai.IPv4Interface.DNS3 = "0.0.0.0";
                            }
                            count++;
                        }
                        if (dnsAddresses.Count < 2)
                        {
                            ai.IPv4Interface.DNS2 = "0.0.0.0";
                            ai.IPv4Interface.DNS3 = "0.0.0.0";
                        }
                        if (dnsAddresses.Count < 3)
                        {
                            ai.IPv4Interface.DNS3 = "0.0.0.0";
                        }
                    }
                    else
                    {
                        ai.IPv4Interface.DNS1 = "0.0.0.0";
                        ai.IPv4Interface.DNS2 = "0.0.0.0";
                        ai.IPv4Interface.DNS3 = "0.0.0.0";
                    }
                    ai.IPv6Interface.IsIPv6Enabled = ni.Supports(NetworkInterfaceComponent.IPv6);

                    if (ai.IPv6Interface.IsIPv6Enabled && ni.GetIPProperties().GetIPv6Properties() != null)
                    {
                        // Link-local addresses go to LocalLinkAddress. Among the other IPv6
                        // addresses, the last one supplies both UnitIpAddress and its prefix
                        // length.
                        foreach (UnicastIPAddressInformation source in ni.GetIPProperties().UnicastAddresses)
                        {
                            if (source.Address.AddressFamily == AddressFamily.InterNetworkV6)
                            {
                                if (source.Address.IsIPv6LinkLocal)
                                {
                                    ai.IPv6Interface.LocalLinkAddress = source.Address.ToString();
                                }
                                else
                                {
                                    ai.IPv6Interface.UnitIpAddress = source.Address.ToString();
                                    ai.IPv6Interface.SubnetPrefixLength = source.PrefixLength.ToString();
                                }
                            }
                        }

                        // Only the first IPv6 gateway is taken; the loop stops as soon as it is
                        // found.
                        foreach (GatewayIPAddressInformation gw in ni.GetIPProperties().GatewayAddresses)
                        {
                            if (gw.Address.AddressFamily != AddressFamily.InterNetworkV6)
                            {
                                continue;
                            }
                            ai.IPv6Interface.DefaultGateway = gw.Address.ToString();
                            break;
                        }
                    }
                    ai.AdapterName = ni.Name;
                    ai.AdapterDescription = ni.Description;
                    ai.AdapterType = ni.NetworkInterfaceType.ToString();
                    adapterSettings.Add(ai);
                }
            }

            return adapterSettings;
        }

        /// <summary>
        /// Comparison delegate for the Array.Sort above; it orders adapters by Name.
        /// </summary>
        private static int CompareAdapterName(NetworkInterface x, NetworkInterface y)
        {
            return x.Name.CompareTo(y.Name);
        }

        /// <summary>
        /// The name is placed inside double quotes on the netsh command line. A quote in the name
        /// would end that quoted argument early. A trailing backslash would escape the closing
        /// quote under Windows argument parsing.
        /// </summary>
        private static bool IsSafeAdapterName(string adapterName)
        {
            return adapterName != null && adapterName.IndexOf('"') < 0 && !adapterName.EndsWith("\\", StringComparison.Ordinal);
        }

        private static bool IsSafeAddress(string address)
        {
            IPAddress parsed;
            return address != null && address.IndexOfAny(new[] { ' ', '"', '\t' }) < 0 && IPAddress.TryParse(address, out parsed);
        }

        public void NetshStaticSetIP(string unitIP, string subnet, string gateway, string adapterName)
        {
            if (!IsSafeAdapterName(adapterName) || !IsSafeAddress(unitIP) || !IsSafeAddress(subnet) || !IsSafeAddress(gateway))
            {
                return;
            }

            using Process proc = new Process();
            string arguments = string.Format(CultureInfo.CurrentUICulture, "interface ip set address \"{0}\" static {1} {2} {3} 1", adapterName, unitIP, subnet, gateway);

            ProcessStartInfo procStartInfo = new ProcessStartInfo("netsh", arguments);
            proc.StartInfo = procStartInfo;
            proc.Start();
            proc.WaitForExit();
        }

        public void NetshSetDNS(string adapterName, string dns1, string dns2, string dns3)
        {
            if (!IsSafeAdapterName(adapterName))
            {
                return;
            }

            using Process proc = new Process();
            string arguments;
            if (dns1 != "0.0.0.0" && IsSafeAddress(dns1))
            {
                arguments = string.Format(CultureInfo.CurrentUICulture, "interface ip set dnsservers \"{0}\" static {1} primary", adapterName, dns1);
                ProcessStartInfo procStartInfo = new ProcessStartInfo("netsh", arguments);
                proc.StartInfo = procStartInfo;
                proc.Start();
                proc.WaitForExit();
            }

            if (dns2 != "0.0.0.0" && IsSafeAddress(dns2))
            {
                arguments = string.Format(CultureInfo.CurrentUICulture, "interface ip add dnsserver \"{0}\" {1} 2", adapterName, dns2);
                ProcessStartInfo procStartInfo = new ProcessStartInfo("netsh", arguments);
                proc.StartInfo = procStartInfo;
                proc.Start();
                proc.WaitForExit();
            }

            if (dns3 != "0.0.0.0" && IsSafeAddress(dns3))
            {
                arguments = string.Format(CultureInfo.CurrentUICulture, "interface ip add dnsserver \"{0}\" {1} 3", adapterName, dns3);
                ProcessStartInfo procStartInfo = new ProcessStartInfo("netsh", arguments);
                proc.StartInfo = procStartInfo;
                proc.Start();
                proc.WaitForExit();
            }
        }

        /// <summary>
        /// Two netsh runs in sequence: the first switches the address to DHCP, the second switches
        /// DNS to DHCP.
        /// </summary>
        public void NetshEnableDHCP(string adapterName)
        {
            if (!IsSafeAdapterName(adapterName))
            {
                return;
            }

            using Process proc = new Process();
            string arguments = string.Format(CultureInfo.CurrentUICulture, "interface ip set address \"{0}\" dhcp", adapterName);

            ProcessStartInfo procStartInfo = new ProcessStartInfo("netsh", arguments);
            proc.StartInfo = procStartInfo;
            proc.Start();
            proc.WaitForExit();

            arguments = string.Format(CultureInfo.CurrentUICulture, "interface ip set dns \"{0}\" dhcp", adapterName);
            procStartInfo = new ProcessStartInfo("netsh", arguments);
            proc.StartInfo = procStartInfo;
            proc.Start();
            proc.WaitForExit();
        }
    }
}
