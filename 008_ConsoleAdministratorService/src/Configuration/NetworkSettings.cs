/*
 * Holds the primary network adapter name and a position name that has a default. Values are merged
 * from another instance as they are, or from the common network settings only when non-empty and
 * different. RequiresRestart predicts whether such a merge would change the adapter, so it must be
 * called before the copy.
 */
using Cyvavex.CAS.Common.ExtensionMethods;
using Cyvavex.CAS.Common.Network;

namespace ConsoleAdministratorService.Configuration
{
    public class NetworkSettings
    {
        #region constructors

        public NetworkSettings()
        {
        }

        #endregion constructors

        #region properteries
        public string PrimaryAdapterName { get; set; }

        public string PositionName { get; set; } = "Example Vendor Dispatch Position";
        #endregion properteries


        /// <summary>
        /// Copies both values even when they are null or empty; a null ns changes nothing.
        /// </summary>
        internal void CopyValidParameters(NetworkSettings ns)
        {
            if (ns != null)
            {
                PositionName = ns.PositionName;
                PrimaryAdapterName = ns.PrimaryAdapterName;
            }
        }

        /// <summary>
        /// settings must not be null. Returns true if either value was replaced.
        /// </summary>
        public bool CopyValidParameters(Cyvavex.CAS.Common.Network.NetworkSettings settings)
        {
            bool changed = false;


            if (!string.IsNullOrEmpty(settings.PrimaryAdapterName) && settings.PrimaryAdapterName != PrimaryAdapterName)
            {
                PrimaryAdapterName = settings.PrimaryAdapterName;
                changed = true;
            }

            if (!string.IsNullOrEmpty(settings.PositionName) && settings.PositionName != PositionName)
            {
                PositionName = settings.PositionName;
                changed = true;
            }
            return changed;
        }


        /// <summary>
        /// Only the adapter name matters here, so a change to the position name alone returns
        /// false.
        /// </summary>
        public bool RequiresRestart(Cyvavex.CAS.Common.Network.NetworkSettings newSettings)
        {
            bool networkChangeRequired = false;
            if (!string.IsNullOrEmpty(newSettings.PrimaryAdapterName) && newSettings.PrimaryAdapterName != PrimaryAdapterName)
            {
                networkChangeRequired = true;
            }

            return networkChangeRequired;
        }
    }
}
