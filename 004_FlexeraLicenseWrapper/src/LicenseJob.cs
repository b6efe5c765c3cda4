/*
 * Wraps one FlexNetEmbeddedAPI instance bound to a single adapter address and holds the features
 * scanned for that host ID. Start initializes the API, scans the features and test-checks a known
 * remote-management feature, returning false when initialization or that test fails. After that,
 * CheckoutLicense marks single features active, and ProcessCapabilityResponse rescans and swaps in
 * a new list when the count changes. The list is exposed directly, so LicenseInterface reads and
 * changes the same feature objects this job holds.
 */
using System;
using System.Collections.Generic;
using static FlexeraLicenseWrapper.NativeMethods;

namespace FlexeraLicenseWrapper
{
    /// <summary>
    /// This class represents a floating license chandshaker that is connected to the network interface denoted
    /// by hostID.  We go through a set of network interfaces and find all of the ones that have licenses to 
    /// determine which one should use a capability response to update its feature list, so we want interaction
    /// with pflexera that is not hostid-specific to remain in the LicenseInterface class
    /// </summary>
    class LicenseJob
    {
        /// <summary>
        /// List of LicensedFeatures this object has checked out
        /// </summary>
        private List<LicensedFeature> _features = new List<LicensedFeature>(4);
        /// <summary>
        /// Interface to the FlexEM Development API
        /// </summary>
        FlexNetEmbeddedAPI _jobAPI;
        /// <summary>
        /// HostID is the physical MAC address of the PC where the object
        /// verifies license validity
        /// </summary>
        internal string HostID { get; private set; }
        // The logger object
        private NLog.ILogger Logger;
        /// <summary>
        /// Each job gets its own API instance. No native work happens until Start calls Initialize
        /// with this host ID.
        /// </summary>
        public LicenseJob(NLog.ILogger logger, string hostID)
        {
            Logger = logger;
            HostID = hostID;
            _jobAPI = new FlexNetEmbeddedAPI();
        }

        /// <summary>
        /// Start a job by triggering the protection API to start it's message service
        /// </summary>
        /// <returns>A boolean that indicates whether the API initialized successfully</returns>
        public bool Start()
        {
            // A failed Initialize returns false with no cleanup call. A failed scan is only logged
            // and still returns true, so the job is kept.
            if (_jobAPI.Initialize(HostID))
            {
                OperationResult result = _jobAPI.ScanFeatures(ref _features);
                if (result.Error == OperationResult.ErrorType.Success)
                {
                    Logger.Info(ToString() + ": Scan complete, found " + _features.Count.ToString() + " features");
                    // we test the hostid by checking out a license.  we may have to remove this checker feature later because not all features
                    // may have a remote management license
                    var feature = _features.Find(feat => feat.LicenseType == LicensedFeature.Type.RemoteManagement && feat.IsKnownFeature);
                    // With no known remote-management feature, the host ID is not tested and the
                    // job is accepted. Only a failed test checkout rejects it, after Cleanup shuts
                    // the API down.
                    if (feature != null)
                    {
                        if (!_jobAPI.TestCheckOutLicense(feature))
                        {
                            _jobAPI.Cleanup();
                            return false;
                        }
                    }
                }
                else
                {
                    Logger.Error(ToString() + ": Scan failed. Details=" + result.FeedbackText);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Stops the job by releasing any licenses, and triggering the protection API to close its message service
        /// </summary>
        public void Stop()
        {
            this.ReleaseAllLicenses();
            _jobAPI.Cleanup();
        }

        /// <summary>
        /// Check out a feature
        /// </summary>
        /// <param name="feature">The feature object to checkout</param>
        /// <returns>The result of the checkout operation</returns>
        internal OperationResult CheckoutLicense(LicensedFeature feature)
        {
            // The API is addressed by the feature's string form, the same text LicenseInterface
            // compares when it picks a job.
            OperationResult result = _jobAPI.CheckOutLicense(feature.ToString());

            if (result.Error == OperationResult.ErrorType.Success)
            {
                ((FlexNetEmbeddedLicensedFeature)feature).LicenseRef = result.LicensePointer;
                // On success, the native pointer and the Active flag are stored on the feature
                // object itself. AllowRemoteManagement and GetDeviceLicense read that flag.
                feature.Active = true;
                Logger.Info(ToString() + ": Checked out: " + feature.ToString());
            }
            else
            {
                Logger.Error(ToString() + ": CheckoutLicense failure for " + feature.ToString() + ", Details=" + result.FeedbackText);
            }
            return result;
        }
        /// <summary>
        /// List of licensed features in this job
        /// </summary>
        public List<LicensedFeature> Features
        {
            // Returns the live list, not a copy. After ProcessCapabilityResponse replaces the
            // list, a reference taken earlier still points to the old one.
            get { return _features; }
        }

        /// <summary>
        /// Release all licenses
        /// </summary>
        public void ReleaseAllLicenses()
        {
            // Only this managed list is emptied; no API call is made here.
            this._features.Clear();
        }

        /// <summary>
        /// Generates a capability request file for this hostid/job only to contain those
        /// features that are associated with this hostid
        /// </summary>
        /// <param name="hostName">Text to put in the description field for the request 
        /// (typically the PC serial number)</param>
        /// <param name="activationIDs">String[] of all activation IDs available to the system</param>
        /// <returns>OperationsResult Object</returns>
        public OperationResult GenerateCapabilityRequest(string hostName, string[] activationIDs)
        {
            return _jobAPI.GenerateCapabilityRequest(hostName, activationIDs);
        }
        public OperationResult ProcessCapabilityResponse(Byte[] capabilityResponseData)
        {
            OperationResult result = _jobAPI.ProcessCapabilityResponse(capabilityResponseData);
            // if it worked, refresh our feature list
            if (result.Error == OperationResult.ErrorType.Success)
            {
                List<LicensedFeature> newFeatures = new List<LicensedFeature>(3);
                _jobAPI.ScanFeatures(ref newFeatures);
                // The new list is adopted only when its size differs. Equal counts keep the old
                // feature objects with their LicenseRef and Active values, and newFeatures is
                // discarded.
                if (newFeatures.Count != _features.Count)
                {
                    // we need to release all licenses here because
                    // we are throwing away the LicenseRef pointer
                    this.ReleaseAllLicenses();
                    _features = newFeatures;
                }
            }
            return result;
        }

        /// <summary>
        /// Identifies the job by its host ID
        /// </summary>
        public override string ToString()
        {
            // This text prefixes every log line from the job, so entries can be told apart by host
            // ID.
            return "LicenseJob[" + HostID + "]";
        }
    }
}
