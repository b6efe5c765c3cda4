/*
 * Empty message; its element name alone requests touchscreen calibration.
 */
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
	public class LaunchTouchscreenCalibrationRequest : MessageBase
	{
	}
}
