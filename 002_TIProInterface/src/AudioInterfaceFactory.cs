/*
 * Chooses the audio back end for a detected console model: TWB505 gets the BF07 implementation,
 * TWB510 the BF22 one, and any other type yields null, so callers must check for null.
 */
using System.Diagnostics.CodeAnalysis;
using NLog;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace TIProInterface
{
    internal static class AudioInterfaceFactory
    {
        internal static AudioInterface Create([NotNull] ILogger logger, HardwareDeviceType deviceType)
        {
            switch (deviceType)
            {
                case HardwareDeviceType.TWB505: return new BF07AudioInterface(logger);
                case HardwareDeviceType.TWB510: return new BF22AudioInterface(logger);
                default: return null;
            }
        }
    }
}
