/*
 * Wraps one native licensing session, turning its calls into booleans or OperationResult values
 * that carry native feedback text. Initialize must run first: it starts the library, creates the
 * error object, creates the licensing object over a license-data folder under common application
 * data with the given host ID, and adds trusted storage as a license source. Every later method
 * passes the resulting two handles. Features are listed, test-checked, checked out by feature
 * string and returned by the pointer that checkout hands back. Capability requests are built from
 * validated activation IDs, and responses are applied. Cleanup releases the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FlexeraLicenseWrapper
{
    internal class FlexNetEmbeddedAPI
    {
        /// <summary>
        /// Both handles are set by Initialize and zeroed together by Cleanup.
        /// </summary>
        private IntPtr _licenseHandle = IntPtr.Zero;
        private IntPtr _licenseError = IntPtr.Zero;

        public FlexNetEmbeddedAPI()
        {


        }

        internal bool Initialize(string hostID)
        {
            NativeMethods.FNEWInitialize();

            _licenseError = NativeMethods.FNEWErrorCreate();
            if (_licenseError == IntPtr.Zero)
            {
                PrintErrorText("FNEWErrorCreate");
                return false;
            }

            string LicensePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Example Vendor\\C-Soft\\LicenseData";
            _licenseHandle = NativeMethods.FNEWLicensingCreate(_licenseError, LicensePath.ToCharArray(), hostID.ToCharArray());
            if (_licenseHandle == IntPtr.Zero)
            {
                PrintErrorText("FNEWLicensingCreate");
                return false;
            }

            // The licensing object already exists at this point, so Cleanup releases it before
            // false is returned.
            if (!NativeMethods.FNEWAddTrustedStorageLicenseSource(_licenseHandle, _licenseError))
            {
                PrintErrorText("FNEWAddTrustedStorageLicenseSource");
                Cleanup();
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null or empty name skips the native call and counts as success, so
        /// GenerateCapabilityRequest goes on without setting a host name.
        /// </summary>
        internal bool SetHostName(string hostName)
        {
            bool result = true;
            if (!String.IsNullOrEmpty(hostName))
            {
                result = NativeMethods.FNEWSetHostName(_licenseHandle, _licenseError, hostName.ToCharArray());
                if (!result)
                {
                    PrintErrorText("FNEWSetHostName");
                }
            }

            return result;
        }

        /// <summary>
        /// Cleanup any references and disposable resources.
        /// </summary>
        internal void Cleanup()
        {
            // The guard is on the licensing handle, so a second call, or a call after Initialize
            // failed before creating it, does nothing.
            if (_licenseHandle != IntPtr.Zero)
            {
                NativeMethods.FNEWCleanup(_licenseHandle, _licenseError);
                _licenseHandle = IntPtr.Zero;
                _licenseError = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Adds to the caller's list without clearing it, so two calls with the same list duplicate
        /// entries. Only FeedbackText is set on the result here, read right after the list call and
        /// before the per-feature lookups.
        /// </summary>
        internal OperationResult ScanFeatures(ref List<LicensedFeature> resultList)
        {
            OperationResult operationResult = new OperationResult();
            int numFeatures = NativeMethods.FNEWGenerateAllSourcesFeatureList(_licenseHandle, _licenseError);
            operationResult.FeedbackText = GetOperationFeedback();
            // A count of -1 signals failure and adds nothing. Otherwise indexes 0 to numFeatures-1
            // are read, and failed lookups are skipped.
            if (numFeatures == -1)
            {
                PrintErrorText("FNEWGenerateAllSourcesFeatureList");

            }
            else
            {

                for (int i = 0; i < numFeatures; i++)
                {
                    NativeMethods.CFeature cfeature = new NativeMethods.CFeature();
                    if (NativeMethods.FNEWGetFeature(i, ref cfeature))
                    {
                        LicensedFeature feature = new FlexNetEmbeddedLicensedFeature(cfeature.m_featureName, (ushort)cfeature.m_count);
                        resultList.Add(feature);
                    }
                    else
                    {
                        PrintErrorText("FNEWGetFeature");
                    }
                }
            }
            return operationResult;
        }

        internal bool TestCheckOutLicense(LicensedFeature feature)
        {
            // Passes the feature's ToString result, which in LicensedFeature is its FeatureString;
            // only Success returns true.
            var results = NativeMethods.FNEWTestCheckoutFeature(_licenseHandle, _licenseError, feature.ToString().ToCharArray());
            if (results != OperationResult.ErrorType.Success)
            {
                PrintErrorText("FNEWTestCheckoutFeature");
            }

            return results == OperationResult.ErrorType.Success;
        }
        /// <summary>
        /// On Success, LicensePointer holds the native reference that ReturnLicense takes; on any
        /// other error it is left unset.
        /// </summary>
        internal OperationResult CheckOutLicense(string featureString)
        {
            OperationResult operationResult = new OperationResult();
            IntPtr licenseRef = new IntPtr();
            operationResult.Error = NativeMethods.FNEWCheckoutFeature(_licenseHandle, _licenseError, featureString.ToCharArray(), ref licenseRef);
            operationResult.FeedbackText = GetOperationFeedback();
            if (operationResult.Error == OperationResult.ErrorType.Success)
            {
                operationResult.LicensePointer = licenseRef;

            }
            else
            {
                PrintErrorText("FNEWCheckoutFeature");
            }

            return operationResult;
        }

        /// <summary>
        /// Takes the reference that CheckOutLicense stored in LicensePointer and reports the native
        /// error code as returned.
        /// </summary>
        internal OperationResult ReturnLicense(IntPtr licenseRef)
        {
            OperationResult operatorResult = new OperationResult();
            operatorResult.Error = NativeMethods.FNEWReturnFeature(_licenseHandle, _licenseError, licenseRef);
            operatorResult.FeedbackText = GetOperationFeedback();
            if (operatorResult.Error != OperationResult.ErrorType.Success)
            {
                PrintErrorText("FNEWReturnFeature");
            }

            return operatorResult;
        }

        internal OperationResult GenerateCapabilityRequest(string hostName, string[] activationIDs)
        {
            OperationResult results = new OperationResult();

            // A host-name failure returns before any validation, with only the native feedback
            // added.
            if (!SetHostName(hostName))
            {
                results.FeedbackText += GetOperationFeedback();
                return results;
            }


            // Each ID must split on dashes into exactly seven parts, each made only of hex digits,
            // with 41 characters in all; for example, seven hex groups and six dashes totalling
            // 41. The first bad ID replaces FeedbackText and stops before any native call. An
            // empty array passes and sends a count of zero.
            foreach (string activationID in activationIDs)
            {
                string[] septets = activationID.Split('-');
                bool onlyMatchHex = septets.All(septet => System.Text.RegularExpressions.Regex.IsMatch(septet, @"\A\b[0-9a-fA-F]+\b\Z"));
                if (activationID.Length != 41 || septets.Length != 7 || !onlyMatchHex)
                {
                    results.Error = OperationResult.ErrorType.BadParameter;
                    results.FeedbackText = $"Invalid ActivationID '{activationID}'";
                    return results;
                }
            }


            byte[] output = new byte[5000]; // That's a pretty arbitrary number but logically should be plenty.
            // The native call sets olen to the number of bytes it wrote into output.
            uint olen = 0;

            char[][] activationPieces = new char[activationIDs.Length][];
            for (int i = 0; i < activationIDs.Length; i++)
            {
                activationPieces[i] = activationIDs[i].ToCharArray();
            }

            results.Error = NativeMethods.FNEWGenerateCapabilityRequest(_licenseHandle, _licenseError, activationPieces, (uint)activationIDs.Length, output, ref olen);

            results.FeedbackText = GetOperationFeedback();
            if (results.Error == OperationResult.ErrorType.Success)
            {

                // Only the first olen bytes are copied, so Data matches the request size; a zero
                // length leaves Data unset and appends a warning.
                if (olen > 0)
                {
                    results.Data = new byte[olen];
                    Array.Copy(output, results.Data, olen);
                }
                else
                {
                    results.FeedbackText += "Warning: Capability Response size is 0";
                }
            }
            else
            {
                PrintErrorText("FNEWGenerateCapabilityRequest");
            }

            return results;
        }

        /// <summary>
        /// Processes CapabilityResponse
        /// </summary>
        internal OperationResult ProcessCapabilityResponse(byte[] crData)
        {
            OperationResult results = new OperationResult();

            bool processedPreviewResponse = false;
            results.Error = NativeMethods.FNEWProcessCapabilityResponse(_licenseHandle, _licenseError, crData, (uint)crData.Length, ref processedPreviewResponse);

            results.FeedbackText = GetOperationFeedback();

            // Only the stale and preview-not-processed codes add explanatory text; any other code
            // keeps just the native feedback.
            switch (results.Error)
            {
                case OperationResult.ErrorType.ResponseIsStale:
                {
                    results.FeedbackText += "Response is stale\r\n";
                    break;
                }
                case OperationResult.ErrorType.PreviewResponseNotProcessed:
                {
                    results.FeedbackText += "Preview Response not processed\r\n";
                    break;
                }
                case OperationResult.ErrorType.Success:
                {
                    break;
                }
            }

            return results;
        }

        /// <summary>
        /// Reads each feedback line the library reports into a 256-character buffer, trims trailing
        /// NULs and makes sure each line ends with Environment.NewLine. For example, lines A and B
        /// give A, newline, B, newline, and no lines give an empty string.
        /// </summary>
        private string GetOperationFeedback()
        {
            int feedbackCount = NativeMethods.FNEWGetFeedbackLinesCount();
            string feedback = "";
            for (int iFeedBackCount = 0; iFeedBackCount < feedbackCount; iFeedBackCount++)
            {
                char[] fbuf = new char[256];
                NativeMethods.FNEWGetFeedbackText(iFeedBackCount, fbuf);
                feedback += (new string(fbuf)).TrimEnd('\0');
                if (!feedback.EndsWith(Environment.NewLine))
                {
                    feedback += Environment.NewLine;
                }
            }

            return feedback;
        }

        /// <summary>
        /// Writes the failing call's name and the current native feedback to the console.
        /// </summary>
        private void PrintErrorText(string message)
        {
            Console.WriteLine($"{message}: Error={GetOperationFeedback()}");
        }
    }
}
