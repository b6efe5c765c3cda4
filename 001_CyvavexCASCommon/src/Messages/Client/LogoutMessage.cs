/*
 * Empty client message signalling a logout; carries no fields.
 */
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
	public class LogoutMessage : MessageBase
	{
		public LogoutMessage()
		{
		}
	}
}
