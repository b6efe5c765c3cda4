/*
 * Empty message asking for the launcher configuration.
 */
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
	public class LauncherConfigurationRequest : MessageBase
	{
	}
}
