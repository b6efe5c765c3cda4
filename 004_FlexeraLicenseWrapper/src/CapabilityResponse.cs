/*
 * Holds the host ID and feature list decoded from a capability response. It exposes the target of
 * the response's first remote-management feature and renders the host and features as multi-line
 * summary text. FlexeraFileReader fills it; an unfilled instance has a null HostID and an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvavex.CAS.Common.Utilities;

namespace FlexeraLicenseWrapper
{
    public class CapabilityResponse
    {
        public string HostID { get; set; }
        public List<LicensedFeature> Features { get; set; } = new List<LicensedFeature>();

        public CapabilityResponse()
        {
        }

        /// <summary>
        /// Takes the LicenseTarget of the first feature whose type is RemoteManagement; with no
        /// such feature, or a null list, it yields Invalid.
        /// </summary>
        public LicensedFeature.Target Target
        {
            get
            {
                LicensedFeature.Target licenseTarget = LicensedFeature.Target.Invalid;
                if (Features != null)
                {
                    List<LicensedFeature> remoteManagementFeatures = Features.Where(feat => feat.LicenseType == LicensedFeature.Type.RemoteManagement).ToList();
                    if (remoteManagementFeatures.FirstOrDefault() is LicensedFeature feature)
                    {
                        return feature.LicenseTarget;
                    }
                }

                return licenseTarget;
            }
        }

        /// <summary>
        /// Example: HostID ABC with one feature X gives lines 'Host ID: ABC', 'Feature Count: 1',
        /// 'Feature List:' and a tab-indented X, each ending in a newline. An empty HostID drops
        /// the first line, and an empty list drops the feature lines.
        /// </summary>
        internal virtual string GenerateSummaryText()
        {
            string text = "";

            if (!String.IsNullOrEmpty(HostID))
            {
                text += "Host ID: " + HostID + Environment.NewLine;
            }

            if (Features != null)
            {
                text += "Feature Count: " + Features.Count.ToString() + Environment.NewLine;
                if (Features.Count > 0)
                {
                    text += "Feature List:" + Environment.NewLine;
                    foreach (var feature in Features)
                    {
                        text += "\t" + feature.FeatureString + Environment.NewLine;
                    }
                }
            }

            return text;
        }
    }
}
