/*
 * Reply to a shutdown request holding one boolean Response attribute, a public field that
 * XmlSerializer handles like a property.
 */
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Messages.Common;
using Baseclass= Cyvavex.Common.Messages;
namespace Cyvavex.CAS.Common.Messages.Client
{
	public class ShutdownResponse : MessageBase
	{
		[XmlAttribute(AttributeName = "Response")]
		public bool Response;

		public ShutdownResponse()
		{
			
		}

		public ShutdownResponse(bool response)
		{
			Response = response;
		}
	}
}
