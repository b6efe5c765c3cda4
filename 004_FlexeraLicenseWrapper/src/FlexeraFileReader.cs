/*
 * Identifies the kind of license-engine message held in a byte array and, for capability responses
 * only, decodes it into a CapabilityResponse. GetContents creates a native error object and a
 * licensing object with an empty path and host ID, asks the engine for the message type and
 * records it in FlexeraFileContents. Only the CapabilityResponse case goes on to
 * ReadCapabilityResponse, which uses the same two handles to read the host ID and feature count
 * and then each feature by index. Every other message type leaves Contents null.
 */
using System;

namespace FlexeraLicenseWrapper
{
    /// <summary>
    /// Type stays Unknown when the engine cannot be set up or the type query fails, and Contents is
    /// a CapabilityResponse only when Type is CapabilityResponse.
    /// </summary>
    public class FlexeraFileContents
    {
        public NativeMethods.MessageType Type { get; set; } = NativeMethods.MessageType.Unknown;
        public object Contents { get; set; }

    }
    public class FlexeraFileReader
    {
        public static FlexeraFileContents GetContents(byte[] fileData)
        {
            FlexeraFileContents results = new FlexeraFileContents();


            string LicensePath = "";
            string dummyChar = "";
            // If either native object cannot be created, the result comes back with Type Unknown
            // and null Contents.
            IntPtr licenseError = NativeMethods.FNEWErrorCreate();
            if (licenseError == IntPtr.Zero)
            {
                return results;
            }

            IntPtr licenseHandle = NativeMethods.FNEWLicensingCreate(licenseError, LicensePath.ToCharArray(), dummyChar.ToCharArray());
            if (licenseHandle == IntPtr.Zero)
            {
                return results;
            }

            NativeMethods.MessageType messageType = NativeMethods.MessageType.Unknown;
            if (NativeMethods.FNEWGetMessageType(licenseHandle, licenseError, ref messageType, fileData, (uint)fileData.Length))
            {
                results.Type = messageType;

                // Every listed type except CapabilityResponse just breaks, so callers learn the
                // type but get no decoded content.
                switch (messageType)
                {
                    case NativeMethods.MessageType.Unknown:
                        break;
                    case NativeMethods.MessageType.Error:
                        break;
                    case NativeMethods.MessageType.BufferLicense:
                    case NativeMethods.MessageType.ExternalLicense:
                    case NativeMethods.MessageType.FeatureError:
                        break;
                    case NativeMethods.MessageType.CapabilityRequest:
                        break;
                    case NativeMethods.MessageType.CapabilityResponse:
                        {
                            results.Contents = ReadCapabilityResponse(licenseHandle, licenseError, fileData);
                            break;
                        }
                    case NativeMethods.MessageType.FeatureRequest:
                    case NativeMethods.MessageType.Identity:
                    case NativeMethods.MessageType.KeyData:
                    case NativeMethods.MessageType.LibrarySettings:
                    case NativeMethods.MessageType.LicenseBundle:
                    case NativeMethods.MessageType.Ping:
                    case NativeMethods.MessageType.Pong:
                    case NativeMethods.MessageType.ServerList:
                    case NativeMethods.MessageType.ServerListRequest:
                    case NativeMethods.MessageType.Trial:
                    case NativeMethods.MessageType.ServedCapabilityResponse:
                    case NativeMethods.MessageType.Information:
                    case NativeMethods.MessageType.SyncRequest:
                    case NativeMethods.MessageType.SyncMessage:
                    case NativeMethods.MessageType.SyncAcknowledgement:
                    case NativeMethods.MessageType.BufferCapabilityResponse:
                        break;
                }
            }

            return results;
        }

        private static CapabilityResponse ReadCapabilityResponse(IntPtr licenseHandle, IntPtr licenseError, byte[] fileData)
        {
            CapabilityResponse results = new CapabilityResponse();


            // The host ID buffer holds 16 characters, and trailing NULs are trimmed, so ABC
            // followed by 13 NULs becomes ABC.
            char[] finalHostid = new char[16];
            int fcount = 0;

            OperationResult.ErrorType result = NativeMethods.FNEWGetCapabilityResponseDetails(licenseHandle, licenseError, fileData, (uint)fileData.Length, finalHostid, ref fcount);
            // On any non-success result, the response is returned with a null HostID and no
            // features, so its Target is Invalid.
            if (result == OperationResult.ErrorType.Success)
            {
                results.HostID = (new string(finalHostid)).TrimEnd('\0');

                // Reads indexes 0 to fcount-1 as reported by the details call. An entry whose
                // lookup fails is skipped, so the list can be shorter than fcount. Entries are
                // plain LicensedFeature objects whose target and type are parsed from the feature
                // string.
                for (int i = 0; i < fcount; i++)
                {
                    NativeMethods.CFeature cfeature = new NativeMethods.CFeature();
                    if (NativeMethods.FNEWGetFeature(i, ref cfeature))
                    {
                        results.Features.Add(new LicensedFeature(cfeature.m_featureName, (ushort)cfeature.m_count));
                    }
                }

            }


            return results;
        }
    }
}
