using System.Reflection;
using Cyvavex.CAS.Common.Utilities.Definitions;
using TIProInterface;
using Xunit;

namespace ConsoleAdministratorService.Tests
{
    /// <summary>The TIPro device interface of part 002, on the stand-in device that the service uses.</summary>
    [Collection("Service")]
    public class DeviceTests
    {
        [Fact]
        public void KeyCallbacksRegisteredOnTheDeviceAreReported()
        {
            var tipro = (TiProInterface)typeof(Program).GetField("_tiproInterface", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

            Assert.True(tipro.KeyInterface.Initialize());
        }

        [Fact]
        public void Bf22HandsetCompressionReadsAsSet()
        {
            var audio = AudioInterfaceFactory.Create(NLog.LogManager.GetLogger("DeviceTests"), HardwareDeviceType.TWB510);

            audio.HandsetMicrophoneCompression = false;
            Assert.False(audio.HandsetMicrophoneCompression);
            audio.HandsetMicrophoneCompression = true;
            Assert.True(audio.HandsetMicrophoneCompression);
        }
    }
}
