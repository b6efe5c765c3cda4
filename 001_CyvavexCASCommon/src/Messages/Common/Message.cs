/*
 * Wraps one MessageBase-derived payload in a Message root element and converts it to and from XML
 * with XmlSerializer. The attribute list on MessageBase maps each element name to a concrete
 * payload type, and in three cases a name plus XML namespace. Serializing therefore picks the
 * element name from the payload's runtime type, and deserializing picks the type from the element.
 * Deserialize splits a stream holding several concatenated messages. It repeatedly cuts the text
 * up to the next closing Message tag, moves the stream past it and deserializes that piece,
 * stopping at the first piece that yields nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using NLog;

namespace Cyvavex.CAS.Common.Messages.Common
{
	/// <summary>
	/// Every serialized message has this root element, with the payload as its single child
	/// element.
	/// </summary>
	[XmlRoot(ElementName = "Message")]
	public class Message
	{
		/// <summary>
		/// Receives the text of parse errors caught in DeserializeInternal.
		/// </summary>
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Each payload type needs an entry here or XmlSerializer cannot write it or read it back.
		/// Element names must stay unique unless a Namespace tells them apart, as with Login,
		/// LogoutMessage and DesignResponse, which appear under both Atlas and Client.
		/// </summary>
		[XmlElement(ElementName = "Login", Namespace = "Atlas", Type = typeof(Cyvavex.CAS.Common.Messages.Atlas.LoginMessage))]
		[XmlElement(ElementName = "LogoutMessage", Namespace = "Atlas", Type = typeof(Cyvavex.CAS.Common.Messages.Atlas.LogoutMessage))]
		[XmlElement(ElementName = "DesignListChangedNotification", Namespace = "Atlas", Type = typeof(Cyvavex.CAS.Common.Messages.Atlas.DesignListChangedNotification))]
		[XmlElement(ElementName = "DesignResponse", Namespace = "Atlas", Type = typeof(Cyvavex.CAS.Common.Messages.Atlas.DesignResponse))]
		[XmlElement(ElementName = "PositionDataRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Atlas.PositionDataRequest))]
		[XmlElement(ElementName = "PositionDataResponse", Type = typeof(Cyvavex.CAS.Common.Messages.Atlas.PositionDataResponse))]
		[XmlElement(ElementName = "Login", Namespace = "Client", Type = typeof(Cyvavex.CAS.Common.Messages.Client.LoginMessage))]
		[XmlElement(ElementName = "LogoutMessage", Namespace = "Client", Type = typeof(Cyvavex.CAS.Common.Messages.Client.LogoutMessage))]
		[XmlElement(ElementName = "RestartRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Client.RestartRequest))]
		[XmlElement(ElementName = "RestartResponse", Type = typeof(Cyvavex.CAS.Common.Messages.Client.RestartResponse))]
		[XmlElement(ElementName = "ShutdownRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Client.ShutdownRequest))]
		[XmlElement(ElementName = "ShutdownResponse", Type = typeof(Cyvavex.CAS.Common.Messages.Client.ShutdownResponse))]
		[XmlElement(ElementName = "Info", Type = typeof(Cyvavex.CAS.Common.Messages.Client.InfoMessage))]
		[XmlElement(ElementName = "ChangeNetworkSettingsRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Client.ChangeNetworkSettingsRequest))]
		[XmlElement(ElementName = "InformationRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Client.InformationRequest))]
		[XmlElement(ElementName = "InformationResponse", Type = typeof(Cyvavex.CAS.Common.Messages.Client.InformationResponse))]
		[XmlElement(ElementName = "ResetUsernamePassword", Type = typeof(Cyvavex.CAS.Common.Messages.Client.ResetUsernamePassword))]
		[XmlElement(ElementName = "DeviceRestartRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Client.DeviceRestartRequest))]
		[XmlElement(ElementName = "DeviceShutdownRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Client.DeviceShutdownRequest))]
		[XmlElement(ElementName = "DiskCleanupRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Client.DiskCleanupRequest))]
		[XmlElement(ElementName = "LaunchTouchscreenCalibrationRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Client.LaunchTouchscreenCalibrationRequest))]
		[XmlElement(ElementName = "UpdateHostRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Client.UpdateHostRequest))]
		[XmlElement(ElementName = "LauncherConfigurationRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Client.LauncherConfigurationRequest))]
		[XmlElement(ElementName = "LauncherConfigurationResponse", Type = typeof(Cyvavex.CAS.Common.Messages.Client.LauncherConfigurationResponse))]
		[XmlElement(ElementName = "ConsoleConnectedState", Type = typeof(Cyvavex.CAS.Common.Messages.Client.ConsoleConnectionState))]
		[XmlElement(ElementName = "PositionConfigurationRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Client.PositionConfigurationRequest))]
		[XmlElement(ElementName = "PositionConfigurationResponse", Type = typeof(Cyvavex.CAS.Common.Messages.Client.PositionConfigurationResponse))]
		[XmlElement(ElementName = "ChangePositionConfigurationRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Client.ChangePositionConfigurationRequest))]
		[XmlElement(ElementName = "StartConsoleConfigurationRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Client.StartConsoleConfigurationRequest))]
        [XmlElement(ElementName = "DesignResponse", Namespace = "Client", Type = typeof(Cyvavex.CAS.Common.Messages.Client.DesignResponse))]
        [XmlElement(ElementName = "ConnectionStateSubscriptionRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Client.ConnectionStateSubscriptionRequest))]
        [XmlElement(ElementName = "ConnectionStateUpdate", Type = typeof(Cyvavex.CAS.Common.Messages.Client.ConnectionStateUpdate))]
        [XmlElement(ElementName = "HardwareKeyEventSubscriptionRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Client.HardwareKeyEventSubscriptionRequest))]
        [XmlElement(ElementName = "HardwareKeyPressedEvent", Type = typeof(Cyvavex.CAS.Common.Messages.Client.HardwareKeyPressedEvent))]
        [XmlElement(ElementName = "UpdatedConfigurationNotification", Type = typeof(Cyvavex.CAS.Common.Messages.Client.UpdatedConfigurationNotification))]
        [XmlElement(ElementName = "LoginResponse", Type = typeof(LoginResponse))]
        [XmlElement(ElementName = "DesignList", Type = typeof(DesignListMessage))]
        [XmlElement(ElementName = "DesignRequest", Type = typeof(DesignRequestMessage))]
        [XmlElement(ElementName = "RoleListRequest", Type = typeof(RoleListRequest))]
        [XmlElement(ElementName = "RoleListResponse", Type = typeof(RoleListResponse))]
        [XmlElement(ElementName = "UsersByRoleRequest", Type = typeof(UsersByRoleRequest))]
        [XmlElement(ElementName = "UsersByRoleResponse", Type = typeof(UsersByRoleResponse))]
        [XmlElement(ElementName = "ReadDesignRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Tsm.ReadDesignRequest))]
        [XmlElement(ElementName = "ReadDesignResponse", Type = typeof(Cyvavex.CAS.Common.Messages.Tsm.ReadDesignResponse))]
        [XmlElement(ElementName = "WriteDesignRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Tsm.WriteDesignRequest))]
        [XmlElement(ElementName = "WriteDesignResponse", Type = typeof(Cyvavex.CAS.Common.Messages.Tsm.WriteDesignResponse))]
        [XmlElement(ElementName = "RemoteInstallationRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Tsm.RemoteInstallationRequest))]
        [XmlElement(ElementName = "RemoteInstallationResponse", Type = typeof(Cyvavex.CAS.Common.Messages.Tsm.RemoteInstallationResponse))]
        [XmlElement(ElementName = "IdentifyRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Tsm.IdentifyRequest))]
        [XmlElement(ElementName = "RestartCSoftRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Tsm.RestartCSoftRequest))]
        [XmlElement(ElementName = "RestartDeviceRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Tsm.RestartDeviceRequest))]
        [XmlElement(ElementName = "GenerateCapabilityRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Tsm.GenerateCapabilityRequest))]
        [XmlElement(ElementName = "CapabilityRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Tsm.CapabilityRequest))]
        [XmlElement(ElementName = "ProcessCapabilityResponse", Type = typeof(Cyvavex.CAS.Common.Messages.Tsm.ProcessCapabilityResponse))]
        [XmlElement(ElementName = "CapabilityResponse", Type = typeof(Cyvavex.CAS.Common.Messages.Tsm.ProcessCapabilityResponseResponse))]
        [XmlElement(ElementName = "LogRequest", Type = typeof(Cyvavex.CAS.Common.Messages.Tsm.LogRequest))]
        [XmlElement(ElementName = "LogResponse", Type = typeof(Cyvavex.CAS.Common.Messages.Tsm.LogResponse))]
        [XmlElement(ElementName = "ProductionInformationRequest", Type=typeof(Cyvavex.CAS.Common.Messages.ProductionUtility.ProductionInformationRequest))]
        [XmlElement(ElementName = "ProductionInformationResponse", Type = typeof(Cyvavex.CAS.Common.Messages.ProductionUtility.ProductionInformationResponse))]
        [XmlElement(ElementName = "SetProductionInformationRequest", Type = typeof(Cyvavex.CAS.Common.Messages.ProductionUtility.SetProductionInformationRequest))]
        [XmlElement(ElementName = "SetProductionInformationResponse", Type = typeof(Cyvavex.CAS.Common.Messages.ProductionUtility.SetProductionInformationResponse))]

        public MessageBase MessageBase { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the wrapper before it fills
        /// MessageBase.
        /// </summary>
        public Message()
        {
        }

        public Message(MessageBase messageBase)
        {
            MessageBase = messageBase;
        }

        /// <summary>
        /// Reads from position 0 of a new MemoryStream; an empty array gives an empty list because
        /// the first position check already returns null.
        /// </summary>
        public static List<MessageBase> Deserialize(byte[] data)
        {
            return Deserialize(new MemoryStream(data));
        }

        /// <summary>
        /// Collects payloads in stream order until DeserializeInternal returns null, whether at end
        /// of data or after a parse error; payloads read before an error are still returned. The
        /// stream must support Position and Length.
        /// </summary>
        public static List<MessageBase> Deserialize(Stream stream)
        {
            var messages = new List<MessageBase>();

            MessageBase message;
            do
            {
                message = DeserializeInternal(stream);
                if (message != null)
                {
                    messages.Add(message);
                }
            } while (message != null);

            return messages;
        }

        /// <summary>
        /// Returns the next payload from the current stream position, or null at end of data, when
        /// no text is left, or when the piece cannot be parsed. InvalidOperationException and
        /// ArgumentException are logged by their message and not rethrown.
        /// </summary>
        private static MessageBase DeserializeInternal(Stream stream)
        {
            MessageBase message = null;

            try
            {
                // Position and Length count bytes; this test is what ends the collecting loop
                // after the last message.
                if (stream.Position >= stream.Length)
                {
                    return null;
                }

                // Besides returning the cut text, this call moves the stream to just past it, so
                // the next call starts at the following message.
                var s = GetMessageStream(stream);

                if (s != null)
                {
                    var xs = new XmlSerializer(typeof(Message));
                    // Only the inner payload is returned and the wrapper is dropped. An
                    // unrecognised child element leaves MessageBase null, which also ends the
                    // collecting loop.
                    message = ((Message)xs.Deserialize(s)).MessageBase;
                }
            }
            catch (InvalidOperationException ioe)
            {
                // XmlSerializer reports malformed XML as InvalidOperationException.
                Logger.Error(ioe.Message);
            }
            catch (ArgumentException ae)
            {
                Logger.Error(ae.Message);
            }

            return message;
        }

		/// <summary>
		/// Cuts the next message's text out of the stream and repositions the stream after it.
		/// Example: the remaining bytes hold two Message elements back to back. The first call
		/// returns the first element through its closing tag and leaves the stream at the start of
		/// the second, which the next call finds.
		/// </summary>
		private static MemoryStream GetMessageStream(Stream stream)
		{
			// Disposing a StreamReader would also close the underlying stream, which later calls
			// still read, so the reader is left open. A byte order mark stays in the text as a
			// character, so the byte count below covers it too.
			var reader = new StreamReader(stream, new UTF8Encoding(false), false);
			// Saved before reading, because ReadToEnd moves Position to the end and the cut length
			// is later added to this value.
			var streamPos = stream.Position;
			var content = reader.ReadToEnd();

			// No text left gives null, which DeserializeInternal passes on as no message.
			if (content.Length == 0)
			{
				return null;
			}

			// Searching for the first closing tag makes each call take exactly one message.
			var endPos = content.IndexOf("</Message>");

			if (endPos != -1)
			{
				// endPos now counts characters through the end of the closing tag. For example,
				// content beginning with <Message>A</Message> gives IndexOf 10, then 10 plus 10 is
				// 20.
				endPos += "</Message>".Length;
				// Position counts bytes while endPos counts characters, so the UTF-8 byte length
				// of the cut text is added. A 20-character piece containing one two-byte character
				// moves the stream 21 bytes.
				stream.Position = streamPos + Encoding.UTF8.GetByteCount(content.Substring(0, endPos));
			}
			else
			{
				// Without a closing tag, ReadToEnd has already left the stream at its end, so the
				// next call stops at the position check. The stream's byte length serves as the
				// cut point here.
				endPos = (int)stream.Length;
			}

            // A cut point beyond the read text gives null, so DeserializeInternal reports no
            // message.
            if (endPos > content.Length) return null;

			// Trailing NUL and newline characters are removed before the text reaches
			// XmlSerializer.
			var newContent = content.Substring(0, endPos).TrimEnd('\0', '\n');

			// The piece is handed over as a fresh UTF-8 stream positioned at 0, independent of the
			// source stream.
			return new MemoryStream(new UTF8Encoding().GetBytes(newContent));
		}

        private static readonly byte[] EndTag = Encoding.UTF8.GetBytes("</Message>");

        /// <summary>
        /// Takes the first complete message off the front of the bytes received so far, so that a
        /// message split across reads waits for the rest. False while no closing tag has arrived;
        /// otherwise the message is the payload, or null when that piece cannot be parsed.
        /// </summary>
        public static bool TryTake(List<byte> received, out MessageBase message)
        {
            message = null;
            var bytes = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(received);
            var end = bytes.IndexOf(EndTag);
            if (end < 0)
                return false;

            end += EndTag.Length;
            var messages = Deserialize(bytes[..end].ToArray());
            received.RemoveRange(0, end);
            message = messages.Count > 0 ? messages[0] : null;
            return true;
        }

        /// <summary>
        /// Writes this wrapper as XML at the stream's current position and leaves the stream open
        /// for the caller.
        /// </summary>
        public void Serialize(Stream stream)
        {
            var xs = new XmlSerializer(typeof(Message));
            var xsn = new XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace stops the serializer from adding the
            // default xsi and xsd namespace declarations to the root element.
            xsn.Add("", "");
            xs.Serialize(stream, this, xsn);
        }

        /// <summary>
        /// Returns the same XML as a byte array, the form that Deserialize(byte[]) reads back.
        /// </summary>
        public byte[] Serialize()
        {
            using (var stream = new MemoryStream())
            {
                Serialize(stream);
                var data = stream.ToArray();
                stream.Close();

                return data;
            }
        }
    }
}
