/*
 * Empty reply message to a restart request, carrying no fields.
 */
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Messages.Common;
using Baseclass = Cyvavex.Common.Messages;
namespace Cyvavex.CAS.Common.Messages.Client
{
	public class RestartResponse : MessageBase
	{	
		public RestartResponse()
		{
			
		}
	}
}
