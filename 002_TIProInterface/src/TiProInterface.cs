/*
 * Brings up the desk hardware: device detection runs once, then module enumeration and telephony
 * detection are retried every second on a one-shot timer until both succeed. After that the key
 * and device wrappers initialize, and an audio wrapper is built for BF22 or BF07 only. The timer
 * field is replaced on each retry and disposed once key initialization reports success.
 */
using NLog;
using Cyvavex.CAS.Common.Utilities;
using Cyvavex.CAS.Common.Utilities.Extensions;

namespace TIProInterface
{
	public class TiProInterface
	{
		private readonly ILogger Logger;

		private System.Threading.Timer _moduleInitializationTimer;

		public AudioInterface AudioInterface { get; private set; }

		public KeyInterface KeyInterface { get; private set; }

		public DeviceInterface DeviceInterface { get; private set; }
		/// <summary>
		/// AudioInterface stays null here and is set later only for supported models.
		/// </summary>
		public TiProInterface(ILogger logger)
		{
			Logger = logger;

			KeyInterface = new KeyInterface(Logger);
			DeviceInterface = new DeviceInterface(Logger);
		}
		public void Initialize()
		{
			int result = NativeMethods.HIDDetectDevices();

			if (result == NativeMethods.API_ERR_None)
			{
				InitializeModules();
			}
			else if (result == NativeMethods.API_ERR_NoDevicesDetected)
			{
				// Unlike the module steps, having no devices is not retried.
				Logger.Info("HIDDetectDevices() failed. No Tipro hardware detected");
			}
			else
			{
				Logger.Error("HIDDetectDevices() failed. Result=" + result);
			}
		}

		/// <summary>
		/// The stateInfo parameter lets this method serve as a TimerCallback, and timer retries run
		/// it on a thread-pool thread.
		/// </summary>
		private void InitializeModules(object stateInfo = null)
		{
			int result = NativeMethods.HIDEnumerateModules();

			if (result == NativeMethods.API_ERR_None)
			{
				result = NativeMethods.HIDDetectTelephonyDevices();

				if (result == NativeMethods.API_ERR_None)
				{
					if (KeyInterface.Initialize())
					{
						_moduleInitializationTimer?.Dispose();
					}

					DeviceInterface.Initialize();


					// The null check stops the audio wrapper from being rebuilt if this method
					// runs again.
					if (AudioInterface == null)
					{
						if (DeviceInterface.HardwareDevice == Cyvavex.CAS.Common.Utilities.Definitions.HardwareDeviceType.Tipro_Telephone_BF22 ||
							DeviceInterface.HardwareDevice == Cyvavex.CAS.Common.Utilities.Definitions.HardwareDeviceType.Tipro_Telephone_BF07 )
						{
							AudioInterface = AudioInterfaceFactory.Create(Logger, DeviceInterface.HardwareDevice);
						}
					}

					Logger.Info("InitializeModules() complete. Device=" + DeviceInterface.HardwareDevice.GetDescription());
				}
				else
				{
					Logger.Error("HIDDetectTelephonyDevices() failed. Result=" + result + ". Retrying in 1s");
					// A due time of 1000 ms with period Infinite fires once, and each failure
					// schedules a fresh timer in place of the spent one.
					_moduleInitializationTimer?.Dispose();
					_moduleInitializationTimer = new System.Threading.Timer(InitializeModules, null, 1000, System.Threading.Timeout.Infinite);
				}
			}
			else
			{
				Logger.Error("HIDEnumerateModules() failed. Result=" + result + ". Retrying in 1s");
				_moduleInitializationTimer?.Dispose();
				_moduleInitializationTimer = new System.Threading.Timer(InitializeModules, null, 1000, System.Threading.Timeout.Infinite);
			}
		}
	}
}
