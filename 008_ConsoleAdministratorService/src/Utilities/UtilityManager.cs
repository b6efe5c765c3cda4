/*
 * Exposes host-supplied delegates for license data, an administrator check, and a way to compare
 * and apply desired IPv4 settings against the live adapters. Desired adapters are paired with
 * current ones by index, using the name-sorted order from GetAdapterIPSettings.
 * AreNetworkChangesNeeded checks that the two counts match. ApplyNetworkChanges does not check the
 * counts, so it should run only after that check returns true.
 */
using System.Security.Principal;
using ConsoleAdministratorService.Configuration;
using ConsoleAdministratorService.Network;
using Cyvavex.CAS.Common.Network;
using NetworkSettings = Cyvavex.CAS.Common.Network.NetworkSettings;

namespace ConsoleAdministratorService.Utilities
{
    public class UtilityManager
    {
        /// <summary>
        /// These delegates are assigned by the host; each may be null, and
        /// GenerateLicenseParameters handles that case.
        /// </summary>
        public delegate LicenseSettings GetLicenseSettingsDelegate();
        public GetLicenseSettingsDelegate GetLicenseSettings;
        public delegate string GetLicensedProductNameDelegate();
        public GetLicensedProductNameDelegate GetLicensedProductName;
        public delegate string StringDelegate();
        public StringDelegate GetTiproSerialNumber;
        
        private readonly NetworkManagement _network = new NetworkManagement();

        /// <summary>
        /// Returns false off Windows. On Windows, it checks the current token for the Administrator
        /// role, which a non-elevated UAC token does not have.
        /// </summary>
        public static bool IsAdmin()
        {
            // there is no Windows administrator off Windows
            if (!System.OperatingSystem.IsWindows())
                return false;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        private LicenseSettings GenerateLicenseParameters()
        {
            LicenseSettings licenseParams = null;
            if (GetLicenseSettings != null)
            {
                // Wraps the delegate's result in a new LicenseSettings; with no delegate set, the
                // method returns null.
                licenseParams = new LicenseSettings(GetLicenseSettings());
            }

            return licenseParams;
        }


        internal bool AreNetworkChangesNeeded(NetworkSettings newSettings)
        {
            // A null settings object or an empty adapter list means there is nothing to apply.
            if (newSettings == null || newSettings.AdapterInterfaces == null || newSettings.AdapterInterfaces.Count == 0)
            {
                return false;
            }

            var currentList = _network.GetAdapterIPSettings();

            // If the number of desired adapters differs from the number of current adapters, no
            // change is reported, so the settings are never applied.
            if (newSettings.AdapterInterfaces.Count != currentList.Count)
            {
                return false;
            }

            bool areChanges = false;
            foreach (AdapterInterface current in currentList)
            {
                // Only the IPv4 part is compared; differences in IPv6 settings or adapter names do
                // not count as changes.
                if(!current.IPv4Interface.Equals(newSettings.AdapterInterfaces[currentList.IndexOf(current)].IPv4Interface))
                {
                    areChanges = true;
                    break;
                }
            }

            return areChanges;
        }

        internal void ApplyNetworkChanges(NetworkSettings newSettings)
        {
            var currentList = _network.GetAdapterIPSettings();

            foreach (var currentAdapterStatus in currentList)
            {
                // The desired entry at the same position is applied to each current adapter. Fewer
                // desired entries than adapters makes the indexer throw
                // ArgumentOutOfRangeException.
                ApplyAdapterNetworkChanges(currentAdapterStatus, newSettings.AdapterInterfaces[currentList.IndexOf(currentAdapterStatus)]);
            }
        }

        private void ApplyAdapterNetworkChanges(AdapterInterface currentSettings, Cyvavex.CAS.Common.Network.AdapterInterface newSettings)
        {
            // Switching to DHCP takes the first branch, which also resets DNS. Otherwise, a static
            // address is set when the target is static and any of address, mask or gateway differ,
            // or when the adapter leaves DHCP. For example, a DHCP adapter moving to static with
            // the same address still gets NetshStaticSetIP.
            if (!currentSettings.IPv4Interface.DHCPEnable && newSettings.IPv4Interface.DHCPEnable)
            {
                _network.NetshEnableDHCP(currentSettings.AdapterName);
            }
            else if ((!newSettings.IPv4Interface.DHCPEnable
                      && (currentSettings.IPv4Interface.UnitIpAddress != newSettings.IPv4Interface.UnitIpAddress
                          || currentSettings.IPv4Interface.SubnetMask != newSettings.IPv4Interface.SubnetMask
                          || currentSettings.IPv4Interface.DefaultGateway != newSettings.IPv4Interface.DefaultGateway))
                     || (currentSettings.IPv4Interface.DHCPEnable && !newSettings.IPv4Interface.DHCPEnable))
            {
                _network.NetshStaticSetIP(newSettings.IPv4Interface.UnitIpAddress, newSettings.IPv4Interface.SubnetMask,
                    newSettings.IPv4Interface.DefaultGateway, currentSettings.AdapterName);
            }
            // DNS servers are written only for a static target and only when a slot differs.
            if (!newSettings.IPv4Interface.DHCPEnable && (currentSettings.IPv4Interface.DNS1 != newSettings.IPv4Interface.DNS1
                                                      || currentSettings.IPv4Interface.DNS2 != newSettings.IPv4Interface.DNS2
                                                      || currentSettings.IPv4Interface.DNS3 != newSettings.IPv4Interface.DNS3))
            {
                _network.NetshSetDNS(currentSettings.AdapterName, newSettings.IPv4Interface.DNS1, newSettings.IPv4Interface.DNS2, newSettings.IPv4Interface.DNS3);
            }
        }
    }
}
