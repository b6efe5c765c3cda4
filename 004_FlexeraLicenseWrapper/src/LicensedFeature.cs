/*
 * Represents one licensed feature as a dash-separated feature string plus its parsed target, type
 * and line count. One constructor builds the string from the parts, and the other parses the parts
 * from a string, so FeatureString and the fields agree either way. IsKnownFeature reports whether
 * both target and type were recognized.
 */
using System;
using System.ComponentModel;
using Cyvavex.CAS.Common.Utilities;

namespace FlexeraLicenseWrapper
{
    public class LicensedFeature
    {
        /// <summary>
        /// Building and parsing go through General's description helpers for these enums, so
        /// editing a Description changes which strings are produced and recognized.
        /// </summary>
        public enum Target
        {
            [Description("CSOFT") ] CSoft = 0,
            [Description("IP3002") ] IP3002 = 1,
            [Description("IP3008") ] IP3008 = 2,
            [Description("IP3018") ] IP3018 = 3,
            [Description("INVALID")] Invalid = 4
        }

        public enum Type
        {
            [Description("LINES")] Lines = 0,
            [Description("SIP")] SIP = 1,
            [Description("P25ENCRYPTION") ] P25Encryption = 2,
            [Description("P25DFSI") ] P25DFSI = 3,
            [Description("P25CSSI") ] P25CSSI = 4,
            [Description("DAIS")] DAIS = 5,
            [Description("PLCP")] PerLineCallPlayback = 6,
            [Description("DEALER")] Dealer = 7,
            [Description("RM")] RemoteManagement = 8,
            [Description("INVALID")] Invalid = 9
        }

        internal Target LicenseTarget { get; private set; } = Target.Invalid;
        internal Type LicenseType { get; private set; } = Type.Invalid;

        public LicensedFeature(Target licenseTarget, Type licenseType, ushort lineCount, ushort count, bool active)
        {
            FeatureString = GetFeatureString(licenseTarget, licenseType, lineCount);
            this.LicenseTarget = licenseTarget;
            this.LicenseType = licenseType;
            LineCount = lineCount;
            FeatureCount = count;
            Active = active;
        }

        /// <summary>
        /// This constructor leaves Active false and keeps target and type Invalid unless parsing
        /// recognizes them.
        /// </summary>
        public LicensedFeature(string featureString, ushort featureCount)
        {
            FeatureString = featureString;
            FeatureCount = featureCount;
            PopulateParametersFromString(featureString);
        }

        /// <summary>
        /// Example: target text T, type text F and lineCount 8 give TRD-T-F-8; a lineCount of 0 or
        /// less omits the last part, giving TRD-T-F.
        /// </summary>
        internal static string GetFeatureString(Target lt, Type lf, int lineCount)
        {
            string featString = "TRD-";

            featString += General.GetDescription(lt);
            featString += "-";

            featString += General.GetDescription(lf);

            if (lineCount > 0)
            {
                featString += "-" + lineCount.ToString();
            }

            return featString;
        }

        private void PopulateParametersFromString(string featureString)
        {
            // Needs at least three parts with TRD first; otherwise target, type and LineCount keep
            // their defaults of Invalid, Invalid and 0. A fourth part that is not a number in
            // ushort range, such as 70000 or x, sets LineCount to 0, and parts after the fourth
            // are ignored.
            string[] parms = featureString.Split('-');
            if ((parms.Length >= 3) && (parms[0] == "TRD"))
            {
                if (General.GetEnumValueFromDescription(typeof(Target), parms[1]) is Target licenseTarget)
                {
                    LicenseTarget = licenseTarget;
                }
                else
                {
                    LicenseTarget = Target.Invalid;
                }

                if (General.GetEnumValueFromDescription(typeof(Type), parms[2]) is Type licenseType)
                {
                    this.LicenseType = licenseType;
                }
                else
                {
                    LicenseType = Type.Invalid;
                }

                if (parms.Length > 3)
                {
                    if (ushort.TryParse(parms[3], out ushort n))
                    {
                        LineCount = n;
                    }
                    else
                    {
                        LineCount = 0;
                    }

                }

            }
        }

        internal bool IsKnownFeature { get { return LicenseType != Type.Invalid && LicenseTarget != Target.Invalid;  } }

        /// <summary>
        /// Returns FeatureString. As a new virtual member, it is used when the variable is typed
        /// LicensedFeature, while calls through an object-typed reference use object.ToString.
        /// </summary>
        public virtual string ToString()
        {
            return FeatureString;
        }

        internal string FeatureString { get; private set; }
        public ushort LineCount { get; private set; }
        public ushort FeatureCount { get; private set; }
        public bool Active { get; set; }
    }
}
