/*
 * Empty message; its element name alone requests console configuration start.
 */
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
	public class StartConsoleConfigurationRequest : MessageBase
	{
	}
}
