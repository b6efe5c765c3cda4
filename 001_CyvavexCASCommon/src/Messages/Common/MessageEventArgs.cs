/*
 * Event arguments that hand one message payload to event handlers.
 */
using System;

namespace Cyvavex.CAS.Common.Messages.Common
{
	public class MessageEventArgs : EventArgs
	{
		public MessageBase Message { get; set; }

		public MessageEventArgs()
		{	
		}

		public MessageEventArgs(MessageBase message)
		{
			Message = message;
		}
	}
}
