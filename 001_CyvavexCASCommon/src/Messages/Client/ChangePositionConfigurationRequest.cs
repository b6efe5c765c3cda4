/*
 * Asks for new position settings, carrying the PositionConfigurationModel to apply.
 */
using Cyvavex.CAS.Common.Messages.Client.Model;
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
	public class ChangePositionConfigurationRequest : MessageBase
    {
	    public PositionConfigurationModel Model { get; set; }
	}
}
