/*
 * Carries the outcome of a licensing call: an error code, accumulated feedback text, optional raw
 * data and, after a checkout, the native licence pointer. A new instance starts as Success, so
 * code that builds a result only has to set Error when something fails. Callers test for success
 * by comparing Error with ErrorType.Success, as LicenseJob and LicenseInterface do after each API
 * call.
 */
using System;

namespace FlexeraLicenseWrapper
{
    /// <summary>
    /// This class is used to aggregate the return value and output text of
    /// certain API methods.  It is also used to store core data for ASC and BLC
    /// file processing performed through the API.
    /// </summary>
    public class OperationResult
    {
        /// <summary>
        /// Constructor to create the result object
        /// </summary>
        public OperationResult()
        {
            // Defaulting to Success lets a method create a result up front and return it unchanged
            // when no check fails. FeedbackText and Data stay null until something sets them, and
            // appending with += on a null FeedbackText still works.
            this.Error = ErrorType.Success;
        }
        /// <summary>
        /// Enumeration of Flexera Error messages
        /// </summary>
        public enum ErrorType : int
        {
            /// <summary>
            /// Zero is the only success value, and each other member is a distinct non-zero code,
            /// so any value other than Success means failure.
            /// </summary>
            Success = 0,
            /// <summary>
            /// These codes are only compared for equality, never ordered or combined, so their
            /// numeric spacing carries no meaning here. InputTypeMismatch,
            /// MachineTypeMismatch and HostIDMismatch are also set directly by LicenseInterface,
            /// not only returned from the API.
            /// </summary>
            BadParameter = unchecked((int)0x70000001),
            BufferSizeInsufficient = unchecked((int)0x70000002),
            DataCorrupted = unchecked((int)0x70000004),
            DataInsufficient = unchecked((int)0x70000006),
            DateInvalid = unchecked((int)0x70000007),
            FeatureExpired = unchecked((int)0x70000009),
            HostIDMismatch = unchecked((int)0x7000000A),
            FeatureNotFound = unchecked((int)0x7000000B),
            FeatureNotStarted = unchecked((int)0x7000000C),
            FeatureVendorNameInvalid = unchecked((int)0x7000000D),
            FeatureVersionNotfound = unchecked((int)0x7000000E),
            HostIDUnsupported = unchecked((int)0x7000000F),
            LicenseNotfound = unchecked((int)0x70000017),
            ResponseIsExpired = unchecked((int)0x7000001A),
            ResponseHostIDMismatch = unchecked((int)0x7000001B),
            ResponseServerError = unchecked((int)0x7000001C),
            ResponseIsStale = unchecked((int)0x7000001D),
            SignatureInvalid = unchecked((int)0x7000001E),
            WindbackDetected = unchecked((int)0x7000002D),
            FeatureInsufficientCount = unchecked((int)0x70000030),
            VersionStringInvalid = unchecked((int)0x70000032),
            InputTypeMismatch = unchecked((int)0x70000039),
            MachineTypeMismatch = unchecked((int)0x7000003F),
            TrustedStorageHostIDMismatch = unchecked((int)0x7000004A),
            UUIDMismatch = unchecked((int)0x7000004B),
            FeatureOverdraftNotSupported = unchecked((int)0x7000005E),
            LicenseModelConflict = unchecked((int)0x70000061),
            MeteredLicenseNotReusable = unchecked((int)0x70000062),
            FeatureMeteredAttributeConflict = unchecked((int)0x70000063),
            MeteredLicenseUndoIntervalExpired = unchecked((int)0x70000064),
            MeteredFeaturesNotEnabled = unchecked((int)0x70000065),
            PreviewResponseNotProcessed = unchecked((int)0x7000006E),
            NextError = unchecked((int)0x7000006F)
        }

        /// <summary>
        /// Indicates the error message that resulted from the API call
        /// </summary>
        public ErrorType Error { get; set; }
        /// <summary>
        /// Contains output from the API such as failure strings, success strings and data items
        /// </summary>
        public string FeedbackText { get; set; }
        /// <summary>
        /// Contains raw data that is the result of processing an ASC or BLC command
        /// </summary>
        public Byte[] Data { get; set; }
        /// <summary>
        /// When a license has been checked out the operation results object will contain a Flexrea license
        /// pointer that can be used to check the license back in
        /// </summary>
        internal IntPtr LicensePointer { get; set; }
    }
}
