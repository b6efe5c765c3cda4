/*
 * Reply carrying the position configuration as a PositionConfigurationModel child element.
 */
using Cyvavex.CAS.Common.Messages.Client.Model;
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
	public class PositionConfigurationResponse : MessageBase
	{
        public PositionConfigurationModel Model { get; set; }
	}
}
