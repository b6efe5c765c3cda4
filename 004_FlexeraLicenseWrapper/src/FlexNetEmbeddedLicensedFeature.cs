/*
 * Subclass of LicensedFeature that adds a LicenseRef pointer slot. Both constructors pass straight
 * to the base, so parsing and string building stay in LicensedFeature.
 */
using System;

namespace FlexeraLicenseWrapper
{
    class FlexNetEmbeddedLicensedFeature : LicensedFeature
    {
        public IntPtr LicenseRef { get; set; }

        public FlexNetEmbeddedLicensedFeature(Target licenseTarget, Type licenseType, ushort lineCount, ushort count, bool active) : base (licenseTarget, licenseType, lineCount, count, active)
        {
        }

        public FlexNetEmbeddedLicensedFeature(string featureString, ushort featureCount) : base(featureString, featureCount)
        {
        }


    }
}
