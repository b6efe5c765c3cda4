/*
 * Holds the address, the enable flag and three ports, with defaults, used to reach the CMS. Each
 * CopyValidParameters overload merges a different message model into these values. It takes a
 * value only when it is usable (a non-null address, a positive port) and different from the
 * current one. Most overloads return whether anything changed, so callers know whether to persist.
 * The RequiresRestart overloads test the same conditions for the flag, address and Atlas port
 * without changing anything.
 */
using Cyvavex.CAS.Common.Messages.Atlas;
using Cyvavex.CAS.Common.Messages.Client.Model;

namespace ConsoleAdministratorService.Configuration
{
    public class CmsConnectionSettings
    {
        private const int DEFAULT_ATLAS_PORT = 7554;
        private const int DEFAULT_ALIAS_PORT = 5987;
        private const int DEFAULT_CRYPTOSYNC_PORT = 6167;

        public string ConnectionIP { get; set; } = "";
        public int AliasPort { get; set; } = DEFAULT_ALIAS_PORT;
        public int AtlasPort { get; set; } = DEFAULT_ATLAS_PORT;
        public int CryptoSyncPort { get; set; } = DEFAULT_CRYPTOSYNC_PORT;
        public bool ConnectToCMS { get; set; }

        /// <summary>
        /// Copies only the flag, address and Atlas port from this model; the alias and crypto-sync
        /// ports are left alone. It returns true if at least one of them changed.
        /// </summary>
        internal bool CopyValidParameters(Cyvavex.CAS.Common.Messages.Tsm.Model.CMSConnectionConfigurationModel settings)
        {
            bool parametersChanged = false;

            if (settings != null)
            {
                if (settings.ConnectToCMS != ConnectToCMS)
                {
                    ConnectToCMS = settings.ConnectToCMS;
                    parametersChanged = true;
                }

                if (null != settings.ConnectionIP && settings.ConnectionIP != ConnectionIP)
                {
                    ConnectionIP = settings.ConnectionIP;
                    parametersChanged = true;
                }

                // A port of zero or below keeps the current one. For example, AtlasPort 0 with a
                // current 7554 changes nothing and adds nothing to the result.
                if (settings.AtlasPort > 0 && settings.AtlasPort != AtlasPort)
                {
                    AtlasPort = settings.AtlasPort;
                    parametersChanged = true;
                }
            }

            return parametersChanged;
        }

        /// <summary>
        /// True exactly when the matching CopyValidParameters overload would report a change for
        /// the same model.
        /// </summary>
        internal bool RequiresRestart(Cyvavex.CAS.Common.Messages.Tsm.Model.CMSConnectionConfigurationModel cmsConnectionSettings)
        {
            // The same rules as CopyValidParameters: no address or port keeps the current one
            return ConnectToCMS != cmsConnectionSettings.ConnectToCMS
                || (null != cmsConnectionSettings.ConnectionIP && ConnectionIP != cmsConnectionSettings.ConnectionIP)
                || (cmsConnectionSettings.AtlasPort > 0 && AtlasPort != cmsConnectionSettings.AtlasPort);
        }

        /// <summary>
        /// Copies all five values from another settings object, using the same validity rules. It
        /// reports nothing back.
        /// </summary>
        internal void CopyValidParameters(CmsConnectionSettings newSettings)
        {
            if (newSettings != null)
            {
                if (newSettings.ConnectToCMS != ConnectToCMS)
                {
                    ConnectToCMS = newSettings.ConnectToCMS;
                }

                if (null != newSettings.ConnectionIP && newSettings.ConnectionIP != ConnectionIP)
                {
                    ConnectionIP = newSettings.ConnectionIP;
                }

                if (newSettings.AliasPort > 0 && newSettings.AliasPort != AliasPort)
                {
                    AliasPort = newSettings.AliasPort;
                }

                if (newSettings.AtlasPort > 0 && newSettings.AtlasPort != AtlasPort)
                {
                    AtlasPort = newSettings.AtlasPort;
                }

                if (newSettings.CryptoSyncPort > 0 && newSettings.CryptoSyncPort != CryptoSyncPort)
                {
                    CryptoSyncPort = newSettings.CryptoSyncPort;
                }
            }
        }

        /// <summary>
        /// Position data carries only the alias and crypto-sync ports. AtlasService writes the
        /// configuration when this returns true.
        /// </summary>
        internal bool CopyValidParameters(PositionDataResponse pdr)
        {
            bool parametersChanged = false;

            if (pdr.AliasPort > 0  && pdr.AliasPort != AliasPort)
            {
                AliasPort = pdr.AliasPort;
                parametersChanged = true;
            }

            if (pdr.CryptoSyncPort > 0 && pdr.CryptoSyncPort != CryptoSyncPort)
            {
                CryptoSyncPort = pdr.CryptoSyncPort;
                parametersChanged = true;
            }

            return parametersChanged;
        }

        /// <summary>
        /// This model names the address Address, and it is stored into ConnectionIP. Ports and flag
        /// follow the same rules as the other overloads.
        /// </summary>
        internal bool CopyValidParameters(CMSConnectionConfigurationModel cccm)
        {
            bool parametersChanged = false;

            if (cccm.ConnectToCMS != ConnectToCMS)
            {
                ConnectToCMS = cccm.ConnectToCMS;
                parametersChanged = true;
            }

            if (cccm.AtlasPort > 0 && cccm.AtlasPort != AtlasPort)
            {
                AtlasPort = cccm.AtlasPort;
                parametersChanged = true;
            }

            if (null != cccm.Address  && cccm.Address != ConnectionIP)
            {
                ConnectionIP = cccm.Address;
                parametersChanged = true;
            }

            return parametersChanged;
        }

        /// <summary>
        /// Mirrors the overload above, with Address in place of ConnectionIP.
        /// </summary>
        internal bool RequiresRestart(CMSConnectionConfigurationModel cmsConfigModel)
        {
            // The same rules as CopyValidParameters: no address or port keeps the current one
            return ConnectToCMS != cmsConfigModel.ConnectToCMS
                || (null != cmsConfigModel.Address && ConnectionIP != cmsConfigModel.Address)
                || (cmsConfigModel.AtlasPort > 0 && AtlasPort != cmsConfigModel.AtlasPort);
        }
    }
}
