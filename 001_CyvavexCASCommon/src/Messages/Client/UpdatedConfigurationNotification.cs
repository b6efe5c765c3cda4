/*
 * Empty notification; its element name alone says the configuration was updated.
 */
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
	public class UpdatedConfigurationNotification : MessageBase
	{
	}
}
