/*
 * Coordinates one LicenseJob per network adapter address and presents their features as one
 * combined set. Start builds the jobs from the enabled adapters, tries the disabled adapters only
 * when no enabled one yields a job, and then checks out the remote-management feature that matches
 * the hardware type it was given. Every query (Features, AllowRemoteManagement, GetDeviceLicense,
 * LicensedProductName, AllowLicenseOperations) is recomputed from the jobs' current feature lists.
 * Start must therefore run before any of them, or _jobs is still null. Capability requests and
 * responses go to one chosen job, and a response that changes that job's feature count triggers a
 * new remote-management checkout and the LicensesChanged event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Utilities;
using static FlexeraLicenseWrapper.LicensedFeature;

namespace FlexeraLicenseWrapper
{
    /// <summary>
    /// Class used to interface with the FlexNet Embedded library
    /// </summary>
    public class LicenseInterface
    {
        // The logger object
        private NLog.ILogger Logger;
        //The list of floating license handshakers that exist on various network interfaces on the PC
        private List<LicenseJob> _jobs;

        // The hardware we're running on
        Cyvavex.CAS.Common.Utilities.Definitions.HardwareDeviceType _hardwareDeviceType;
        /// <summary>
        /// Event that triggers when licenses change.  
        /// </summary>
        public event EventHandler<RestartMessageEventArgs> LicensesChanged;

        /// <summary>
        /// Constructor stores the logger
        /// </summary>
        public LicenseInterface(NLog.ILogger logger)
        {
            // Only the logger is stored here; _jobs stays null and the hardware type unset until
            // Start runs.
            this.Logger = logger;
        }
        /// <summary>
        /// Start and initialize all licensing jobs
        /// </summary>
        public void Start(Cyvavex.CAS.Common.Utilities.Definitions.HardwareDeviceType hardwareDevice)
        {
            // The hardware type is kept because both the remote-management checkout and the
            // capability-response check choose their accepted targets from it.
            _hardwareDeviceType = hardwareDevice;
            // Get the MAC addresses of the enabled adapters, these are used as the host ID
            // for licensing jobs
            List<string> macAddresses = Cyvavex.CAS.Common.Utilities.Network.GetRealMACListForEnabledAdapters();
            //we want to iterate through all mac addresses to find one that will match
            //a license's hostid (or none of them match)
            _jobs = new List<LicenseJob>(macAddresses.Count);
            // A job is dropped when its API fails to initialize or when the test checkout of its
            // known remote-management feature fails. A job with no such feature, or whose scan
            // failed, is still kept.
            foreach (string mac in macAddresses)
            {
                // create the job instance
                LicenseJob job = new LicenseJob(Logger, mac);

                // start up the job; start() will test checks out a license to ensure there's a hostid match
                if (job.Start())
                    _jobs.Add(job);

            }
            //if we didn't find any jobs, we need to look at all the disabled network adapters so we can generate a new license
            if (_jobs.Count == 0)
            {
                // Reached only when no enabled adapter yielded a job. The address list is
                // replaced, so jobs from enabled and disabled adapters are never mixed.
                macAddresses = Cyvavex.CAS.Common.Utilities.Network.GetRealMACListForDisabledAdapters();
                foreach (string mac in macAddresses)
                {
                    // create the job instance
                    LicenseJob job = new LicenseJob(Logger, mac);

                    // start up the job; start() will test checks out a license to ensure there's a hostid match
                    if (job.Start())
                        _jobs.Add(job);

                }
            }
            // Runs after all jobs exist, so the search can see every job's features. With _jobs
            // empty it checks out nothing and reports nothing.
            CheckoutRemoteManagementLicense();
        }
        /// <summary>
        /// Stop all job processing and close the API
        /// </summary>
        public void Stop()
        {
            ReleaseAllLicenses();
        }
        /// <summary>
        /// Checks out at most one remote-management feature and stops at the first successful
        /// checkout. Hardware types other than TLC3008 and TRD3018P check out nothing, and no
        /// outcome is returned to the caller.
        /// </summary>
        private void CheckoutRemoteManagementLicense()
        {
            Logger.Info("Finding RM license to match hardware " + Cyvavex.CAS.Common.Utilities.General.GetDescription(_hardwareDeviceType) + "...");
            switch (this._hardwareDeviceType)
            {
                // TLC3008 hardware prefers IP3008 in any job and falls back to IP3002 only after
                // every job has been tried for IP3008. For example, if job A holds IP3002 and job
                // B holds IP3008, B's IP3008 feature is checked out even though A comes first.
                case Cyvavex.CAS.Common.Utilities.Definitions.HardwareDeviceType.TLC3008:
                    foreach (LicenseJob job in _jobs)
                    {
                        // FindAll followed by Find yields the first remote-management feature for
                        // this target in this job's list, or null when the job has none.
                        LicensedFeature feature = job.Features.FindAll(feature2 => feature2.LicenseType == LicensedFeature.Type.RemoteManagement).Find(rmFeature => rmFeature.LicenseTarget == LicensedFeature.Target.IP3008);
                        if (feature != null && job.CheckoutLicense(feature).Error == OperationResult.ErrorType.Success)
                            return;
                    }
                    foreach (LicenseJob job in _jobs)
                    {
                        LicensedFeature feature = job.Features.FindAll(feature2 => feature2.LicenseType == LicensedFeature.Type.RemoteManagement).Find(rmFeature => rmFeature.LicenseTarget == LicensedFeature.Target.IP3002);
                        if (feature != null && job.CheckoutLicense(feature).Error == OperationResult.ErrorType.Success)
                            return;
                    }

                    // Arriving here means no matching feature was found, or every checkout failed.
                    // Only the failed checkouts are logged, inside LicenseJob.CheckoutLicense.
                    break;
                // TRD3018P hardware accepts only IP3018 remote management, with no fallback
                // target.
                case Cyvavex.CAS.Common.Utilities.Definitions.HardwareDeviceType.TRD3018P:
                    foreach (LicenseJob job in _jobs)
                    {
                        LicensedFeature feature = job.Features.FindAll(feature2 => feature2.LicenseType == LicensedFeature.Type.RemoteManagement).Find(rmFeature => rmFeature.LicenseTarget == LicensedFeature.Target.IP3018);
                        if (feature != null && job.CheckoutLicense(feature).Error == OperationResult.ErrorType.Success)
                            return;
                    }
                    break;
            }

        }

        /// <summary>
        /// Calls on the active job to checkout a license
        /// </summary>
        /// <param name="featureTarget">Which unit a feature applies to</param>
        /// <param name="featureType">Feature type</param>
        /// <param name="lineCount">Line count if origin server feature</param>
        /// <returns>True if feature checkout succeeds, otherwise false</returns>
        public bool CheckoutLicense(Target featureTarget, LicensedFeature.Type featureType, UInt16 lineCount = 0)
        {
            // A feature matches only when target, type and line count are all equal. The default
            // line count of zero therefore selects only features whose LineCount is zero. Find
            // takes the first match across all jobs' lists in job order.
            bool result = false;

            // find the feature, either an origination master or a server role (which consume origin master licenses)
            var targetFeature = this.Features.Find(feature => feature.LicenseTarget == featureTarget && feature.LicenseType == featureType && feature.LineCount == lineCount);
            if (targetFeature != null)
            {
                // The private overload then picks the job to check out from by comparing feature
                // text, not by which job's list the match came from.
                result = CheckoutLicense(targetFeature);
            }
            else
            {
                Logger.Error("Unable to find feature " + LicensedFeature.GetFeatureString(featureTarget, featureType, lineCount));
            }
            return result;
        }

        /// <summary>
        /// Have a top-level checkout call in this interface class
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        private bool CheckoutLicense(LicensedFeature feature)
        {
            // look thru jobs to find one that contains the feature..however if we have a feature already checked 
            //out it will not be in the job.

            //find the job that has the feature to check out, we can't just checkout anything because multiple hostids might
            //have the same core licenses and we actually need to check them out from specific host ids
            foreach (LicenseJob job in this._jobs)
            {
                // Features are compared by their ToString text rather than by reference. An
                // identical feature held by several host IDs therefore matches each of those jobs,
                // and the first job whose checkout succeeds wins.
                if (job.Features.Exists(jobFeature => jobFeature.ToString() == feature.ToString()))
                {
                    // A failed checkout on one job does not end the loop; the next job that lists
                    // the same feature text is tried.
                    OperationResult result = job.CheckoutLicense(feature);
                    if (result.Error == OperationResult.ErrorType.Success)
                    {
                        ((FlexNetEmbeddedLicensedFeature)feature).LicenseRef = result.LicensePointer;
                        feature.Active = true;
                        return true;
                    }
                }
            }

            // Reached when no job lists the feature text, or when every matching job's checkout
            // failed.
            Logger.Error("CheckoutLicense failure for " + feature.ToString());
            return false;
        }
        /// <summary>
        /// Check if the PC has licenses to do Remote Management pass-thru
        /// </summary>
        /// <returns>Boolean: true if remote management licenses exist, false otherwise.</returns>
        public bool AllowRemoteManagement()
        {

            // find a feature of type remote management and look for the core target device types
            if (Features.Exists(feature => feature.Active && feature.LicenseType == LicensedFeature.Type.RemoteManagement && (feature.LicenseTarget == Target.IP3002 || feature.LicenseTarget == Target.IP3008 || feature.LicenseTarget == Target.IP3018)))
            {
                // One active remote-management feature for IP3002, IP3008 or IP3018 is enough.
                // Features whose Active flag is false do not count, whatever their target.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get the current device capability based on remote management licenses
        /// </summary>
        /// <returns></returns>
        public Cyvavex.CAS.Common.Utilities.Definitions.DeviceType GetDeviceLicense()
        {
            // Only active remote-management features are considered, and the checks below run from
            // IP3018 down to IP3002, so the first target found in that order decides. For example,
            // active IP3002 and IP3008 features together give TLC3008, and none of the three gives
            // NONE.
            List<LicensedFeature> features = Features.FindAll(feature2 => feature2.Active && feature2.LicenseType == LicensedFeature.Type.RemoteManagement);
            // find the remote management feature
            Cyvavex.CAS.Common.Utilities.Definitions.DeviceType result = Cyvavex.CAS.Common.Utilities.Definitions.DeviceType.NONE;
            if (features.Exists(f => f.LicenseTarget == Target.IP3018))
            {
                result = Cyvavex.CAS.Common.Utilities.Definitions.DeviceType.TRD3018P;
            }
            else if (features.Exists(f => f.LicenseTarget == Target.IP3008))
            {
                result = Cyvavex.CAS.Common.Utilities.Definitions.DeviceType.TLC3008;
            }
            else if (features.Exists(f => f.LicenseTarget == Target.IP3002))
            {
                result = Cyvavex.CAS.Common.Utilities.Definitions.DeviceType.TVP3002;
            }
            return result;
        }
        /// <summary>
        /// Indicates if the interface has a specific license available for checkout.
        /// </summary>
        /// <param name="lt"></param>
        /// <param name="lf"></param>
        /// <returns></returns>
        public bool HasLicenseForFeature(Target lt, LicensedFeature.Type lf)
        {
            // Unlike CheckoutLicense, this ignores line count, so any active feature with the
            // given target and type satisfies it.
            return Features.Exists(feature => feature.LicenseTarget == lt && feature.LicenseType == lf && feature.Active);
        }
        /// <summary>
        /// Release all licenses
        /// </summary>
        public void ReleaseAllLicenses()
        {
            // Each job only empties its own feature list, and then all jobs are dropped. Features
            // and every query built on it report nothing until Start runs again.
            foreach (LicenseJob job in _jobs)
            {
                job.ReleaseAllLicenses();
            }
            _jobs.Clear();
        }

        /// <summary>
        /// Figure out which job will try to activate the license file.  This will be the job that 
        /// has features, regardless of the host id, or a job that matches the most likely host id
        /// </summary>
        /// <returns></returns>
        private LicenseJob DetermineActivationJob()
        {
            // look for a job that already has fetaures.  this can happen if there is no license request file
            LicenseJob result = _jobs.Find(job => job.Features.Count > 0);
            // The first job holding any features wins outright, so the adapter heuristic below
            // matters only when every job's list is empty.
            if (result != null)
                return result;
            //otherwise we need to pick the most likely job
            string mostLikelyHostID = DetermineMostLikelyPrimaryMACAddress();
            if (!string.IsNullOrEmpty(mostLikelyHostID))
            {
                // The heuristic's address is compared with HostID by exact string equality, so it
                // matches only when both use the same text form.
                result = _jobs.Find(job => job.HostID == mostLikelyHostID);
                if (result != null)
                    return result;
            }
            // With no match, the first job is used. Null comes back only when there are no jobs at
            // all.
            if (_jobs.Count > 0)
                return _jobs[0];

            return null;
        }

        /// <summary>
        /// Picks an adapter address in four passes, in order of preference: Ethernet or gigabit
        /// Ethernet that is up, wireless that is up, then the same two groups regardless of status.
        /// Within a pass, the first adapter in the system's enumeration order wins. An empty string
        /// means no adapter of either kind exists, and the caller then skips the host ID
        /// comparison.
        /// </summary>
        private string DetermineMostLikelyPrimaryMACAddress()
        {
            ObservableCollection<NetworkInterface> nics = new ObservableCollection<NetworkInterface>(NetworkInterface.GetAllNetworkInterfaces());

            NetworkInterface result = null;

            // first prefer a wired ethernet connection that is up
            if ((result = nics.FirstOrDefault(na => na.OperationalStatus == OperationalStatus.Up && (na.NetworkInterfaceType == NetworkInterfaceType.Ethernet || na.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet))) != null)
                return result.GetPhysicalAddress().ToString();

            // next a wifi connection that is up
            if ((result = nics.FirstOrDefault(na => na.OperationalStatus == OperationalStatus.Up && na.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)) != null)
                return result.GetPhysicalAddress().ToString();

            // next a wired connection that is down
            if ((result = nics.FirstOrDefault(na => na.NetworkInterfaceType == NetworkInterfaceType.Ethernet || na.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet)) != null)
                return result.GetPhysicalAddress().ToString();

            // next a wifi connection that is down

            if ((result = nics.FirstOrDefault(na => na.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)) != null)
                return result.GetPhysicalAddress().ToString();

            // give up
            return "";
        }

        /// <summary>
        /// A list of features from all jobs
        /// </summary>
        public List<LicensedFeature> Features
        {
            // A new list is built on each read, in _jobs order, so adding or removing items in the
            // result changes no job. The feature objects are the jobs' own, though, so setting
            // Active or LicenseRef on one changes that job's feature too.
            get
            {
                List<LicensedFeature> result = new List<LicensedFeature>();
                foreach (LicenseJob job in _jobs)
                {
                    result.AddRange(job.Features);
                }
                return result;
            }
        }



        /// <summary>
        /// Creates the capability request XML and returns the data to the app in the operation
        /// results object
        /// </summary>
        /// <param name="hostName">The text description field for the capability request</param>
        /// <param name="activationIDs">The list of Activation IDs to include in the request</param>
        /// <returns>A byte array containing the capability request data</returns>
        public OperationResult GenerateCapabilityRequest(string hostName, string[] activationIDs)
        {
            // Only one job builds the request. With no jobs, a HostIDMismatch result is returned
            // and nothing is generated.
            LicenseJob job = DetermineActivationJob();
            if (job != null)
            {
                // Only the exact text "N/A" is replaced; any other name, including an empty one,
                // passes through unchanged.
                if (hostName == "N/A")
                    hostName = "Unknown Serial";
                return job.GenerateCapabilityRequest(hostName, activationIDs);
            }
            else
            {
                return new OperationResult() { Error = OperationResult.ErrorType.HostIDMismatch, FeedbackText = "No matching host ID" };
            }
        }

        /// <summary>
        /// Calls the Flexera commands to process the capability file
        /// </summary>
        /// <returns></returns>
        public OperationResult ProcessCapabilityResponse(Byte[] fileData)
        {
            // first find out what we have been given, and validate it
            FlexeraFileContents response = FlexeraFileReader.GetContents(fileData);
            // The message type is checked first, so any file that is not a capability response is
            // rejected with InputTypeMismatch before any job is touched.
            if (response.Type != NativeMethods.MessageType.CapabilityResponse)
            {
                return new OperationResult() { Error = OperationResult.ErrorType.InputTypeMismatch, FeedbackText = "File is not a capability response. FileType=" + response.Type.ToString() };
            }
            CapabilityResponse capResponse = response.Contents as CapabilityResponse;
            OperationResult result = new OperationResult();
            // check core type of the device, with vs capres
            switch (_hardwareDeviceType)
            {
                // TLC3008 hardware accepts responses for IP3002 or IP3008, the same two targets
                // CheckoutRemoteManagementLicense tries for it.
                case Cyvavex.CAS.Common.Utilities.Definitions.HardwareDeviceType.TLC3008:
                    if (capResponse.Target != Target.IP3002 && capResponse.Target != Target.IP3008)
                    {
                        result.Error = OperationResult.ErrorType.MachineTypeMismatch;
                        result.FeedbackText += "Incorrect hardware for license.\r\nHardware = 'BF07', but Capability Response is for " + capResponse.Target.ToString();
                        return result;
                    }
                    break;
                // TRD3018P hardware accepts only IP3018 responses.
                case Cyvavex.CAS.Common.Utilities.Definitions.HardwareDeviceType.TRD3018P:
                    if (capResponse.Target != Target.IP3018)
                    {
                        result.Error = OperationResult.ErrorType.MachineTypeMismatch;
                        result.FeedbackText += "Incorrect hardware for license.\r\nHardware = 'BF22', but Capability Response is for " + capResponse.Target.ToString();
                        return result;
                    }
                    break;
                // Every other hardware type rejects all capability responses, so activation
                // proceeds only on the two device types above.
                default:
                    result.Error = OperationResult.ErrorType.MachineTypeMismatch;
                    result.FeedbackText += "Incorrect hardware for license.\r\nHardware = 'Desktop', which does not support FNE licensing";
                    return result;
            }

            //determine the first job that the licenses might match and use that job for processing the capability response
            //first we check for a job that has already processed a response (or  a request file) and use the hostid that is in the capability 
            //response
            LicenseJob job = _jobs.FirstOrDefault(j => !string.IsNullOrEmpty(j.HostID) && j.HostID == capResponse.HostID);
            // A job whose non-empty HostID equals the response's host ID is preferred. Otherwise
            // the choice falls back to DetermineActivationJob's rules: a job with features, then
            // the likely primary adapter, then the first job.
            if (job == null)
            {
                job = DetermineActivationJob();
            }
            if (job != null)
            {
                // The count is taken before processing because the job adopts a new feature list
                // only when the rescanned count differs. A change in count is the only signal used
                // here to decide whether to re-check out and raise the event.
                int originalCount = job.Features.Count;
                result = job.ProcessCapabilityResponse(fileData);
                // we need to tell our parent that we need to restart because our license count has changed.
                if (result.Error == OperationResult.ErrorType.Success && job.Features.Count != originalCount)
                {
                    // FeedbackText starts null, and += on a null string yields just the appended
                    // text. Example: 2 features before and 5 after gives "3 features added"; 4
                    // before and 1 after gives "3 features removed".
                    result.FeedbackText += System.Math.Abs(job.Features.Count - originalCount).ToString() + " features " + (job.Features.Count > originalCount ? "added" : "removed");
                    // have to get the RM license after restart
                    CheckoutRemoteManagementLicense();
                    // The remote-management checkout runs before the event fires, so handlers see
                    // the new list with its checkout already attempted.
                    LicensesChanged?.Invoke(this, new RestartMessageEventArgs());
                }
                // The summary is appended after both success and failure, as long as a job was
                // found.
                result.FeedbackText += "Capability Response Contents: " + Environment.NewLine + capResponse.GenerateSummaryText();

                return result;
            }
            else
            {
                return new OperationResult() { Error = OperationResult.ErrorType.HostIDMismatch, FeedbackText = "No matching host ID" };
            }

        }




        /// <summary>
        /// Get the name of the product based on the available licensed features
        /// </summary>
        public string LicensedProductName
        {
            get
            {
                // The name comes from GetDeviceLicense, so it depends only on active
                // remote-management features. With none active, or with only IP3002 absent from
                // the two branches, it stays as built or empty.
                string result = "";
                // TRD-***
                Cyvavex.CAS.Common.Utilities.Definitions.DeviceType deviceType = GetDeviceLicense();
                if (deviceType == Cyvavex.CAS.Common.Utilities.Definitions.DeviceType.TVP3002)
                {
                    result = "TRD-IP3002-STANDARD";
                }
                // or TRD-3008-***
                else if (deviceType == Cyvavex.CAS.Common.Utilities.Definitions.DeviceType.TLC3008 ||
                        deviceType == Cyvavex.CAS.Common.Utilities.Definitions.DeviceType.TRD3018P)
                {
                    // The device type's description has its hyphens removed and is wrapped between
                    // "TRD-" and a trailing hyphen. The edition checks below look at every
                    // feature, active or not, and P25DFSI wins over DAIS when both exist.
                    result = "TRD-" + (Cyvavex.CAS.Common.Utilities.General.GetDescription(deviceType)).Replace("-", "") + "-";

                    // P25DFSI for public safety, otherwise DAIS for Enterprise, or default to STANDARD
                    if (this.Features.FindAll(feature => feature.LicenseType == LicensedFeature.Type.P25DFSI).Count > 0)
                    {
                        result += "PUBLICSAFETY";
                    }
                    else if (this.Features.FindAll(feature => feature.LicenseType == LicensedFeature.Type.DAIS).Count > 0)
                    {
                        result += "ENTERPRISE";
                    }
                    else
                    {
                        result += "STANDARD";
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Indicates whether license operations can be performed on th device
        /// </summary>
        public bool AllowLicenseOperations
        {
            get
            {
                // Only the active remote-management device license and the hardware type decide
                // the result; other features play no part.
                bool result = false;
                Cyvavex.CAS.Common.Utilities.Definitions.DeviceType deviceType = GetDeviceLicense();
                switch (deviceType)
                {
                    // For example, no active remote-management licence on TRD3018P hardware gives
                    // true, while the same state on any other hardware gives false.
                    case Cyvavex.CAS.Common.Utilities.Definitions.DeviceType.NONE:
                    case Cyvavex.CAS.Common.Utilities.Definitions.DeviceType.IVP3016:
                        // only certain platforms allow license operations for hard license types
                        //(we allow these types so we can show the licensing address and the license was just revoked, and the device licenses weren't extracted yet)
                        if (_hardwareDeviceType == Cyvavex.CAS.Common.Utilities.Definitions.HardwareDeviceType.TLC3008 || _hardwareDeviceType == Cyvavex.CAS.Common.Utilities.Definitions.HardwareDeviceType.TRD3018P)
                            result = true;
                        break;
                    case Cyvavex.CAS.Common.Utilities.Definitions.DeviceType.TRD3018P:
                    case Cyvavex.CAS.Common.Utilities.Definitions.DeviceType.TLC3008:
                        // allow license operations for floating licenses on all platforms
                        result = true;
                        break;
                    // TVP3002 and any device type not listed above leave the result false.
                    case Cyvavex.CAS.Common.Utilities.Definitions.DeviceType.TVP3002:
                    default:
                        break;
                }

                return result;
            }
        }
    }
}
