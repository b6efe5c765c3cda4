/*
 * Empty message asking for the current position configuration.
 */
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
	public class PositionConfigurationRequest : MessageBase
	{
	}
}
