/*
 * Empty message; its element name alone requests a device shutdown.
 */
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
	public class DeviceShutdownRequest : MessageBase
	{
	}
}
