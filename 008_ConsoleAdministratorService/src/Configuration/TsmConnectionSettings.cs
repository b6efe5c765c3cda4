/*
 * Holds how the service reaches the TSM: ping port, TCP configuration port, ping multicast
 * address, credentials and ping response TTL, each with a default except the password. Updates
 * come from another instance or from the TSM or Client TSMConfigurationModel. From a model,
 * numbers are taken only if positive and strings only if non-empty, and a password must also pass
 * IsValidPassword. RequiresRestart compares the three ping values, and CSoftClientSettings uses
 * its result for the TSM detection socket flag.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Cyvavex.CAS.Common.Messages.Client.Model;
using Cyvavex.CAS.Common.Messages.Tsm.Model;
using Cyvavex.CAS.Common.Utilities;

namespace ConsoleAdministratorService.Configuration
{
    public class TsmConnectionSettings
    {
        #region constructors

        public TsmConnectionSettings()
        {
        }

        #endregion constructors

        #region properties

        public int PingPort { get; set; } = 7635;

        public int TcpPort { get; set; } = 4245;

        public string PingMcastIP { get; set; } = "233.15.18.22";

        public string Username { get; set; } = "admin";

        /// <summary>
        /// Has no default, so it stays null until a password is assigned or merged.
        /// </summary>
        public string Password { get; set; }

        public int PingResponseTTL { get; set; } = 6;

        #endregion properties

        /// <summary>
        /// Copies every value as it is, including zero ports and null strings, with no validation;
        /// a null settings changes nothing.
        /// </summary>
        internal void CopyValidParameters(TsmConnectionSettings settings)
        {
            if (settings != null)
            {
                PingPort = settings.PingPort;
                TcpPort = settings.TcpPort;
                PingMcastIP = settings.PingMcastIP;
                Username = settings.Username;
                Password = settings.Password;
                PingResponseTTL = settings.PingResponseTTL;
            }
        }

        /// <summary>
        /// Updates the settings within this object to match the values within the provided config and will
        /// return whether any of the settings changed.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        internal bool CopyValidParameters(Cyvavex.CAS.Common.Messages.Tsm.Model.TSMConfigurationModel settings)
        {
            // A value of zero or below, or an empty string, means not sent and keeps the current
            // value. A null model returns false.
            bool changed = false;
            if (settings != null)
            {
                if (settings.PingPort > 0 && settings.PingPort != PingPort)
                {
                    PingPort = settings.PingPort;
                    changed = true;
                }

                // The model's ConfigurationPort maps onto TcpPort.
                if(settings.ConfigurationPort > 0 && settings.ConfigurationPort != TcpPort)
                {
                    TcpPort = settings.ConfigurationPort;
                    changed = true;
                }

                if (!string.IsNullOrEmpty(settings.PingMcastIP) && settings.PingMcastIP != PingMcastIP)
                {
                    PingMcastIP = settings.PingMcastIP;
                    changed = true;
                }

                if (!string.IsNullOrEmpty(settings.Username) && settings.Username != Username)
                {
                    Username = settings.Username;
                    changed = true;
                }

                // A password that fails IsValidPassword is ignored and does not count as a change.
                if (!string.IsNullOrEmpty(settings.Password) && settings.Password != Password && IsValidPassword(settings.Password))
                {
                    Password = settings.Password;
                    changed = true;
                }

                if (settings.PingResponseTTL > 0 && settings.PingResponseTTL != PingResponseTTL)
                {
                    PingResponseTTL = settings.PingResponseTTL;
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// tcm must not be null. PingMulticast maps onto PingMcastIP and ConfigurationPort onto
        /// TcpPort.
        /// </summary>
        internal bool CopyValidParameters(Cyvavex.CAS.Common.Messages.Client.Model.TSMConfigurationModel tcm)
        {
            bool changed = false;

            if (!string.IsNullOrEmpty(tcm.PingMulticast) && tcm.PingMulticast != PingMcastIP)
            {
                PingMcastIP = tcm.PingMulticast;
                changed = true;
            }

            if (tcm.PingPort > 0 && tcm.PingPort != PingPort)
            {
                PingPort = tcm.PingPort;
                changed = true;
            }

            if (tcm.PingResponseTTL > 0 && tcm.PingResponseTTL != PingResponseTTL)
            {
                PingResponseTTL = tcm.PingResponseTTL;
                changed = true;
            }

            if (tcm.ConfigurationPort > 0 && tcm.ConfigurationPort != TcpPort)
            {
                TcpPort = tcm.ConfigurationPort;
                changed = true;
            }

            if (!string.IsNullOrEmpty(tcm.Username) && tcm.Username != Username)
            {
                Username = tcm.Username;
                changed = true;
            }

            if (!string.IsNullOrEmpty(tcm.Password) && IsValidPassword(tcm.Password) && tcm.Password != Password)
            {
                Password = tcm.Password;
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// The pattern matches weak passwords, and the method returns the negation. A password is
        /// weak if it has at most seven characters, no digit, no uppercase ASCII letter, no
        /// lowercase ASCII letter, or only ASCII letters and digits. A valid one therefore needs
        /// eight or more characters, a digit, both cases and at least one other character. Example:
        /// "Abcdefg1" is rejected (letters and digits only), while "Abcdefg1!" is accepted.
        /// </summary>
        private static bool IsValidPassword(string newPassword)
        {
            // Version of condition that accepts most Unicode letters and all numbers and symbols, all symbols from other languages.
            Regex validateGuidRegex = new Regex("^(.{0,7}|[^0-9]*|[^A-Z]*|[^a-z]*|[a-zA-Z0-9]*)$");
            return !(validateGuidRegex.IsMatch(newPassword));
        }


        /// <summary>
        /// True only when the username and password both equal the default username literal.
        /// Because Password starts null, a fresh instance returns false.
        /// </summary>
        internal bool AreUsingDefaultUsernameAndPassword()
        {
            return Username == "admin" && Password == "admin";
        }

        /// <summary>
        /// True if the multicast address, ping port or TTL differs from the model, which must not
        /// be null. Call it before CopyValidParameters, since after the copy the applied values
        /// match.
        /// </summary>
        internal bool RequiresRestart(Cyvavex.CAS.Common.Messages.Tsm.Model.TSMConfigurationModel tsmConnectionSettings)
        {
            return PingMcastIP != tsmConnectionSettings.PingMcastIP ||
                PingPort != tsmConnectionSettings.PingPort ||
                PingResponseTTL != tsmConnectionSettings.PingResponseTTL;
        }

        /// <summary>
        /// Same comparison for the Client model, whose multicast address is read from
        /// PingMulticast.
        /// </summary>
        internal bool RequiresRestart(Cyvavex.CAS.Common.Messages.Client.Model.TSMConfigurationModel tsmConnectionSettings)
        {
            return PingMcastIP != tsmConnectionSettings.PingMulticast ||
                PingPort != tsmConnectionSettings.PingPort ||
                PingResponseTTL != tsmConnectionSettings.PingResponseTTL;
        }
    }
}
