/*
 * Empty message; its element name alone requests a device restart.
 */
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
	public class DeviceRestartRequest : MessageBase
	{
	}
}
