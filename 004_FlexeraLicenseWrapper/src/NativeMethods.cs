/*
 * Declares the managed entry points into a native wrapper library for a licensing engine, along
 * with the enums and fixed-layout structs those calls exchange. Most calls take two opaque
 * pointers, a license handle and an error object, which managed code only passes along and never
 * reads. Text goes out as char arrays and binary messages as byte arrays with separate sizes.
 * Results come back through return values, ref parameters and caller-supplied buffers.
 */
using System.Runtime.InteropServices;

namespace FlexeraLicenseWrapper
{
    /// <summary>
    /// Every import uses Cdecl, so the caller pops the arguments. The convention must match the
    /// native exports, or the stack is unbalanced in 32-bit processes.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Backed by short, so the ref parameter of FNEWGetDefaultHostId passes a 16-bit value.
        /// Members cross the boundary as raw integers, so their numbers must stay in step with the
        /// native side.
        /// </summary>
        internal enum FlcHostIdType : short
        {
            FLC_HOSTID_TYPE_UNKNOWN = 0,
            FLC_HOSTID_TYPE_UNSUPPORTED = 1,
            FLC_HOSTID_TYPE_LONGHOSTID = 2,
            FLC_HOSTID_TYPE_ETHERNET = 3,
            FLC_HOSTID_TYPE_ANY = 4,
            FLC_HOSTID_TYPE_USER = 5,
            FLC_HOSTID_TYPE_DISPLAY = 6,
            FLC_HOSTID_TYPE_HOSTNAME = 7,
            FLC_HOSTID_TYPE_STRING = 8,
            FLC_HOSTID_TYPE_FLEXID7 = 9,
            FLC_HOSTID_TYPE_VSN = 10,
            FLC_HOSTID_TYPE_INTERNET = 11,
            FLC_HOSTID_TYPE_INTERNET6 = 12,
            FLC_HOSTID_TYPE_FLEXID8 = 13,
            FLC_HOSTID_TYPE_FLEXID9 = 14,
            FLC_HOSTID_TYPE_HOSTDOMAIN = 15,
            FLC_HOSTID_TYPE_FLEXID6 = 16,
            FLC_HOSTID_TYPE_COMPOSITE = 17,
            FLC_HOSTID_TYPE_VENDOR = 18,
            FLC_HOSTID_TYPE_FLEXID10 = 19,
            FLC_HOSTID_TYPE_VM_UUID = 20,
            FLC_HOSTID_TYPE_AMAZON_EIP = 21,
            FLC_HOSTID_TYPE_AMAZON_AMI = 22,
            FLC_HOSTID_TYPE_TOLERANT = 23,
            FLC_HOSTID_TYPE_AMAZON_IID = 24,
            FLC_HOSTID_TYPE_EXTENDED = 25,
            FLC_HOSTID_TYPE_PUBLISHER_DEFINED = 26,
            FLC_HOSTID_TYPE_CONTAINER_ID = 27,
            FLC_HOSTID_NEXT = 28,
        }

        /// <summary>
        /// Values are sparse (3 jumps to 14, and 19 jumps to 22) and cross to native code as raw
        /// ints through FNEWGetMessageType, so every member must keep its exact number. Unknown is
        /// -1, below all the others.
        /// </summary>
        public enum MessageType
        {
            Unknown = -1,           //unknown message type
            Error = 0,              //error
            BufferLicense = 1,      //buffer license
            CapabilityRequest = 2,  //capability request
            CapabilityResponse = 3, //capability response
            Trial = 14,             //Trial
            ServedCapabilityResponse = 15, //Served Capability Response message
            Information = 16,       //information
            SyncRequest = 17,       //sync request message
            SyncMessage = 18,       //sync message
            SyncAcknowledgement = 19,   //sync acknowledgement
            BufferCapabilityResponse = 22, //Buffer Capability Response
            ExternalLicense = 4,
            FeatureError = 5,
            FeatureRequest = 6,
            Identity = 7,
            KeyData = 8,
            LibrarySettings = 9,
            LicenseBundle = 10,
            Ping = 11,
            Pong = 12,
            ServerList = 13,
            ServerListRequest = 20,
        }

        /// <summary>
        /// No StructLayout is given, so the struct is sequential and its ByValTStr field marshals
        /// with the default Ansi character set. That makes an inline 256-byte buffer holding at
        /// most 255 characters plus a terminator, and longer text is truncated.
        /// </summary>
        internal struct CErrorResult
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string m_errorString;
        }

        /// <summary>
        /// Same fixed 256-character Ansi name buffer as CErrorResult, followed directly by a 32-bit
        /// unsigned count. It is passed by ref to FNEWGetFeature, so its fields are copied in and
        /// back out.
        /// </summary>
        internal struct CFeature
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string m_featureName;
            public uint m_count;
        }

        [DllImport("FNEWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void FNEWInitialize();

        [DllImport("FNEWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern System.IntPtr FNEWErrorCreate();

        [DllImport("FNEWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void FNEWCleanup(System.IntPtr licenseHandle, System.IntPtr error);

        /// <summary>
        /// CharSet.Auto resolves to Unicode on Windows, so these char arrays cross as UTF-16 code
        /// units. Marshaling adds no terminator, so each array is sent exactly as its elements
        /// stand.
        /// </summary>
        [DllImport("FNEWrapper.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern System.IntPtr FNEWLicensingCreate(System.IntPtr error, char[] trustedStorageFilePath, char[] customHostID);

        /// <summary>
        /// The bool return marshals as a 4-byte Win32 BOOL, and any nonzero value becomes true.
        /// </summary>
        [DllImport("FNEWrapper.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool FNEWSetHostName(System.IntPtr licenseHandle, System.IntPtr error, char[] hostname);

        [DllImport("FNEWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool FNEWListHostIDs(System.IntPtr licenseHandle, System.IntPtr error);

        /// <summary>
        /// hostIDValue is allocated by the caller and no length is passed, so its size must cover
        /// whatever is written into it. hostIDType is both read and written through its 16-bit ref.
        /// </summary>
        [DllImport("FNEWrapper.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool FNEWGetDefaultHostId(System.IntPtr licenseHandle, System.IntPtr error, ref FlcHostIdType hostIDType, char[] hostIDValue);

        [DllImport("FNEWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool FNEWAddTrustedStorageLicenseSource(System.IntPtr licenseHandle, System.IntPtr error);

        [DllImport("FNEWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int FNEWGenerateAllSourcesFeatureList(System.IntPtr licenseHandle, System.IntPtr error);

        /// <summary>
        /// Takes only an index, with no handle or error pointer, unlike
        /// FNEWGenerateAllSourcesFeatureList, which returns a plain int.
        /// </summary>
        [DllImport("FNEWrapper.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool FNEWGetFeature(int index, ref CFeature result);

        [DllImport("FNEWrapper.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern OperationResult.ErrorType FNEWTestCheckoutFeature(System.IntPtr licenseHandle, System.IntPtr error, char[] featureString);

        /// <summary>
        /// resultLicense is a ref IntPtr, so an opaque pointer comes back in it; FNEWReturnFeature
        /// takes a pointer of the same shape.
        /// </summary>
        [DllImport("FNEWrapper.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern OperationResult.ErrorType FNEWCheckoutFeature(System.IntPtr licenseHandle, System.IntPtr error, char[] featureString, ref System.IntPtr resultLicense);

        [DllImport("FNEWrapper.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern OperationResult.ErrorType FNEWReturnFeature(System.IntPtr licenseHandle, System.IntPtr error, System.IntPtr feature);

        /// <summary>
        /// activationIDs goes through the named custom marshaler, while its count travels
        /// separately in activationIDCount. resultBuffer is a pinned byte array, and resultLength
        /// is a ref, so one uint carries a size both in and out.
        /// </summary>
        [DllImport("FNEWrapper.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern OperationResult.ErrorType FNEWGenerateCapabilityRequest(System.IntPtr licenseHandle,
            System.IntPtr error, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "FlexeraLicenseWrapper.StringArrayMarshaler")] char[][] activationIDs, uint activationIDCount, byte[]
            resultBuffer, ref uint resultLength);

        /// <summary>
        /// The byte array's own length is not passed, so messageSize must give it. responseAccepted
        /// marshals by ref as a 4-byte BOOL.
        /// </summary>
        [DllImport("FNEWrapper.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern OperationResult.ErrorType FNEWProcessCapabilityResponse(System.IntPtr licenseHandle,
            System.IntPtr error, byte[] capabilityResponse, uint messageSize, ref bool responseAccepted);

        [DllImport("FNEWrapper.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int FNEWGetFeedbackLinesCount();


        /// <summary>
        /// warnings is a caller-allocated buffer with no size argument, like hostIDValue.
        /// </summary>
        [DllImport("FNEWrapper.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void FNEWGetFeedbackText(int warningIndex, char[] warnings);

        /// <summary>
        /// type is passed by ref as an int-sized enum, so its value can be set on return.
        /// </summary>
        [DllImport("FNEWrapper.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool FNEWGetMessageType(System.IntPtr licenseHandle, System.IntPtr error, ref MessageType type, byte[] message, uint messageSize);

        /// <summary>
        /// resultHostid is a caller-sized buffer with no length argument, and featureCount is both
        /// read and written through its ref.
        /// </summary>
        [DllImport("FNEWrapper.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern OperationResult.ErrorType FNEWGetCapabilityResponseDetails(System.IntPtr licenseHandle,
            System.IntPtr error, byte[] capabilityResponse, uint messageSize,
            char[] resultHostid, ref int featureCount);
    }
}
