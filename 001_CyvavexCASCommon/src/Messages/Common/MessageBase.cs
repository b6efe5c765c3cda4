/*
 * Abstract root type for all message payloads here, derived from the shared Cyvavex message base.
 */
using System.Xml.Serialization;
using Xml = System.Xml;
using Baseclass=Cyvavex.Common.Messages;
namespace Cyvavex.CAS.Common.Messages.Common
{
	[XmlRoot("MessageBase", Namespace = "Cyvavex.CAS")]
	public abstract class MessageBase : Cyvavex.Common.Messages.MessageBase
	{
		public MessageBase()
		{
		}
	}
}
