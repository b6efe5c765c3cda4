/*
 * Empty message asking for device information; carries no data.
 */
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
	public class InformationRequest : MessageBase
	{
	}
}
