using ConsoleAdministratorService.Configuration;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ConsoleAdministratorService
{
    /// <summary>
    /// Holds the metadata for the C-Soft console client.
    /// </summary>
    class ClientMetadata
    {
        /// <summary>
        /// C-Soft console client settings.
        /// </summary>
        private CSoftClientSettings _config;

        /// <summary>
        /// Constructor of ClientMetadata.
        /// </summary>
        /// <param name="config">The C-Soft console client settings.</param>
        internal ClientMetadata(CSoftClientSettings config)
        {
            _config = config;
        }

        /// <summary>
        /// Gets the version of C-Soft console client from its file version info.
        /// </summary>
        internal string CSoftVersion
        {
            get
            {
                string csoftVersion = "N/A";

                if (File.Exists(_config.LaunchSettings.ExecutablePath))
                {
                    csoftVersion = FileVersionInfo.GetVersionInfo(_config.LaunchSettings.ExecutablePath).ProductVersion.ToString();
                    csoftVersion = csoftVersion.Replace(",", string.Empty);
                    csoftVersion = csoftVersion.Replace(" ", string.Empty);
                    csoftVersion = csoftVersion.Insert(1, ".");
                }

                return csoftVersion;
            }
        }

        /// <summary>
        /// Dotted notation of C-Soft console client's version.
        /// </summary>
        internal string CSoftDottedVersion
        {
            get
            {
                string csoftVersion = CSoftVersion;

                if (csoftVersion != "N/A")
                {
                    csoftVersion = csoftVersion.Insert(3, ".");
                    csoftVersion = csoftVersion.Insert(5, ".");
                }

                return csoftVersion;
            }
        }

        /// <summary>C-Soft console client's checksum.</summary>
        /// <remarks>Hex notation with uppercase.</remarks>
        internal string CSoftChecksum
        {
            get
            {
                string csoftChecksum = "N/A";

                if (File.Exists(_config.LaunchSettings.ExecutablePath))
                {
                    csoftChecksum = BitConverter.ToString(Cyvavex.CAS.Common.Utilities.File.CalculateChecksum(_config.LaunchSettings.ExecutablePath)).Replace("-", string.Empty).ToUpperInvariant();
                }

                return csoftChecksum;
            }
        }

        /// <summary>
        /// Gets the version of the console service from assembly.
        /// </summary>
        internal string CSoftServiceVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
    }
}
