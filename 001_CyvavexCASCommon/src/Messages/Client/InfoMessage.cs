/*
 * Sends an error or information notice as two enum codes in XML attributes. Each code's
 * Description attribute supplies its text, which General.GetDescription reads for the two Text
 * properties.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Utilities;

namespace Cyvavex.CAS.Common.Messages.Client
{
	public class InfoMessage : MessageBase
	{
		public enum MessageType
		{
            [Description("Error")]
            Error,
            [Description("Information")]
            Information
		}

		public enum MessageString
		{
            [Description("AdminError")]
            AdminError,
            [Description("NetworkSettingsApplied")]
            NetworkSettingsApplied,
            [Description("TsmCredentialReset")]
            TsmCredentialReset,
            [Description("DispatchProcessNotRunning")]
            DispatchProcessNotRunning,
		}

	    [XmlAttribute(AttributeName = "MessageType")]
	    public MessageType Type { get; set; }

	    /// <summary>
	    /// Get-only, so XmlSerializer does not write it; a receiver derives the same text from Type
	    /// after deserializing.
	    /// </summary>
	    public string MessageTypeText => General.GetDescription(Type);

	    [XmlAttribute(AttributeName = "Message")]
	    public MessageString Message { get; set; }

	    /// <summary>
	    /// Likewise not serialized; computed from Message on each read.
	    /// </summary>
	    public string MessageStringText => General.GetDescription(Message);

		public InfoMessage()
		{
		}

		public InfoMessage(MessageType messageType, MessageString message)
		{
			Type = messageType;
			Message = message;
		}
	}
}
